/*
 * Builds a head-to-head summary between two teams for a pre-match report. It loads both team
 * names, optionally reads a reference match's kickoff as a cutoff, then queries finished matches
 * between the pair, newest first, with league, season and team names. A final pass tallies goals,
 * wins and draws from team A's side.
 */
using Bookie.Application.DTOs.Reports;
using Bookie.Application.Interfaces;
using Bookie.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public partial class PreMatchReportService : IPreMatchReportService
{
    public async Task<HeadToHeadDto?> GetHeadToHeadAsync(
        int teamAId,
        int teamBId,
        int? beforeMatchId,
        CancellationToken ct = default)
    {
        // Resolve team names in the same order the caller supplied — H2H is
        // orderless, but the UI wants a stable left/right display. Query
        // names first so we can bail early if either team doesn't exist.
        var pair = await _db.Teams
            .AsNoTracking()
            .Where(t => t.TeamId == teamAId || t.TeamId == teamBId)
            .Select(t => new { t.TeamId, t.Name })
            .ToListAsync(ct);
        // Returns null when either of two distinct teams is missing. When both ids are equal, this
        // check is skipped, so a missing team yields empty names rather than null.
        if (pair.Count < 2 && teamAId != teamBId) return null;

        var dto = new HeadToHeadDto
        {
            TeamAId = teamAId,
            TeamAName = pair.FirstOrDefault(x => x.TeamId == teamAId)?.Name ?? "",
            TeamBId = teamBId,
            TeamBName = pair.FirstOrDefault(x => x.TeamId == teamBId)?.Name ?? "",
        };

        DateTime? cutoff = null;
        if (beforeMatchId is { } refId)
        {
            // The cast to DateTime? makes an unknown id come back as null instead of a default
            // DateTime.
            cutoff = await _db.Matches
                .AsNoTracking()
                .Where(m => m.MatchId == refId)
                .Select(m => (DateTime?)m.KickoffAt)
                .FirstOrDefaultAsync(ct);
            // If the reference match is unknown, fall through without
            // cutoff — better to show full history than nothing.
        }

        // Side-agnostic filter: flip-flopped home/away rows count equally
        // toward either team's tally.
        IQueryable<Match> q = _db.Matches
            .AsNoTracking()
            .Where(m => m.Status == "finished")
            .Where(m => (m.HomeTeamId == teamAId && m.AwayTeamId == teamBId)
                     || (m.HomeTeamId == teamBId && m.AwayTeamId == teamAId));

        if (beforeMatchId is { } exclude)
            q = q.Where(m => m.MatchId != exclude);
        // The comparison is strict, so other meetings kicked off at exactly the reference time are
        // dropped too.
        if (cutoff is { } b)
            q = q.Where(m => m.KickoffAt < b);

        dto.Meetings = await q
            .OrderByDescending(m => m.KickoffAt)
            .Select(m => new HeadToHeadMatchDto
            {
                MatchId = m.MatchId,
                KickoffAt = m.KickoffAt,
                Status = m.Status,
                LeagueName = m.Matchday.Season.League.Name,
                Country = m.Matchday.Season.League.Country,
                SeasonName = m.Matchday.Season.Name,
                HomeTeamId = m.HomeTeamId,
                HomeTeamName = m.HomeTeam.Name,
                AwayTeamId = m.AwayTeamId,
                AwayTeamName = m.AwayTeam.Name,
                HomeScoreFt = m.HomeScoreFt,
                AwayScoreFt = m.AwayScoreFt,
            })
            .ToListAsync(ct);

        foreach (var mt in dto.Meetings)
        {
            // Meetings without a full-time score stay in the list but add nothing to goals, wins
            // or draws.
            if (mt.HomeScoreFt is null || mt.AwayScoreFt is null) continue;
            var aIsHome = mt.HomeTeamId == teamAId;
            // Example: A plays away and loses at home 1-3 on the sheet, so aGoals is 3, bGoals is
            // 1, and TeamAWins increments.
            var aGoals = aIsHome ? mt.HomeScoreFt.Value : mt.AwayScoreFt.Value;
            var bGoals = aIsHome ? mt.AwayScoreFt.Value : mt.HomeScoreFt.Value;
            dto.TeamAGoals += aGoals;
            dto.TeamBGoals += bGoals;
            if (aGoals > bGoals) dto.TeamAWins++;
            else if (aGoals < bGoals) dto.TeamBWins++;
            else dto.Draws++;
        }
        // Counts every listed meeting, including unscored ones, so wins plus draws can be lower
        // than this.
        dto.TotalMeetings = dto.Meetings.Count;
        return dto;
    }
}
