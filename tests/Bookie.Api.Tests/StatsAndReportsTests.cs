/*
 * Checks the statistics and report endpoints against the history SeededTest builds, asserting
 * figures traced by hand from those rows. StatsControllerTests covers per-player and per-team
 * aggregates. ReportsControllerTests covers the pre-match report for FixtureDay, single-match
 * details and head-to-head records. That includes how history is cut at each kickoff, bounded by
 * the season window and kept free of unscored matches. Unknown ids are expected to give 404.
 */
using System.Net;
using Bookie.Application.DTOs.Reports;
using Bookie.Application.DTOs.Stats;

namespace Bookie.Api.Tests;

public class StatsControllerTests(ApiFactory factory) : SeededTest(factory)
{
    [Fact]
    public async Task PlayerStats()
    {
        var saka = await GetAsync<PlayerStatsDto>($"api/players/{Saka.PlayerId}/stats");
        var odegaard = await GetAsync<PlayerStatsDto>($"api/players/{Odegaard.PlayerId}/stats");

        // Both of Saka's goals come in Opener, so MatchesScored is 1. CurrentTeam is Arsenal
        // because that contract has no end date, while the Chelsea one has ended.
        Assert.Equal((2, 1, 1, 1, 1, "Arsenal"), (saka.TotalGoals, saka.GoalsPenalty, saka.GoalsOpenPlay,
            saka.MatchesScored, saka.YellowCards, saka.CurrentTeam));
        Assert.Equal(2, Assert.Single(saka.Seasons).Goals);
        Assert.Equal(2, saka.RecentGoals.Count);
        // Odegaard scored nothing but assisted Saka's second goal, and still gets a season entry.
        Assert.Equal((0, 1, "2025/26"), (odegaard.Seasons[0].Goals, odegaard.Seasons[0].Assists, odegaard.Seasons[0].SeasonName));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Get, "api/players/404/stats"));
    }

    [Fact]
    public async Task TeamStats()
    {
        var arsenal = await GetAsync<TeamStatsDto>($"api/teams/{Arsenal.TeamId}/stats");

        // Played counts LastSeason, Opener, AwayWin and EarlyFixture, skipping the scheduled
        // LateFixture. That gives 3 wins and the LastSeason draw, with goals 1+2+1+2 = 6 for and
        // 1+1+0+0 = 2 against.
        Assert.Equal((4, 3, 1, 0, 6, 2), (arsenal.Played, arsenal.Wins, arsenal.Draws, arsenal.Losses, arsenal.GoalsFor, arsenal.GoalsAgainst));
        // Seasons are listed newest first, while Form runs oldest to newest with the draw first.
        Assert.Equal(["2025/26", "2024/25"], arsenal.Seasons.Select(s => s.SeasonName));
        Assert.Equal(["D", "W", "W", "W"], arsenal.Form.Select(f => f.Result));
        // RecentMatches starts with the newest, EarlyFixture.
        Assert.Equal(EarlyFixture.MatchId, arsenal.RecentMatches[0].MatchId);
        // ShotsTotal is 13 because AwayWin's null shot count is skipped, not counted as 0.
        Assert.Equal((3, 55.0m, 13.0m, 1.00m), (arsenal.Averages.MatchesPlayed, arsenal.Averages.Possession, arsenal.Averages.ShotsTotal, arsenal.Averages.YellowCards));
        Assert.Equal([("Bukayo Saka", 2, 0), ("Martin Odegaard", 0, 1)], arsenal.TopScorers.Select(s => (s.PlayerName, s.Goals, s.Assists)));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Get, "api/teams/404/stats"));
    }
}

public class ReportsControllerTests(ApiFactory factory) : SeededTest(factory)
{
    /// <summary>
    /// seasonsBack 0 keeps only the fixture's own season.
    /// </summary>
    private Task<PreMatchReportDto> PreMatchAsync(int seasonsBack = 0)
        => GetAsync<PreMatchReportDto>($"api/reports/pre-match?date={FixtureDay:yyyy-MM-dd}&seasonsBack={seasonsBack}");

