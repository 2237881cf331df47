/*
 * Builds a single match report by reading one match and then its per-team statistics, model
 * predictions, OpenAI predictions, goals, cards and penalties, each with its own no-tracking query
 * on the shared _db context. The match row is read first because its home and away team ids are
 * needed to split per-team rows and to set IsHome on each event. The queries run one after
 * another, each awaited before the next starts, since an EF Core context allows only one operation
 * at a time. Only the OpenAI step is guarded, so the report still returns if that read or
 * BuildOpenAiPrediction throws.
 */
using Microsoft.EntityFrameworkCore;
using Bookie.Application.DTOs.Reports;
using Bookie.Application.Interfaces;

namespace Bookie.Infrastructure.Services;

public partial class PreMatchReportService : IPreMatchReportService
{
    /// <summary>
    /// Returns null only when no match has the given id. Otherwise it returns a filled report,
    /// where a missing per-team row leaves that team's stats or prediction null and an event list
    /// with no rows is empty.
    /// </summary>
    public async Task<MatchDetailsDto?> GetMatchDetailsAsync(int matchId, CancellationToken ct = default)
    {
        // League, season and matchday values come through navigation paths, which EF translates
        // into joins inside this one query rather than separate loads.
        var dto = await _db.Matches
            .AsNoTracking()
            .Where(m => m.MatchId == matchId)
            .Select(m => new MatchDetailsDto
            {
                MatchId        = m.MatchId,
                KickoffAt      = m.KickoffAt,
                Status         = m.Status,
                Stadium        = m.Stadium,
                Referee        = m.Referee,
                LeagueName     = m.Matchday.Season.League.Name,
                Country        = m.Matchday.Season.League.Country,
                SeasonName     = m.Matchday.Season.Name,
                MatchdayNumber = m.Matchday.Number,
                HomeTeamId     = m.HomeTeamId,
                HomeTeamName   = m.HomeTeam.Name,
                AwayTeamId     = m.AwayTeamId,
                AwayTeamName   = m.AwayTeam.Name,
                HomeScoreHt    = m.HomeScoreHt,
                AwayScoreHt    = m.AwayScoreHt,
                HomeScoreFt    = m.HomeScoreFt,
                AwayScoreFt    = m.AwayScoreFt
            })
            .FirstOrDefaultAsync(ct);
 
        if (dto is null) return null;
 
        // Each stats row keeps its TeamId beside the DTO so it can be matched to the home or away
        // side in memory below.
        var stats = await _db.MatchTeamStats
            .AsNoTracking()
            .Where(s => s.MatchId == matchId)
            .Select(s => new
            {
                s.TeamId,
                Dto = new TeamMatchStatsDto
                {
                    PossessionPct     = s.PossessionPct,
                    ShotsTotal        = s.ShotsTotal,
                    ShotsOnTarget     = s.ShotsOnTarget,
                    Corners           = s.Corners,
                    Fouls             = s.Fouls,
                    Offsides          = s.Offsides,
                    YellowCards       = s.YellowCards,
                    RedCards          = s.RedCards
                }
            })
            .ToListAsync(ct);
 
        // The query sets no order, so if a team has more than one row, whichever is returned first
        // wins. A team with no row gets null, not an empty DTO.
        dto.HomeStats = stats.FirstOrDefault(x => x.TeamId == dto.HomeTeamId)?.Dto;
        dto.AwayStats = stats.FirstOrDefault(x => x.TeamId == dto.AwayTeamId)?.Dto;
 
        var predictions = await _db.MatchPredictions
            .AsNoTracking()
            .Where(p => p.MatchId == matchId)
            .Select(p => new
            {
                p.TeamId,
                Dto = new MatchTeamPredictionDto
                {
                    PredictedGoals       = p.PredictedGoals,
                    PredictedShotsTotal  = p.PredictedShotsTotal,
                    PredictedShotsOnTarget = p.PredictedShotsOnTarget,
                    PredictedCorners     = p.PredictedCorners,
                    PredictedFouls       = p.PredictedFouls,
                    PredictedYellowCards = p.PredictedYellowCards,
                    ModelTrainedAt       = p.ModelTrainedAt,
                    HalfLifeDays         = p.HalfLifeDays,
                    PredictedAt          = p.PredictedAt
                }
            })
            .ToListAsync(ct);
 
        dto.HomePrediction = predictions.FirstOrDefault(x => x.TeamId == dto.HomeTeamId)?.Dto;
        dto.AwayPrediction = predictions.FirstOrDefault(x => x.TeamId == dto.AwayTeamId)?.Dto;

        // An exception here, including a cancellation on ct, is caught and ignored, leaving both
        // OpenAI prediction fields at their defaults. The later queries still pass ct.
        try
        {
            // Rows are passed to BuildOpenAiPrediction with the newest PredictedAt first.
            var openAi = await _db.MatchPredictionOpenAis
                .AsNoTracking()
                .Where(p => p.MatchId == matchId)
                .OrderByDescending(p => p.PredictedAt)
                .ToListAsync(ct);

            dto.HomeOpenAiPrediction = BuildOpenAiPrediction(dto.HomeTeamId, openAi);
            dto.AwayOpenAiPrediction = BuildOpenAiPrediction(dto.AwayTeamId, openAi);
        }
        catch
        {
        }
        
        // Ordering by Minute then AddedTime puts a goal at 45+1 before one at 45+3, and both
        // before 46. IsHome is computed in the query from the home id read above, so a goal whose
        // TeamId matches neither side still gets false.
        dto.Goals = await _db.MatchGoals
            .AsNoTracking()
            .Where(g => g.MatchId == matchId)
            .OrderBy(g => g.Minute)
            .ThenBy(g => g.AddedTime)
            .Select(g => new GoalDetailDto
            {
                TeamId      = g.TeamId,
                IsHome      = g.TeamId == dto.HomeTeamId,
                ScorerName  = g.Player.FullName,
                AssistName  = g.AssistPlayer != null ? g.AssistPlayer.FullName : null,
                Minute      = g.Minute,
                AddedTime   = g.AddedTime,
                GoalType    = g.GoalType
            })
            .ToListAsync(ct);
 
        // Cards are ordered by Minute only, so cards in the same minute come back in no set order.
        dto.Cards = await _db.MatchCards
            .AsNoTracking()
            .Where(c => c.MatchId == matchId)
            .OrderBy(c => c.Minute)
            .Select(c => new CardDetailDto
            {
                TeamId     = c.TeamId,
                IsHome     = c.TeamId == dto.HomeTeamId,
                PlayerName = c.Player.FullName,
                Minute     = c.Minute,
                CardType   = c.CardType,
                Reason     = c.Reason
            })
            .ToListAsync(ct);
 
        // A penalty may have no Player, in which case PlayerName is null, just as AssistName is
        // for goals without an assist.
        dto.Penalties = await _db.MatchPenalties
            .AsNoTracking()
            .Where(p => p.MatchId == matchId)
            .OrderBy(p => p.Minute)
            .Select(p => new PenaltyDetailDto
            {
                TeamId     = p.TeamId,
                IsHome     = p.TeamId == dto.HomeTeamId,
                PlayerName = p.Player != null ? p.Player.FullName : null,
                Minute     = p.Minute,
                Result     = p.Result
            })
            .ToListAsync(ct);
 
        return dto;
    }
}
