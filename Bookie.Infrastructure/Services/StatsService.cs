/*
 * Builds read-only career and team dashboards from the EF Core context by running several
 * no-tracking queries and aggregating the results in memory. Each public method first looks up its
 * player or team and returns null if there is none. It then loads narrow anonymous projections
 * with ToListAsync and derives several things from those lists: totals, per-season breakdowns kept
 * in dictionaries keyed by season id, and short "latest" lists. The only state the methods share
 * is the injected context, and nothing is cached between calls.
 */
using Bookie.Application.DTOs.Reports;
using Bookie.Application.DTOs.Stats;
using Bookie.Application.Interfaces;
using Bookie.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public class StatsService : IStatsService
{
    private readonly BookieDbContext _db;
    public StatsService(BookieDbContext db) => _db = db;

    // ----- helpers -----

    private static decimal? AvgN(IEnumerable<double?> values, int digits)
    {
        // Null entries are dropped first, so a missing stat never pulls an average down toward
        // zero.
        var list = values.Where(v => v.HasValue).Select(v => v!.Value).ToList();
        // With no values left the result is null rather than zero; otherwise Math.Round uses its
        // default to-even midpoint rule, e.g. values 52.0, null and 52.5 average to 52.25, which
        // rounds to 52.2 at one digit.
        return list.Count == 0 ? null : (decimal)Math.Round(list.Average(), digits);
    }

    // ============================================================
    // Player career stats
    // ============================================================

    public async Task<PlayerStatsDto?> GetPlayerStatsAsync(int playerId, CancellationToken ct = default)
    {
        // Only the columns needed for the header are projected, and the query stops at the first
        // match.
        var player = await _db.Players.AsNoTracking()
            .Where(p => p.PlayerId == playerId)
            .Select(p => new { p.PlayerId, p.FullName, p.Nationality, p.PrimaryPosition, p.BirthDate })
            .FirstOrDefaultAsync(ct);
        // A missing player yields null rather than an empty DTO, so callers can tell "not found"
        // apart from "no stats".
        if (player is null) return null;

        var dto = new PlayerStatsDto
        {
            PlayerId = player.PlayerId,
            FullName = player.FullName,
            Nationality = player.Nationality,
            PrimaryPosition = player.PrimaryPosition,
            BirthDate = player.BirthDate
        };

        // Current club: latest open contract.
        dto.CurrentTeam = await _db.PlayerContracts.AsNoTracking()
            .Where(c => c.PlayerId == playerId && c.EndDate == null)
            .OrderByDescending(c => c.StartDate)
            .Select(c => c.Team.Name)
            .FirstOrDefaultAsync(ct);

        // Goals joined to kickoff (for game-time sorting / latest list).
        var goals = await _db.MatchGoals.AsNoTracking()
            .Where(g => g.PlayerId == playerId)
            .Select(g => new
            {
                g.MatchId, g.GoalType, g.Minute, g.AddedTime,
                g.Match.KickoffAt,
                HomeTeamName = g.Match.HomeTeam.Name, AwayTeamName = g.Match.AwayTeam.Name,
                g.Match.Matchday.SeasonId,
                SeasonName = g.Match.Matchday.Season.Name,
                LeagueName = g.Match.Matchday.Season.League.Name
            })
            .ToListAsync(ct);

        // Assists come from the same goal table but filtered on the assisting player, giving one
        // row per assisted goal.
        var assists = await _db.MatchGoals.AsNoTracking()
            .Where(g => g.AssistPlayerId == playerId)
            .Select(g => new
            {
                g.Match.Matchday.SeasonId,
                SeasonName = g.Match.Matchday.Season.Name,
                LeagueName = g.Match.Matchday.Season.League.Name
            })
            .ToListAsync(ct);

        // Only the card type string is loaded, because cards feed nothing beyond the two counters
        // below.
        var cards = await _db.MatchCards.AsNoTracking()
            .Where(c => c.PlayerId == playerId)
            .Select(c => c.CardType)
            .ToListAsync(ct);

        // Every goal row credited to this player counts here, own goals included.
        dto.TotalGoals = goals.Count;
        dto.TotalAssists = assists.Count;
        // Counts distinct matches, so two goals in match 7 and one in match 9 give 2.
        dto.MatchesScored = goals.Select(g => g.MatchId).Distinct().Count();
        // Goal types are matched as exact lowercase literals, so a type outside these three counts
        // toward TotalGoals but toward no bucket.
        dto.GoalsOpenPlay = goals.Count(g => g.GoalType == "open_play");
        dto.GoalsPenalty = goals.Count(g => g.GoalType == "penalty");
        dto.GoalsOwn = goals.Count(g => g.GoalType == "own_goal");
        dto.YellowCards = cards.Count(c => c == "yellow");
        dto.RedCards = cards.Count(c => c == "red");

        // Per-season breakdown.
        var seasonAcc = new Dictionary<int, PlayerSeasonStatDto>();
        // Lazily creates one accumulator per season id, and the first row seen for a season fixes
        // its display names.
        PlayerSeasonStatDto SeasonEntry(int id, string name, string league)
        {
            if (!seasonAcc.TryGetValue(id, out var s))
            {
                s = new PlayerSeasonStatDto { SeasonName = name, LeagueName = league };
                seasonAcc[id] = s;
            }
            return s;
        }
        // Goals and assists share the same accumulators, so a season with only assists still gets
        // an entry.
        foreach (var g in goals) SeasonEntry(g.SeasonId, g.SeasonName, g.LeagueName).Goals++;
        foreach (var a in assists) SeasonEntry(a.SeasonId, a.SeasonName, a.LeagueName).Assists++;

        // Seasons are ranked by combined contributions, with ties broken alphabetically by season
        // name.
        dto.Seasons = seasonAcc.Values
            .OrderByDescending(s => s.Goals + s.Assists)
            .ThenBy(s => s.SeasonName)
            .ToList();

        // Latest goals list.
        dto.RecentGoals = goals
            .OrderByDescending(g => g.KickoffAt)
            .Take(10)
            .Select(g => new PlayerGoalDto
            {
                MatchId = g.MatchId,
                KickoffAt = g.KickoffAt,
                HomeTeamName = g.HomeTeamName,
                AwayTeamName = g.AwayTeamName,
                Minute = g.Minute,
                AddedTime = g.AddedTime,
                GoalType = g.GoalType
            })
            .ToList();

        return dto;
    }

    // ============================================================
    // Team dashboard & averages
    // ============================================================

    public async Task<TeamStatsDto?> GetTeamStatsAsync(int teamId, CancellationToken ct = default)
    {
        var team = await _db.Teams.AsNoTracking()
            .Where(t => t.TeamId == teamId)
            .Select(t => new { t.TeamId, t.Name, t.City, t.Stadium })
            .FirstOrDefaultAsync(ct);
        if (team is null) return null;

        var dto = new TeamStatsDto
        {
            TeamId = team.TeamId,
            Name = team.Name,
            City = team.City,
            Stadium = team.Stadium
        };

        // Finished matches involving this team.
        var matches = await _db.Matches.AsNoTracking()
            .Where(m => (m.HomeTeamId == teamId || m.AwayTeamId == teamId)
                     && m.Status == "finished"
                     && m.HomeScoreFt != null && m.AwayScoreFt != null)
            .Select(m => new
            {
                m.MatchId,
                m.KickoffAt,
                m.HomeTeamId,
                HomeTeamName = m.HomeTeam.Name,
                AwayTeamName = m.AwayTeam.Name,
                m.HomeScoreFt,
                m.AwayScoreFt,
                m.Matchday.SeasonId,
                SeasonName = m.Matchday.Season.Name,
                LeagueName = m.Matchday.Season.League.Name
            })
            .ToListAsync(ct);

        // Per-season totals are built in the same pass as the overall totals, so both always
        // agree.
        var seasonAcc = new Dictionary<int, TeamSeasonStatDto>();
        foreach (var m in matches)
        {
            // The team's side decides which score counts as "for" and which as "against".
            bool isHome = m.HomeTeamId == teamId;
            // The query keeps only rows where both full-time scores are set, so .Value always has
            // a value here.
            short gf = (isHome ? m.HomeScoreFt : m.AwayScoreFt)!.Value;
            short ga = (isHome ? m.AwayScoreFt : m.HomeScoreFt)!.Value;

            dto.Played++;
            dto.GoalsFor += gf;
            dto.GoalsAgainst += ga;
            // From the team's view, a home 2–1 gives win, an away 1–2 gives win, and equal scores
            // fall through to a draw.
            bool win = gf > ga, loss = gf < ga;
            if (win) dto.Wins++; else if (loss) dto.Losses++; else dto.Draws++;

            if (!seasonAcc.TryGetValue(m.SeasonId, out var s))
            {
                s = new TeamSeasonStatDto { SeasonName = m.SeasonName, LeagueName = m.LeagueName };
                seasonAcc[m.SeasonId] = s;
            }
            s.Played++;
            s.GoalsFor += gf;
            s.GoalsAgainst += ga;
            if (win) s.Wins++; else if (loss) s.Losses++; else s.Draws++;
        }

        // Seasons with the most finished matches come first, then they are ordered by name.
        dto.Seasons = seasonAcc.Values
            .OrderByDescending(s => s.Played)
            .ThenBy(s => s.SeasonName)
            .ToList();

        // Form — last 5 by kickoff desc (oldest of them first = left-to-right order).
        dto.Form = matches
            .OrderByDescending(m => m.KickoffAt)
            .Take(5)
            .Select(m =>
            {
                // The side and scores are worked out again for each of the five matches instead of
                // reusing the loop above.
                bool isHome = m.HomeTeamId == teamId;
                short gf = (isHome ? m.HomeScoreFt : m.AwayScoreFt)!.Value;
                short ga = (isHome ? m.AwayScoreFt : m.HomeScoreFt)!.Value;
                // The letter comes from the team's perspective: W when gf > ga, L when gf < ga, D
                // otherwise.
                return new FormResultDto
                {
                    Result = gf > ga ? "W" : gf < ga ? "L" : "D",
                    MatchId = m.MatchId,
                    KickoffAt = m.KickoffAt,
                    OpponentName = isHome ? m.AwayTeamName : m.HomeTeamName,
                    IsHome = isHome,
                    GoalsFor = gf,
                    GoalsAgainst = ga
                };
            })
            .Reverse() // left-to-right: oldest → newest
            .ToList();

        // Recent 5.
        dto.RecentMatches = matches
            .OrderByDescending(m => m.KickoffAt)
            .Take(5)
            .Select(m => new TeamRecentMatchDto
            {
                MatchId = m.MatchId,
                KickoffAt = m.KickoffAt,
                LeagueName = m.LeagueName,
                SeasonName = m.SeasonName,
                HomeTeamName = m.HomeTeamName,
                AwayTeamName = m.AwayTeamName,
                HomeScoreFt = m.HomeScoreFt,
                AwayScoreFt = m.AwayScoreFt
            })
            .ToList();

        // Averages.
        var statRows = await _db.MatchTeamStats.AsNoTracking()
            .Where(s => s.TeamId == teamId && s.Match.Status == "finished")
            .Select(s => new
            {
                s.PossessionPct, s.ShotsTotal, s.ShotsOnTarget, s.Corners, s.Fouls, s.Offsides,
                s.YellowCards, s.RedCards
            })
            .ToListAsync(ct);

        // MatchesPlayed counts team-stat rows, which come from a different table and filter than
        // dto.Played, so the two numbers can differ.
        var avg = new SeasonAveragesDto { MatchesPlayed = statRows.Count };
        // If there are no rows, every average stays unset rather than being computed from an empty
        // list.
        if (statRows.Count > 0)
        {
            // Possession and volume stats are rounded to one decimal and cards to two, since card
            // averages per match are usually well below one.
            avg.Possession = AvgN(statRows.Select(x => (double?)x.PossessionPct), 1);
            avg.ShotsTotal = AvgN(statRows.Select(x => (double?)x.ShotsTotal), 1);
            avg.ShotsOnTarget = AvgN(statRows.Select(x => (double?)x.ShotsOnTarget), 1);
            avg.Corners = AvgN(statRows.Select(x => (double?)x.Corners), 1);
            avg.Fouls = AvgN(statRows.Select(x => (double?)x.Fouls), 1);
            avg.Offsides = AvgN(statRows.Select(x => (double?)x.Offsides), 1);
            avg.YellowCards = AvgN(statRows.Select(x => (double?)x.YellowCards), 2);
            avg.RedCards = AvgN(statRows.Select(x => (double?)x.RedCards), 2);
        }
        dto.Averages = avg;

        // Top scorers at this team.
        var goalRows = await _db.MatchGoals.AsNoTracking()
            .Where(g => g.TeamId == teamId)
            .Select(g => new { Scorer = g.Player.FullName, Assist = g.AssistPlayer == null ? null : g.AssistPlayer.FullName })
            .ToListAsync(ct);

        // Scorers are keyed by full name, so rows carrying the same name accumulate into one
        // entry.
        var scorerAcc = new Dictionary<string, TopScorerDto>();
        // Creates the entry on first sight so that someone who only assisted still appears.
        TopScorerDto ScorerEntry(string name)
        {
            if (!scorerAcc.TryGetValue(name, out var s))
            {
                s = new TopScorerDto { PlayerName = name };
                scorerAcc[name] = s;
            }
            return s;
        }
        foreach (var g in goalRows)
        {
            ScorerEntry(g.Scorer).Goals++;
            // A goal without an assister adds nothing for assists.
            if (g.Assist != null) ScorerEntry(g.Assist).Assists++;
        }

        // Players are ranked by goals, then assists, then name, and only the first five are kept.
        dto.TopScorers = scorerAcc.Values
            .OrderByDescending(s => s.Goals)
            .ThenByDescending(s => s.Assists)
            .ThenBy(s => s.PlayerName)
            .Take(5)
            .ToList();

        return dto;
    }
}