    [Fact]
    public async Task PreMatchReport()
    {
        var report = await PreMatchAsync();

        // All three FixtureDay matches count, the already finished EarlyFixture included.
        Assert.Equal(3, report.MatchCount);
        Assert.Equal(["Premier League", "La Liga"], report.Groups.Select(g => g.LeagueName));
        Assert.Equal(380, report.Groups[0].ModelParams!.MatchesUsed);
        var match = report.Groups[0].Matches[0];
        Assert.Equal(EarlyFixture.MatchId, match.MatchId);
        // Arsenal's history ends before EarlyFixture. Opener and AwayWin give goals for (2 + 1) /
        // 2 = 1.50 and against (1 + 0) / 2 = 0.50, and shots average 15 because only Opener has a
        // count.
        Assert.Equal((2, 1.50m, 0.50m), (match.Home.MatchesPlayed, match.Home.GoalsForAgainst!.AvgGoalsFor, match.Home.GoalsForAgainst.AvgGoalsAgainst));
        Assert.Equal((55.0m, 15.0m), (match.Home.SeasonAverages!.Possession, match.Home.SeasonAverages.ShotsTotal));
        Assert.Equal(("Bukayo Saka", 2), (match.Home.TopScorers[0].PlayerName, match.Home.TopScorers[0].Goals));
        Assert.Equal((1.9m, 1.6m), (match.Home.Prediction!.PredictedGoals, match.Home.OpenAiPrediction!.PredictedGoals));
        // Actual comes from EarlyFixture's own score and statistics row, which the history above
        // leaves out.
        Assert.Equal((2, (short?)11), (match.Home.Actual!.Goals, match.Home.Actual.ShotsTotal));
        // The factors are exp of the stored logs, to four places: exp(0.2) ≈ 1.2214 and exp(-0.1)
        // ≈ 0.9048.
        Assert.Equal((1.2214m, 0.9048m), (match.Home.Strength!.AttackFactor, match.Home.Strength.DefenseFactor));
        Assert.Equal("Arsenal FC", match.Home.OddsApiName);
        Assert.Equal("corners", Assert.Single(match.ExtraOdds).Market);
    }

    [Fact]
    public async Task PreMatchReport_OddsAreMeansAcrossBookmakers_WithImpliedValues()
    {
        var odds = (await PreMatchAsync()).Groups[0].Matches[0].Odds!;

        // These are means over the two bookmakers: draw (3.40 + 3.30) / 2 = 3.35 and away (2.90 +
        // 2.80) / 2 = 2.85.
        Assert.Equal((2, 2.55m, 3.35m, 2.85m), (odds.BookmakerCount, odds.AvgHomeOdds, odds.AvgDrawOdds, odds.AvgAwayOdds));
        // Implied values are reciprocals to four places: 1 / 2.55 ≈ 0.3922, 1 / 3.35 ≈ 0.2985 and
        // 1 / 2.85 ≈ 0.3509.
        Assert.Equal((0.3922m, 0.2985m, 0.3509m), (odds.HomeImplied, odds.DrawImplied, odds.AwayImplied));
        // Totals use only bookmaker "one", the sole row with a line, so the over figure is 1 / 1.9
        // ≈ 0.5263.
        Assert.Equal((1, 2.5m, 1.9m, 0.5263m), (odds.TotalsBookmakerCount, odds.AvgTotalLine, odds.AvgOverOdds, odds.OverImplied));
    }

    [Fact]
    public async Task PreMatchReport_HistoryKeepsToTheSeasonWindowAndEndsAtEachKickoff()
    {
        var report = await PreMatchAsync();
        var wider = await PreMatchAsync(seasonsBack: 1);

        var early = report.Groups[0].Matches[0];
        var late = report.Groups[0].Matches[1];
        // Arsenal's form before EarlyFixture holds only Opener and AwayWin.
        Assert.Equal(["W", "W"], early.Home.Form.Select(f => f.Result));
        // LateFixture is later the same day, so Arsenal's form there also takes in EarlyFixture,
        // as its last entry.
        Assert.Equal(["W", "W", "W"], late.Away.Form.Select(f => f.Result));
        Assert.Equal(EarlyFixture.MatchId, late.Away.Form[^1].MatchId);
        var widened = wider.Groups[0].Matches[0];
        // Going one season back adds the previous season, listed before the current one, so
        // LastSeason's draw leads the form.
        Assert.Equal(["2024/25", "2025/26"], widened.SeasonsIncluded);
        Assert.Equal(["D", "W", "W"], widened.Home.Form.Select(f => f.Result));
    }

    [Fact]
    public async Task PreMatchReport_MatchesWithoutScoreCountAsPlayedButStayOutOfAverages()
    {
        var chelsea = (await PreMatchAsync()).Groups[0].Matches[0].Away;

        // Chelsea played Opener and Unscored, but only Opener's 1-2 defeat feeds the averages and
        // the form.
        Assert.Equal((2, 1.00m, 2.00m), (chelsea.MatchesPlayed, chelsea.GoalsForAgainst!.AvgGoalsFor, chelsea.GoalsForAgainst.AvgGoalsAgainst));
        Assert.Equal(["L"], chelsea.Form.Select(f => f.Result));
    }

