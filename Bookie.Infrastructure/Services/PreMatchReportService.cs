/*
 * Builds the parts of a pre-match report for a team from rows already loaded into memory: goal
 * averages, per-match stat averages, recent form and top scorers, plus a team's actual match
 * figures and its OpenAI prediction. BuildTeamReport passes the same filter arguments to every
 * builder: season in the given set, the team involved, the previewed match excluded, and kickoff
 * strictly before a cut-off. This keeps the previewed match and anything after it out of every
 * figure. Averages are rounded half away from zero and are null when no row carries a value.
 */
using Bookie.Application.DTOs.Reports;
using Bookie.Application.Interfaces;
using Bookie.Domain.Entities;
using Bookie.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public partial class PreMatchReportService : IPreMatchReportService
{
    private readonly BookieDbContext _db;

    public PreMatchReportService(BookieDbContext db) => _db = db;

    /// <summary>
    /// Returns null when there is neither a stat row nor a goal count. With goals but no stat row,
    /// the result carries only Goals. The result is also null when the built DTO's HasData is
    /// false.
    /// </summary>
    private static MatchTeamActualDto? BuildActual(
        int matchId,
        int teamId,
        short? goalsFt,
        Dictionary<(int MatchId, int TeamId), MatchTeamActualDto> byKey)
    {
        byKey.TryGetValue((matchId, teamId), out var stat);
        // Widening short? to int? keeps a missing score as null, not zero.
        int? goals = goalsFt;
        if (stat is null && !goals.HasValue) return null;
        var dto = stat is null
            ? new MatchTeamActualDto()
            : new MatchTeamActualDto
            {
                ShotsTotal = stat.ShotsTotal,
                ShotsOnTarget = stat.ShotsOnTarget,
                Corners = stat.Corners,
                Fouls = stat.Fouls,
                YellowCards = stat.YellowCards,
                RedCards = stat.RedCards,
            };
        dto.Goals = goals;
        return dto.HasData ? dto : null;
    }

    /// <summary>
    /// One row per match, holding both teams' ids, names and full-time scores, so the home or away
    /// side can be picked per team.
    /// </summary>
    private readonly record struct SeasonMatchRow(
        int SeasonId, int MatchId, DateTime KickoffAt,
        int HomeTeamId, int AwayTeamId,
        string HomeTeamName, string AwayTeamName,
        string Status, short? HomeScoreFt, short? AwayScoreFt);

    private static TeamReportDto BuildTeamReport(
        int teamId,
        string teamName,
        HashSet<int> seasonIds,
        int excludeMatchId,
        DateTime before,
        List<SeasonMatchRow> matches,
        List<SeasonStatRow> stats,
        List<SeasonGoalRow> goals)
    {
        var report = new TeamReportDto { TeamId = teamId, TeamName = teamName };

        // Each builder filters the shared lists on its own, so their match counts can differ.
        report.GoalsForAgainst  = BuildGoals(teamId, seasonIds, excludeMatchId, before, matches);
        report.SeasonAverages   = BuildAverages(teamId, seasonIds, excludeMatchId, before, stats);
        report.Form             = BuildForm(teamId, seasonIds, excludeMatchId, before, matches);
        report.TopScorers       = BuildTopScorers(teamId, seasonIds, excludeMatchId, before, goals);
        // MatchesPlayed counts finished matches, not stat rows. It can differ from
        // SeasonAverages.MatchesPlayed when stat rows are missing or when stats exist for
        // unfinished matches.
        report.MatchesPlayed    = report.GoalsForAgainst.MatchesPlayed;
        report.HasHistory       = report.GoalsForAgainst.MatchesPlayed > 0
                               || report.SeasonAverages.MatchesPlayed > 0
                               || report.Form.Count > 0
                               || report.TopScorers.Count > 0;
        return report;
    }

    private static GoalsForAgainstDto BuildGoals(
        int teamId,
        HashSet<int> seasonIds,
        int excludeMatchId,
        DateTime before,
        List<SeasonMatchRow> matches)
    {
        // Only matches with the exact status "finished" count. The cut-off is strict, so a kickoff
        // exactly at `before` is left out.
        var played = matches
            .Where(x => seasonIds.Contains(x.SeasonId)
                        && x.Status == "finished"
                        && (x.HomeTeamId == teamId || x.AwayTeamId == teamId)
                        && x.MatchId != excludeMatchId
                        && x.KickoffAt < before)
            .ToList();

        // The count includes finished matches whose score is null, and it is returned even when
        // the list is empty.
        var dto = new GoalsForAgainstDto { MatchesPlayed = played.Count };
        if (played.Count == 0) return dto;

        // Null scores are dropped from each side separately, so the average divides only by
        // recorded scores. For example, scores 2, 1 and null give (2+1)/2 = 1.5.
        var goalsFor = played.Select(x => x.HomeTeamId == teamId ? x.HomeScoreFt : x.AwayScoreFt)
                             .Where(v => v.HasValue).Select(v => (decimal)v!.Value).ToList();
        var goalsAgainst = played.Select(x => x.HomeTeamId == teamId ? x.AwayScoreFt : x.HomeScoreFt)
                                 .Where(v => v.HasValue).Select(v => (decimal)v!.Value).ToList();

        dto.AvgGoalsFor = goalsFor.Count > 0 ? Round(goalsFor.Average(), 2) : null;
        dto.AvgGoalsAgainst = goalsAgainst.Count > 0 ? Round(goalsAgainst.Average(), 2) : null;
        return dto;
    }

    private static SeasonAveragesDto BuildAverages(
        int teamId,
        HashSet<int> seasonIds,
        int excludeMatchId,
        DateTime before,
        List<SeasonStatRow> stats)
    {
        // Stat rows have no status check; any row with a kickoff before the cut-off counts.
        var rows = stats
            .Where(x => seasonIds.Contains(x.SeasonId)
                        && x.TeamId == teamId
                        && x.MatchId != excludeMatchId
                        && x.KickoffAt < before)
            .ToList();

        var dto = new SeasonAveragesDto { MatchesPlayed = rows.Count };
        if (rows.Count == 0) return dto;

        // Most stats round to one digit, but cards use two. For example, yellows 1, 0, 0 average
        // to 0.33 rather than 0.3.
        dto.Possession = AvgDecimal(rows.Select(x => x.PossessionPct), 1);
        dto.ShotsTotal = AvgShort(rows.Select(x => x.ShotsTotal), 1);
        dto.ShotsOnTarget = AvgShort(rows.Select(x => x.ShotsOnTarget), 1);
        dto.Corners = AvgShort(rows.Select(x => x.Corners), 1);
        dto.Fouls = AvgShort(rows.Select(x => x.Fouls), 1);
        dto.Offsides = AvgShort(rows.Select(x => x.Offsides), 1);
        // The cast lifts the card counts to short? so they fit AvgShort.
        dto.YellowCards = AvgShort(rows.Select(x => (short?)x.YellowCards), 2);
        dto.RedCards = AvgShort(rows.Select(x => (short?)x.RedCards), 2);
        return dto;
    }

    private static List<FormResultDto> BuildForm(
        int teamId,
        HashSet<int> seasonIds,
        int excludeMatchId,
        DateTime before,
        List<SeasonMatchRow> matches)
    {
        // Takes the five newest matches by kickoff; the loop below walks them oldest first.
        var last5 = matches
            .Where(x => seasonIds.Contains(x.SeasonId)
                        && (x.HomeTeamId == teamId || x.AwayTeamId == teamId)
                        && x.Status == "finished"
                        && x.MatchId != excludeMatchId
                        && x.KickoffAt < before)
            .OrderByDescending(x => x.KickoffAt)
            .Take(5)
            .ToList();

        var list = new List<FormResultDto>();
        foreach (var m in last5.AsEnumerable().Reverse())
        {
            var isHome = m.HomeTeamId == teamId;
            var us = isHome ? m.HomeScoreFt : m.AwayScoreFt;
            var them = isHome ? m.AwayScoreFt : m.HomeScoreFt;
            // Unscored matches are skipped after Take(5), so the form can hold fewer than five
            // entries even when older scored matches exist.
            if (!us.HasValue || !them.HasValue) continue;

            var result = us > them ? "W" : us < them ? "L" : "D";
            list.Add(new FormResultDto
            {
                MatchId = m.MatchId,
                KickoffAt = m.KickoffAt,
                OpponentName = isHome ? m.AwayTeamName : m.HomeTeamName,
                IsHome = isHome,
                GoalsFor = us.Value,
                GoalsAgainst = them.Value,
                Result = result,
            });
        }

        return list;
    }

    private static List<TopScorerDto> BuildTopScorers(
        int teamId,
        HashSet<int> seasonIds,
        int excludeMatchId,
        DateTime before,
        List<SeasonGoalRow> goals)
    {
        var filtered = goals
            .Where(x => seasonIds.Contains(x.SeasonId)
                        && x.TeamId == teamId
                        && x.MatchId != excludeMatchId
                        && x.KickoffAt < before)
            .ToList();

        // Entries are keyed by name, so two players sharing a name are merged, and a player's
        // goals and assists land on one entry.
        var acc = new Dictionary<string, TopScorerDto>();

        TopScorerDto ScorerEntry(string key)
        {
            if (!acc.TryGetValue(key, out var e))
            {
                e = new TopScorerDto { PlayerName = key };
                acc[key] = e;
            }

            return e;
        }

        foreach (var g in filtered)
        {
            // A goal always counts for its scorer. An assist counts only when both the assist id
            // and the assist name are present.
            ScorerEntry(g.ScorerName).Goals++;

            if (g.AssistPlayerId.HasValue && g.AssistName is not null)
                ScorerEntry(g.AssistName).Assists++;
        }

        // Ranked by goals, then assists, then name ascending, keeping five. For example, a player
        // with 3 goals and 0 assists ranks below one with 3 goals and 2 assists.
        return acc.Values
            .OrderByDescending(s => s.Goals).ThenByDescending(s => s.Assists).ThenBy(s => s.PlayerName)
            .Take(5)
            .ToList();
    }

    /// <summary>
    /// Nulls are ignored before averaging. For example, 3, 4 and null give 3.5, and an input with
    /// only nulls gives null rather than zero.
    /// </summary>
    private static decimal? AvgShort(IEnumerable<short?> values, int digits)
    {
        var arr = values.Where(v => v.HasValue).Select(v => (decimal)v!.Value).ToList();
        return arr.Count > 0 ? Round(arr.Average(), digits) : null;
    }

    private static decimal? AvgDecimal(IEnumerable<decimal?> values, int digits)
    {
        var arr = values.Where(v => v.HasValue).Select(v => v!.Value).ToList();
        return arr.Count > 0 ? Round(arr.Average(), digits) : null;
    }

    /// <summary>
    /// AwayFromZero makes 2.25 round to 2.3 at one digit, where Math.Round's default to-even mode
    /// would give 2.2.
    /// </summary>
    private static decimal Round(decimal value, int digits) => Math.Round(value, digits, MidpointRounding.AwayFromZero);

    private static MatchTeamOpenAiPredictionDto? BuildOpenAiPrediction(int teamId, IEnumerable<MatchPredictionOpenAi> openAiPredictions)
    {
        // Takes the first row for the team, so with several rows for one team the result depends
        // on the order of the given sequence.
        var openAi = openAiPredictions.FirstOrDefault(x => x.TeamId == teamId);
        return openAi is null
            ? null
            : new MatchTeamOpenAiPredictionDto
            {
                PredictedGoals = openAi.PredictedGoals,
                PredictedShotsOnTarget = openAi.PredictedShotsOnTarget,
                PredictedCorners = openAi.PredictedCorners,
                PredictedFouls = openAi.PredictedFouls,
                PredictedYellowCards = openAi.PredictedYellowCards,
                PredictedRedCards = openAi.PredictedRedCards,
                Confidence = openAi.Confidence,
                Model = openAi.Model,
                PredictedAt = openAi.PredictedAt,
            };
    }
}
