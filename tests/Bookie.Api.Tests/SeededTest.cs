/*
 * Seeds each test with one shared history before it runs. InitializeAsync first lets the base
 * class prepare, then builds leagues, seasons and matches in memory and hands the whole graph to
 * SeedAsync in one call. Kickoff order is what the tests rest on: the finished matches precede
 * FixtureDay, and on that day EarlyFixture, already finished, kicks off before the scheduled
 * LateFixture and LigaFixture.
 */
using Bookie.Domain.Entities;
using static Bookie.Api.Tests.TestData;

namespace Bookie.Api.Tests;

/// <summary>
/// A small history as the data feed leaves it: the Premier League's 2024/25 and 2025/26 seasons and
/// La Liga's 2025/26; finished matches with statistics, goals, cards and penalties; and a fixture
/// day, 2025-09-13, with odds, predictions, model parameters, strengths and odds names.
/// </summary>
public abstract class SeededTest(ApiFactory factory) : ApiTest(factory)
{
    /// <summary>
    /// Every fixture kickoff, and the date the report tests ask for, derives from this day.
    /// </summary>
    protected static readonly DateOnly FixtureDay = new(2025, 9, 13);

    /// <summary>
    /// Built per test instance, so each test seeds fresh entity objects.
    /// </summary>
    protected readonly Team Arsenal = Team("Arsenal"), Chelsea = Team("Chelsea"), Everton = Team("Everton"),
        Sevilla = Team("Sevilla"), Betis = Team("Real Betis");
    protected readonly Player Saka = Player("Bukayo Saka"), Odegaard = Player("Martin Odegaard"), Palmer = Player("Cole Palmer");
    /// <summary>
    /// Assigned in InitializeAsync and null until then.
    /// </summary>
    protected Match LastSeason = null!, Opener = null!, AwayWin = null!, Unscored = null!,
        EarlyFixture = null!, LateFixture = null!, LigaFixture = null!;

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        var epl = League("Premier League");
        var previous = Matchday(Season(epl, "2024/25", 2024));
        var current = Matchday(Season(epl, "2025/26", 2025));
        var liga = Matchday(Season(League("La Liga", "Spain"), "2025/26", 2025));

        // LastSeason is a 1-1 draw in the previous season. It lies outside the default season
        // window and shows up only when a report widens that window.
        LastSeason = Finished(previous, Arsenal, Chelsea, new(2025, 3, 1, 15, 0, 0), 1, 1);
        Opener = Finished(current, Arsenal, Chelsea, new(2025, 8, 16, 15, 0, 0), 2, 1);
        AwayWin = Finished(current, Everton, Arsenal, new(2025, 8, 23, 15, 0, 0), 0, 1);
        // Unscored is finished but has no score, so it counts as played while staying out of goal
        // averages and form.
        Unscored = Finished(current, Chelsea, Everton, new(2025, 8, 30, 15, 0, 0), null, null);
        // EarlyFixture is finished 2-0 yet falls on FixtureDay. It therefore appears in that day's
        // report and must be left out of its own history, but included in LateFixture's.
        EarlyFixture = Finished(current, Arsenal, Chelsea, FixtureDay.ToDateTime(new(13, 0)), 2, 0);
        LateFixture = Fixture(current, Everton, Arsenal, FixtureDay.ToDateTime(new(18, 0)));
        LigaFixture = Fixture(liga, Sevilla, Betis, FixtureDay.ToDateTime(new(21, 0)));