    [Fact]
    public async Task PreMatchReport_EmptyDayHasNoMatches_AndNoDateMeansToday()
    {
        // Seeds a scheduled match at noon of the local current day, so a request without a date
        // finds exactly one match.
        await SeedAsync(new Bookie.Domain.Entities.Match
        {
            MatchdayId = LateFixture.MatchdayId, HomeTeamId = Chelsea.TeamId, AwayTeamId = Everton.TeamId,
            KickoffAt = DateTime.Today.AddHours(12), Status = "scheduled", DataSource = "test",
        });

        // Nothing is seeded on the day after FixtureDay.
        Assert.Equal(0, (await GetAsync<PreMatchReportDto>("api/reports/pre-match?date=2025-09-14")).MatchCount);
        var today = await GetAsync<PreMatchReportDto>("api/reports/pre-match");
        Assert.Equal((DateOnly.FromDateTime(DateTime.Today), 1), (today.Date, today.MatchCount));
    }

    [Fact]
    public async Task MatchDetails()
    {
        var opener = await GetAsync<MatchDetailsDto>($"api/reports/match/{Opener.MatchId}");
        var fixture = await GetAsync<MatchDetailsDto>($"api/reports/match/{EarlyFixture.MatchId}");

        Assert.Equal(("Premier League", "2025/26", (short?)2, (short?)1), (opener.LeagueName, opener.SeasonName, opener.HomeScoreFt, opener.AwayScoreFt));
        Assert.Equal(((short?)15, (short?)8), (opener.HomeStats!.ShotsTotal, opener.AwayStats!.ShotsTotal));
        // Goals come ordered by minute, then added time, with IsHome true for Arsenal's two.
        Assert.Equal([(12, 0, true), (45, 1, false), (45, 2, true)], opener.Goals.Select(g => ((int)g.Minute, (int)g.AddedTime, g.IsHome)));
        Assert.Equal("Martin Odegaard", opener.Goals[2].AssistName);
        Assert.Equal(("yellow", "converted"), (Assert.Single(opener.Cards).CardType, Assert.Single(opener.Penalties).Result));
        // The home OpenAi figure is 1.6, the later of Arsenal's two rows.
        Assert.Equal((1.9m, 1.6m, 0.7m), (fixture.HomePrediction!.PredictedGoals, fixture.HomeOpenAiPrediction!.PredictedGoals, fixture.AwayOpenAiPrediction!.PredictedGoals));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Get, "api/reports/match/404"));
    }

    [Fact]
    public async Task HeadToHead()
    {
        var h2h = await GetAsync<HeadToHeadDto>($"api/reports/head-to-head?teamAId={Chelsea.TeamId}&teamBId={Arsenal.TeamId}");

        // With Chelsea as team A, meetings run newest first and span both seasons.
        Assert.Equal([EarlyFixture.MatchId, Opener.MatchId, LastSeason.MatchId], h2h.Meetings.Select(m => m.MatchId));
        // Chelsea won none, Arsenal won Opener and EarlyFixture, and LastSeason was drawn. Goals
        // are 1 + 1 + 0 = 2 for Chelsea against 1 + 2 + 2 = 5.
        Assert.Equal((3, 0, 2, 1, 2, 5), (h2h.TotalMeetings, h2h.TeamAWins, h2h.TeamBWins, h2h.Draws, h2h.TeamAGoals, h2h.TeamBGoals));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Get, $"api/reports/head-to-head?teamAId={Chelsea.TeamId}&teamBId=404"));
    }

    [Fact]
    public async Task HeadToHead_BeforeMatchIdDropsThatMatchAndLaterOnes()
    {
        // beforeMatchId set to Opener removes Opener and the later EarlyFixture, leaving only
        // LastSeason's 1-1 draw.
        var h2h = await GetAsync<HeadToHeadDto>($"api/reports/head-to-head?teamAId={Arsenal.TeamId}&teamBId={Chelsea.TeamId}&beforeMatchId={Opener.MatchId}");

        Assert.Equal((1, 0, 0, 1, 1, 1), (h2h.TotalMeetings, h2h.TeamAWins, h2h.TeamBWins, h2h.Draws, h2h.TeamAGoals, h2h.TeamBGoals));
    }
}
