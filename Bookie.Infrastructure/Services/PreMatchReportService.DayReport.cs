/*
 * Builds the pre-match report for one calendar day by loading that day's matches and everything
 * the report attaches to them, then assembling league/season groups of per-match DTOs. Each match
 * first gets its set of seasons to look back over. History, predictions, actuals, model
 * parameters, team strengths and odds are then each fetched in one batch for the whole day and
 * held in dictionaries keyed by match, team or league. The final loop walks the sorted matches
 * once, opening a new group whenever league or season changes, and fills each match from those
 * dictionaries and from BuildTeamReport and BuildActual.
 */
using Bookie.Application.DTOs.Reports;
using Bookie.Application.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public partial class PreMatchReportService : IPreMatchReportService
{
    /// <summary>
    /// The returned DTO carries the day's match count and, when there are matches, the grouped
    /// reports.
    /// </summary>
    public async Task<PreMatchReportDto> GetPreMatchReportAsync(
        DateOnly date, int seasonsBack = 0, CancellationToken ct = default)
    {
        // Clamps the look-back to 0..10 extra seasons, so a request of -3 becomes 0 and 25 becomes
        // 10.
        if (seasonsBack < 0) seasonsBack = 0;
        if (seasonsBack > 10) seasonsBack = 10;

        var report = new PreMatchReportDto { Date = date, SeasonsBack = seasonsBack };

        // Half-open window from midnight to the next midnight, so a kickoff exactly at the next
        // midnight belongs to the following day.
        var dayStart = date.ToDateTime(TimeOnly.MinValue);
        var dayEnd = dayStart.AddDays(1);

        // 1. Day matches
        var matches = await _db.Matches.AsNoTracking()
            .Where(m => m.KickoffAt >= dayStart && m.KickoffAt < dayEnd)
            .Select(m => new
            {
                m.MatchId,
                m.KickoffAt,
                m.Status,
                m.Stadium,
                m.Referee,
                m.HomeScoreHt,
                m.AwayScoreHt,
                m.HomeScoreFt,
                m.AwayScoreFt,
                m.HomeTeamId,
                HomeTeamName = m.HomeTeam.Name,
                m.AwayTeamId,
                AwayTeamName = m.AwayTeam.Name,
                SeasonId = m.Matchday.SeasonId,
                SeasonName = m.Matchday.Season.Name,
                m.Matchday.Season.LeagueId,
                LeagueName = m.Matchday.Season.League.Name,
                Country = m.Matchday.Season.League.Country,
            })
            .OrderBy(m => m.Country).ThenBy(m => m.LeagueName).ThenBy(m => m.KickoffAt)
            .ToListAsync(ct);

        // With no matches the method returns here and runs none of the later queries.
        report.MatchCount = matches.Count;
        if (matches.Count == 0) return report;

        // 2. Season scoping
        var maxKickoff = matches.Max(m => m.KickoffAt);
        // These league ids also scope the model-parameter and team-strength queries further down.
        var leagueIds = matches.Select(m => m.LeagueId).Distinct().ToList();

        // Loads every season of the day's leagues, not just the current ones, so older seasons are
        // available for the look-back.
        var leagueSeasons = await _db.Seasons.AsNoTracking()
            .Where(s => leagueIds.Contains(s.LeagueId))
            .Select(s => new { s.SeasonId, s.LeagueId, s.StartDate, s.Name })
            .ToListAsync(ct);
        // Each league's seasons are sorted newest first, so skipping forward from a season's index
        // walks back in time.
        var seasonsByLeague = leagueSeasons.GroupBy(s => s.LeagueId)
            .ToDictionary(g => g.Key, g => g.OrderByDescending(x => x.StartDate).ToList());

        // Per match: the set of season ids its history is drawn from, and the same seasons' names
        // oldest first for display.
        var matchToSeasons = new Dictionary<int, HashSet<int>>();
        var matchSeasonNames = new Dictionary<int, List<string>>();
        foreach (var m in matches)
        {
            // Take(0).ToList() yields an empty list of the same anonymous type, which keeps both
            // branches of the conditional type-compatible.
            var ordered = seasonsByLeague.TryGetValue(m.LeagueId, out var list) ? list : leagueSeasons.Take(0).ToList();
            // Worked case: seasons S4, S3, S2, S1 newest first, match in S3 (idx 1), seasonsBack 2
            // gives S3, S2, S1; with seasonsBack 5 it stops at S1 because Take does not pad.
            var idx = ordered.FindIndex(s => s.SeasonId == m.SeasonId);
            // When the match's season is not in the loaded list, the Where also finds nothing and
            // the fallback below takes over.
            var included = idx < 0
                ? ordered.Where(s => s.SeasonId == m.SeasonId).ToList()
                : ordered.Skip(idx).Take(seasonsBack + 1).ToList();
            if (included.Count == 0)
                included = new[] { new { m.SeasonId, m.LeagueId, StartDate = default(DateOnly), Name = m.SeasonName } }.ToList();
            matchToSeasons[m.MatchId] = included.Select(x => x.SeasonId).ToHashSet();
            // Names are re-sorted by StartDate ascending, giving oldest first, opposite to the
            // look-up order.
            matchSeasonNames[m.MatchId] = included.OrderBy(x => x.StartDate).Select(x => x.Name).ToList();
        }

        // Union of all matches' season sets, so the history queries below run once for the whole
        // day.
        var allSeasonIds = matchToSeasons.Values.SelectMany(x => x).Distinct().ToList();

        // 3. Batch-load historical stats
        var seasonMatches = await _db.Matches.AsNoTracking()
            .Where(m => allSeasonIds.Contains(m.Matchday.SeasonId) && m.KickoffAt < maxKickoff)
            .Select(m => new SeasonMatchRow(
                m.Matchday.SeasonId, m.MatchId, m.KickoffAt,
                m.HomeTeamId, m.AwayTeamId, m.HomeTeam.Name, m.AwayTeam.Name,
                m.Status, m.HomeScoreFt, m.AwayScoreFt))
            .ToListAsync(ct);

        // Per-team stat rows for the same seasons and cut-off, carrying season and kickoff so they
        // can be filtered per match in memory.
        var seasonStats = await _db.MatchTeamStats.AsNoTracking()
            .Where(s => allSeasonIds.Contains(s.Match.Matchday.SeasonId) && s.Match.KickoffAt < maxKickoff)
            .Select(s => new SeasonStatRow(
                s.Match.Matchday.SeasonId, s.MatchId, s.TeamId, s.Match.KickoffAt,
                s.PossessionPct, s.ShotsTotal, s.ShotsOnTarget, s.Corners, s.Fouls, s.Offsides,
                s.YellowCards, s.RedCards))
            .ToListAsync(ct);

        // Goal rows with scorer and optional assister; the assister name is null when there is no
        // assist player.
        var seasonGoals = await _db.MatchGoals.AsNoTracking()
            .Where(g => allSeasonIds.Contains(g.Match.Matchday.SeasonId) && g.Match.KickoffAt < maxKickoff)
            .Select(g => new SeasonGoalRow(
                g.Match.Matchday.SeasonId, g.MatchId, g.TeamId, g.Match.KickoffAt,
                g.PlayerId, g.Player.FullName, g.AssistPlayerId, g.AssistPlayer != null ? g.AssistPlayer.FullName : null))
            .ToListAsync(ct);

        // 4. Predictions
        var dayMatchIds = matches.Select(m => m.MatchId).ToList();
        // Keyed by (match, team) so home and away predictions of one match stay separate; if a
        // failure occurs while loading, the map stays as filled so far and the report is still
        // built.
        var predictions = new Dictionary<(int matchId, int teamId), MatchTeamPredictionDto>();
        try
        {
            var rows = await _db.MatchPredictions.AsNoTracking()
                .Where(p => dayMatchIds.Contains(p.MatchId))
                .ToListAsync(ct);
            // Rows are not ordered, so when two rows share a key the one that comes later in the
            // result overwrites the earlier.
            foreach (var p in rows)
                predictions[(p.MatchId, p.TeamId)] = new MatchTeamPredictionDto
                {
                    PredictedGoals = p.PredictedGoals,
                    PredictedShotsTotal = p.PredictedShotsTotal,
                    PredictedShotsOnTarget = p.PredictedShotsOnTarget,
                    PredictedCorners = p.PredictedCorners,
                    PredictedFouls = p.PredictedFouls,
                    PredictedYellowCards = p.PredictedYellowCards,
                    ModelTrainedAt = p.ModelTrainedAt,
                    HalfLifeDays = p.HalfLifeDays,
                    PredictedAt = p.PredictedAt
                };
        }
        catch { }

        var openAiPredictions = new Dictionary<(int matchId, int teamId), MatchTeamOpenAiPredictionDto>();
        try
        {
            // Sorted newest first so that the first row seen for each key is the most recent
            // prediction.
            var rows = await _db.MatchPredictionOpenAis.AsNoTracking()
                .Where(p => dayMatchIds.Contains(p.MatchId))
                .OrderByDescending(p => p.PredictedAt)
                .ToListAsync(ct);
            foreach (var p in rows)
            {
                var key = (p.MatchId, p.TeamId);
                if (openAiPredictions.ContainsKey(key)) continue; // keep the newest
                openAiPredictions[key] = new MatchTeamOpenAiPredictionDto
                {
                    PredictedGoals = p.PredictedGoals,
                    PredictedShotsOnTarget = p.PredictedShotsOnTarget,
                    PredictedCorners = p.PredictedCorners,
                    PredictedFouls = p.PredictedFouls,
                    PredictedYellowCards = p.PredictedYellowCards,
                    PredictedRedCards = p.PredictedRedCards,
                    Confidence = p.Confidence,
                    Model = p.Model,
                    PredictedAt = p.PredictedAt
                };
            }
        }
        catch { }

        // 5. Actuals for finished matches
        var actuals = new Dictionary<(int matchId, int teamId), MatchTeamActualDto>();
        // Only matches whose Status equals the exact string "finished" get actual stats loaded.
        var finishedMatchIds = matches.Where(m => m.Status == "finished").Select(m => m.MatchId).ToList();
        if (finishedMatchIds.Count > 0)
        {
            // Actuals come from the same team-stats table as history, restricted to the day's
            // finished matches.
            var actualRows = await _db.MatchTeamStats.AsNoTracking()
                .Where(s => finishedMatchIds.Contains(s.MatchId))
                .Select(s => new
                {
                    s.MatchId,
                    s.TeamId,
                    s.ShotsTotal,
                    s.ShotsOnTarget,
                    s.Corners,
                    s.Fouls,
                    s.YellowCards,
                    s.RedCards
                })
                .ToListAsync(ct);
            foreach (var a in actualRows)
                actuals[(a.MatchId, a.TeamId)] = new MatchTeamActualDto
                {
                    ShotsTotal = a.ShotsTotal,
                    ShotsOnTarget = a.ShotsOnTarget,
                    Corners = a.Corners,
                    Fouls = a.Fouls,
                    YellowCards = a.YellowCards,
                    RedCards = a.RedCards
                };
        }

        // 6. Model params, team strengths, odds
        var modelParams = new Dictionary<int, LeagueModelParamDto>();
        // Keyed by team and league, so a team playing in more than one league gets the strength
        // fitted for the league of this match.
        var teamStrengths = new Dictionary<(int teamId, int leagueId), TeamStrengthDto>();
        var oddsSummaries = new Dictionary<int, MatchOddsSummaryDto>();
        var extraOdds = new Dictionary<int, List<MatchExtraOddsDto>>();
        var oddsApiNames = new Dictionary<int, string>();

        try
        {
            var paramRows = await _db.LeagueModelParams.AsNoTracking()
                .Where(p => leagueIds.Contains(p.LeagueId))
                .ToListAsync(ct);
            foreach (var p in paramRows)
                modelParams[p.LeagueId] = new LeagueModelParamDto
                {
                    HomeAdvantage = p.HomeAdvantage,
                    Rho = p.Rho,
                    AvgHomeGoals = p.AvgHomeGoals,
                    AvgAwayGoals = p.AvgAwayGoals,
                    MatchesUsed = p.MatchesUsed,
                    HalfLifeDays = p.HalfLifeDays,
                    TrainedAt = p.TrainedAt
                };

            // Distinct ids of every home and away team of the day, reused for strengths and odds
            // aliases.
            var teamIds = matches.SelectMany(m => new[] { m.HomeTeamId, m.AwayTeamId }).Distinct().ToList();

            var strengthRows = await _db.TeamStrengths.AsNoTracking()
                .Where(s => leagueIds.Contains(s.LeagueId) && teamIds.Contains(s.TeamId))
                .ToListAsync(ct);
            foreach (var s in strengthRows)
                teamStrengths[(s.TeamId, s.LeagueId)] = new TeamStrengthDto
                {
                    LogAttack = s.LogAttack,
                    LogDefense = s.LogDefense,
                    AttackFactor = Round((decimal)Math.Exp((double)s.LogAttack), 4),
                    DefenseFactor = Round((decimal)Math.Exp((double)s.LogDefense), 4),
                    MatchesUsed = s.MatchesUsed,
                    TrainedAt = s.TrainedAt
                };

            var oddsRows = await _db.MatchOdds.AsNoTracking()
                .Where(o => dayMatchIds.Contains(o.MatchId))
                .ToListAsync(ct);
            // One summary per match, averaging the prices of every odds row stored for it.
            foreach (var grp in oddsRows.GroupBy(o => o.MatchId))
            {
                var rows = grp.ToList();
                if (rows.Count == 0) continue;
                var avgH = rows.Average(x => x.HomeOdds);
                var avgD = rows.Average(x => x.DrawOdds);
                var avgA = rows.Average(x => x.AwayOdds);
                // Totals fields are optional per row, so each is averaged only over rows that have
                // it and left null when none do.
                var totalLines = rows.Where(x => x.TotalLine.HasValue).Select(x => x.TotalLine!.Value).ToList();
                var overOdds = rows.Where(x => x.OverOdds.HasValue).Select(x => x.OverOdds!.Value).ToList();
                var underOdds = rows.Where(x => x.UnderOdds.HasValue).Select(x => x.UnderOdds!.Value).ToList();
                var avgOver = overOdds.Count > 0 ? Round(overOdds.Average(), 3) : (decimal?)null;
                var avgUnder = underOdds.Count > 0 ? Round(underOdds.Average(), 3) : (decimal?)null;

                oddsSummaries[grp.Key] = new MatchOddsSummaryDto
                {
                    BookmakerCount = rows.Count,
                    AvgHomeOdds = Round(avgH, 3),
                    AvgDrawOdds = Round(avgD, 3),
                    AvgAwayOdds = Round(avgA, 3),
                    AvgTotalLine = totalLines.Count > 0 ? Round(totalLines.Average(), 2) : null,
                    AvgOverOdds = avgOver,
                    AvgUnderOdds = avgUnder,
                    HomeImplied = Round(1m / avgH, 4),
                    DrawImplied = Round(1m / avgD, 4),
                    AwayImplied = Round(1m / avgA, 4),
                    OverImplied = avgOver.HasValue && avgOver.Value > 0
                        ? Round(1m / avgOver.Value, 4) : null,
                    UnderImplied = avgUnder.HasValue && avgUnder.Value > 0
                        ? Round(1m / avgUnder.Value, 4) : null,
                    TotalsBookmakerCount = Math.Max(totalLines.Count, Math.Max(overOdds.Count, underOdds.Count)),
                    LatestFetchedAt = rows.Max(x => x.FetchedAt)
                };
            }

            // Extra market odds per match, ordered by market and bookmaker.
            var extraOddsRows = await _db.MatchExtraOdds.AsNoTracking()
                .Where(o => dayMatchIds.Contains(o.MatchId))
                .OrderBy(o => o.Market)
                .ThenBy(o => o.Bookmaker)
                .ToListAsync(ct);
            // Rows are appended in query order, so each match's list stays sorted by market and
            // then bookmaker.
            foreach (var o in extraOddsRows)
            {
                if (!extraOdds.TryGetValue(o.MatchId, out var list))
                {
                    list = new List<MatchExtraOddsDto>();
                    extraOdds[o.MatchId] = list;
                }
                list.Add(new MatchExtraOddsDto
                {
                    Market = o.Market,
                    Bookmaker = o.Bookmaker,
                    Line = o.Line,
                    OverOdds = o.OverOdds,
                    UnderOdds = o.UnderOdds,
                    FetchedAt = o.FetchedAt
                });
            }

            var aliasRows = await _db.TeamOddsAliases.AsNoTracking()
                .Where(a => teamIds.Contains(a.TeamId))
                .ToListAsync(ct);
            // If a team has several aliases, the one read last wins.
            foreach (var a in aliasRows)
                oddsApiNames[a.TeamId] = a.OddsApiName;
        }
        catch { }

        // 7. Group consecutive day matches by league and season
        var groups = new List<LeagueGroupDto>();
        // Groups follow the country, league, kickoff sort of the match list; a new group starts on
        // any change of league or season, so if one league's matches from two seasons interleave
        // by kickoff, that league/season appears in more than one group.
        LeagueGroupDto? current = null;
        foreach (var m in matches)
        {
            if (current == null || current.LeagueId != m.LeagueId || current.SeasonId != m.SeasonId)
            {
                current = new LeagueGroupDto
                {
                    LeagueId = m.LeagueId,
                    LeagueName = m.LeagueName,
                    Country = m.Country,
                    SeasonId = m.SeasonId,
                    SeasonName = m.SeasonName,
                    ModelParams = modelParams.GetValueOrDefault(m.LeagueId)
                };
                groups.Add(current);
            }

            // Every day match got an entry in the season-scoping loop, so this lookup and the
            // names lookup below always find a key.
            var seasonIds = matchToSeasons[m.MatchId];
            var match = new MatchReportDto
            {
                MatchId = m.MatchId,
                KickoffAt = m.KickoffAt,
                Status = m.Status,
                Stadium = m.Stadium,
                Referee = m.Referee,
                HomeTeamId = m.HomeTeamId,
                HomeTeamName = m.HomeTeamName,
                AwayTeamId = m.AwayTeamId,
                AwayTeamName = m.AwayTeamName,
                HomeScoreHt = m.HomeScoreHt,
                AwayScoreHt = m.AwayScoreHt,
                HomeScoreFt = m.HomeScoreFt,
                AwayScoreFt = m.AwayScoreFt,
                SeasonsIncluded = matchSeasonNames[m.MatchId],
                Home = BuildTeamReport(m.HomeTeamId, m.HomeTeamName, seasonIds, m.MatchId, m.KickoffAt,
                    seasonMatches, seasonStats, seasonGoals),
                Away = BuildTeamReport(m.AwayTeamId, m.AwayTeamName, seasonIds, m.MatchId, m.KickoffAt,
                    seasonMatches, seasonStats, seasonGoals)
            };

            // Each lookup yields null when the batch had no row for the key, including when its
            // loading block failed.
            match.Home.Prediction = predictions.GetValueOrDefault((m.MatchId, m.HomeTeamId));
            match.Away.Prediction = predictions.GetValueOrDefault((m.MatchId, m.AwayTeamId));
            match.Home.OpenAiPrediction = openAiPredictions.GetValueOrDefault((m.MatchId, m.HomeTeamId));
            match.Away.OpenAiPrediction = openAiPredictions.GetValueOrDefault((m.MatchId, m.AwayTeamId));
            // The full-time score is passed separately from the stats map to BuildActual.
            match.Home.Actual = BuildActual(m.MatchId, m.HomeTeamId, m.HomeScoreFt, actuals);
            match.Away.Actual = BuildActual(m.MatchId, m.AwayTeamId, m.AwayScoreFt, actuals);
            match.Home.Strength = teamStrengths.GetValueOrDefault((m.HomeTeamId, m.LeagueId));
            match.Away.Strength = teamStrengths.GetValueOrDefault((m.AwayTeamId, m.LeagueId));
            match.Home.OddsApiName = oddsApiNames.GetValueOrDefault(m.HomeTeamId);
            match.Away.OddsApiName = oddsApiNames.GetValueOrDefault(m.AwayTeamId);
            match.Odds = oddsSummaries.GetValueOrDefault(m.MatchId);
            // ExtraOdds is never null; a match without extra odds gets an empty list.
            match.ExtraOdds = extraOdds.GetValueOrDefault(m.MatchId) ?? new List<MatchExtraOddsDto>();

            // The match joins the group opened or kept at the top of this iteration.
            current.Matches.Add(match);
        }

        report.Groups = groups;
        return report;
    }
}