        // Arsenal's three statistics rows average to 55 possession, 13 shots ((15 + 11) / 2, since
        // AwayWin has no shot count) and 1.00 yellow card; Chelsea's only row is in Opener. Saka's
        // two Opener goals, one a penalty, drive the player tests, together with his open-ended
        // Arsenal contract after an ended one. The two OpenAi rows for Arsenal in EarlyFixture
        // differ only in time, so reports must pick the later one, 1.6.
        await SeedAsync(LastSeason, Opener, AwayWin, Unscored, EarlyFixture, LateFixture, LigaFixture,
            Stats(Opener, Arsenal, 60, 15, 7, 2), Stats(Opener, Chelsea, 40, 8, 3, 3),
            Stats(AwayWin, Arsenal, 50, null, 5, 1), Stats(EarlyFixture, Arsenal, 55, 11, 6, 0),
            Goal(Opener, Arsenal, Saka, 12, 0, "penalty", null), Goal(Opener, Chelsea, Palmer, 45, 1, "open_play", null),
            Goal(Opener, Arsenal, Saka, 45, 2, "open_play", Odegaard),
            new MatchCard { Match = Opener, Team = Arsenal, Player = Saka, Minute = 30, CardType = "yellow" },
            new MatchPenalty { Match = Opener, Team = Arsenal, Player = Saka, Minute = 12, Result = "converted" },
            new PlayerContract { Player = Saka, Team = Chelsea, StartDate = new(2017, 7, 1), EndDate = new(2018, 6, 30) },
            new PlayerContract { Player = Saka, Team = Arsenal, StartDate = new(2018, 7, 1) },
            Odds(EarlyFixture, "one", 2.50m, 3.40m, 2.90m, 2.5m), Odds(EarlyFixture, "two", 2.60m, 3.30m, 2.80m, null),
            new MatchExtraOdds { Match = EarlyFixture, Market = "corners", Bookmaker = "one", Line = 9.5m, OverOdds = 1.8m, UnderOdds = 2m, FetchedAt = new(2025, 9, 12) },
            new MatchPrediction { Match = EarlyFixture, Team = Arsenal, PredictedGoals = 1.9m, ModelTrainedAt = new(2025, 9, 1), PredictedAt = new(2025, 9, 12) },
            OpenAi(EarlyFixture, Arsenal, 1.1m, new(2025, 9, 11)), OpenAi(EarlyFixture, Arsenal, 1.6m, new(2025, 9, 12)),
            OpenAi(EarlyFixture, Chelsea, 0.7m, new(2025, 9, 12)),
            new LeagueModelParam { League = epl, HomeAdvantage = 0.25m, Rho = -0.05m, MatchesUsed = 380, TrainedAt = new(2025, 9, 1) },
            new TeamStrength { Team = Arsenal, League = epl, LogAttack = 0.2m, LogDefense = -0.1m, MatchesUsed = 38, TrainedAt = new(2025, 9, 1) },
            new TeamOddsAlias { Team = Arsenal, OddsApiName = "Arsenal FC" });
    }

    /// <summary>
    /// Corners and fouls are fixed. Shots may be null, to exercise averages that skip missing
    /// values.
    /// </summary>
    private static MatchTeamStats Stats(Match match, Team team, decimal possession, short? shots, short onTarget, short yellows)
        => new() { Match = match, Team = team, PossessionPct = possession, ShotsTotal = shots, ShotsOnTarget = onTarget, Corners = 5, Fouls = 10, YellowCards = yellows };

    /// <summary>
    /// added is stoppage time, so Opener's two minute-45 goals order as 45+1 and then 45+2.
    /// </summary>
    private static MatchGoal Goal(Match match, Team team, Player scorer, short minute, short added, string type, Player? assist)
        => new() { Match = match, Team = team, Player = scorer, Minute = minute, AddedTime = added, GoalType = type, AssistPlayer = assist };

    /// <summary>
    /// Only bookmaker "one" gets a totals line, so totals average over one bookmaker while 1X2 odds
    /// average over two, e.g. home (2.50 + 2.60) / 2 = 2.55.
    /// </summary>
    private static MatchOdds Odds(Match match, string bookmaker, decimal home, decimal draw, decimal away, decimal? totalLine)
        => new()
        {
            Match = match, Bookmaker = bookmaker, HomeOdds = home, DrawOdds = draw, AwayOdds = away, TotalLine = totalLine,
            OverOdds = totalLine is null ? null : 1.9m, UnderOdds = totalLine is null ? null : 1.95m, FetchedAt = new(2025, 9, 12),
        };

    /// <summary>
    /// All these rows share one model name and confidence, so only time, team and goals set them
    /// apart.
    /// </summary>
    private static MatchPredictionOpenAi OpenAi(Match match, Team team, decimal goals, DateTime at)
        => new() { Match = match, Team = team, PredictedGoals = goals, Confidence = "Medium", Model = "test-model", PredictedAt = at };
}
