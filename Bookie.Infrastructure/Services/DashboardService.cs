/*
 * Builds the dashboard summary from the database. It runs seven count queries, then loads the next
 * eight scheduled matches with team and league names, then counts matches per status. Each query
 * is awaited before the next starts, because a DbContext does not allow concurrent operations.
 */
using Bookie.Application.DTOs.Dashboard;
using Bookie.Application.Interfaces;
using Bookie.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public class DashboardService : IDashboardService
{
    private readonly BookieDbContext _db;

    public DashboardService(BookieDbContext db) => _db = db;

    public async Task<DashboardSummaryDto> GetSummaryAsync(CancellationToken ct = default)
    {
        // Uses local server time against KickoffAt. The window runs from now to seven days later,
        // both ends included: at Monday 10:00 it ends the next Monday at 10:00.
        DateTime now = DateTime.Now;
        DateTime weekAhead = now.AddDays(7);

        // The weekly count includes "live" matches, while NextMatches below lists only "scheduled"
        // ones, so the two figures can differ.
        var summary = new DashboardSummaryDto
        {
            LeagueCount = await _db.Leagues.CountAsync(ct),
            SeasonCount = await _db.Seasons.CountAsync(ct),
            TeamCount = await _db.Teams.CountAsync(ct),
            PlayerCount = await _db.Players.CountAsync(ct),
            MatchCount = await _db.Matches.CountAsync(ct),
            FinishedMatches = await _db.Matches.CountAsync(m => m.Status == "finished", ct),
            UpcomingMatchesThisWeek = await _db.Matches.CountAsync(
                m => m.KickoffAt >= now
                  && m.KickoffAt <= weekAhead
                  && (m.Status == "scheduled" || m.Status == "live"), ct),
        };

        // OrderBy comes before Take, so these are the eight earliest upcoming matches; the list is
        // shorter, or empty, when fewer exist. Projecting in Select lets EF turn the navigation
        // paths into joins, so no entities are loaded.
        summary.NextMatches = await _db.Matches.AsNoTracking()
            .Where(m => m.KickoffAt >= now && m.Status == "scheduled")
            .OrderBy(m => m.KickoffAt)
            .Take(8)
            .Select(m => new UpcomingMatchDto
            {
                MatchId = m.MatchId,
                KickoffAt = m.KickoffAt,
                HomeTeamName = m.HomeTeam.Name,
                AwayTeamName = m.AwayTeam.Name,
                LeagueName = m.Matchday.Season.League.Name,
                Country = m.Matchday.Season.League.Country,
                Status = m.Status,
            })
            .ToListAsync(ct);

        // Only statuses that appear on at least one match get a row; each distinct status string
        // gets its own row.
        summary.StatusBreakdown = await _db.Matches.AsNoTracking()
            .GroupBy(m => m.Status)
            .Select(g => new StatusBreakdownDto { Status = g.Key, Count = g.Count() })
            .ToListAsync(ct);

        return summary;
    }
}
