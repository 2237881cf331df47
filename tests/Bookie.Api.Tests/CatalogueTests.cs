/*
 * Integration tests for the catalogue, contract, dashboard and lookup routes, each test starting
 * from emptied tables through ApiTest. Most rows are created through the API itself. When a test
 * needs matchdays, teams or contracts first, it builds them with the TestData helpers and writes
 * them straight to the database with SeedAsync; the ids generated there then go into request
 * bodies and URLs. The assertions check the returned data as well as the list routes' behaviour:
 * search, filters, sorting, paging and 404 responses.
 */
using System.Net;
using Bookie.Application.DTOs.Common;
using Bookie.Application.DTOs.Contracts;
using Bookie.Application.DTOs.Dashboard;
using Bookie.Application.DTOs.Leagues;
using Bookie.Application.DTOs.Matches;
using Bookie.Application.DTOs.Players;
using Bookie.Application.DTOs.Seasons;
using Bookie.Application.DTOs.Teams;
using Bookie.Domain.Entities;
using static Bookie.Api.Tests.TestData;

namespace Bookie.Api.Tests;

public class LeaguesControllerTests(ApiFactory factory) : ApiTest(factory)
{
    /// <summary>
    /// Builds a league request body. The type defaults to league and the tier to 1, and the source
    /// is always the same.
    /// </summary>
    private static object Body(string name, string country, string type = "league", short tier = 1)
        => new { name, country, tierLevel = tier, competitionType = type, source = "feed" };

    [Fact]
    public async Task ManageLeagues()
    {
        // The first league and the cup share a country and the second league does not, so the
        // search and filter results below differ.
        var league = await PostAsync<LeagueDto>("api/leagues", Body("Premier League", "England"));
        await PostAsync<LeagueDto>("api/leagues", Body("La Liga", "Spain"));
        await PostAsync<LeagueDto>("api/leagues", Body("FA Cup", "England", "cup"));

        Assert.Equal("England", (await GetAsync<LeagueDto>($"api/leagues/{league.LeagueId}")).Country);
        // The update returns the stored row, so the new tier of 2 is read straight from the PUT
        // response.
        Assert.Equal(2, (await PutAsync<LeagueDto>($"api/leagues/{league.LeagueId}", Body("Premier League", "England", tier: 2))).TierLevel);

        // The search matches the country without regard to case: a lower-case query finds a
        // capitalised value. Sorting by competition type then puts the cup before the league.
        var english = await GetAsync<PagedResult<LeagueDto>>("api/leagues?search=england&sortBy=competitionType");
        Assert.Equal(["FA Cup", "Premier League"], english.Items.Select(x => x.Name));
        // Each filters[key] query parameter narrows the list by one field; only the cup has this
        // type.
        var cups = await GetAsync<PagedResult<LeagueDto>>("api/leagues?filters[competitionType]=cup");
        Assert.Equal("FA Cup", Assert.Single(cups.Items).Name);

        // Delete answers 204 with no body, and the paged total then drops from 3 to 2.
        Assert.Equal(HttpStatusCode.NoContent, await StatusAsync(HttpMethod.Delete, $"api/leagues/{league.LeagueId}"));
        Assert.Equal(2, (await GetAsync<PagedResult<LeagueDto>>("api/leagues")).TotalCount);
    }

    [Fact]
    public async Task UnknownId_Gets404_OnGetUpdateAndDelete()
    {
        // The tables are empty here, so no row has this id, and each verb must answer 404.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Get, "api/leagues/404"));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Put, "api/leagues/404", Body("X", "Y")));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Delete, "api/leagues/404"));
    }

    [Fact]
    public async Task PagedList_CountsEveryMatchBeforeTakingThePage()
    {
        // The leagues are inserted out of name order, so the page shows that sorting happens
        // before paging.
        foreach (var name in new[] { "C League", "A League", "B League" })
            await PostAsync<LeagueDto>("api/leagues", Body(name, "England"));

        // With the default sort by name the order is A, B, C. Page 2 with a page size of 1 is
        // therefore the B league, while TotalCount still counts all 3.
        var page = await GetAsync<PagedResult<LeagueDto>>("api/leagues?page=2&pageSize=1");

        Assert.Equal(3, page.TotalCount);
        Assert.Equal("B League", Assert.Single(page.Items).Name);
    }

    [Fact]
    public async Task UnknownSortKey_FallsBackToName()
    {
        await PostAsync<LeagueDto>("api/leagues", Body("Serie A", "Italy"));
        await PostAsync<LeagueDto>("api/leagues", Body("Bundesliga", "Germany"));

        // An unknown sortBy falls back to sorting by name, and sortDesc still applies to that
        // fallback.
        var page = await GetAsync<PagedResult<LeagueDto>>("api/leagues?sortBy=nonsense&sortDesc=true");

        Assert.Equal(["Serie A", "Bundesliga"], page.Items.Select(x => x.Name));
    }
}

public class SeasonsControllerTests(ApiFactory factory) : ApiTest(factory)
{
    [Fact]
    public async Task ManageSeasons()
    {
        // These league bodies omit tierLevel, so it binds as the short default, 0.
        var epl = await PostAsync<LeagueDto>("api/leagues", new { name = "Premier League", country = "England", competitionType = "league", source = "feed" });
        var liga = await PostAsync<LeagueDto>("api/leagues", new { name = "La Liga", country = "Spain", competitionType = "league", source = "feed" });
        var season = await PostAsync<SeasonDto>("api/seasons", new { leagueId = epl.LeagueId, name = "2024/25", startDate = "2024-08-16", endDate = "2025-05-25" });
        await PostAsync<SeasonDto>("api/seasons", new { leagueId = epl.LeagueId, name = "2025/26", startDate = "2025-08-15", endDate = "2026-05-24" });
        // The read model resolves the country through the season's league.
        Assert.Equal("England", season.Country);

        // Changing leagueId moves the season to another league, and the returned LeagueName
        // follows the new league.
        var moved = await PutAsync<SeasonDto>($"api/seasons/{season.SeasonId}", new { leagueId = liga.LeagueId, name = "2024/25", startDate = "2024-08-16", endDate = "2025-05-25" });
        Assert.Equal("La Liga", moved.LeagueName);
        // by-league returns a plain list rather than a page. After the move, only the other season
        // remains under the first league.
        Assert.Equal("2025/26", Assert.Single(await GetAsync<List<SeasonDto>>($"api/seasons/by-league/{epl.LeagueId}")).Name);
        // The leagueName filter matches a lower-case fragment of the league's name.
        Assert.Equal(season.SeasonId, Assert.Single((await GetAsync<PagedResult<SeasonDto>>("api/seasons?filters[leagueName]=liga")).Items).SeasonId);

        Assert.Equal(HttpStatusCode.NoContent, await StatusAsync(HttpMethod.Delete, $"api/seasons/{season.SeasonId}"));
        Assert.Empty(await GetAsync<List<SeasonDto>>($"api/seasons/by-league/{liga.LeagueId}"));
    }
}

public class TeamsControllerTests(ApiFactory factory) : ApiTest(factory)
{
    [Fact]
    public async Task ManageTeams()
    {
        var team = await PostAsync<TeamDto>("api/teams", new { name = "Arsenal", city = "London", foundedDate = "1886-12-01" });
        await PostAsync<TeamDto>("api/teams", new { name = "Everton", city = "Liverpool" });

        // PUT replaces every field, so the rename and the new stadium arrive together in one full
        // body.
        var renamed = await PutAsync<TeamDto>($"api/teams/{team.TeamId}", new { name = "Arsenal FC", city = "London", stadium = "Emirates" });
        Assert.Equal("Emirates", (await GetAsync<TeamDto>($"api/teams/{team.TeamId}")).Stadium);
        Assert.Equal(["Arsenal FC", "Everton"], (await GetAsync<List<TeamDto>>("api/teams/all")).Select(x => x.Name));
        // The city filter finds the team from a lower-case fragment of its capitalised city.
        Assert.Equal(renamed.TeamId, Assert.Single((await GetAsync<PagedResult<TeamDto>>("api/teams?filters[city]=lond")).Items).TeamId);

        Assert.Equal(HttpStatusCode.NoContent, await StatusAsync(HttpMethod.Delete, $"api/teams/{team.TeamId}"));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Get, $"api/teams/{team.TeamId}"));
    }
}

public class PlayersControllerTests(ApiFactory factory) : ApiTest(factory)
{
    [Fact]
    public async Task ManagePlayers()
    {
        var saka = await PostAsync<PlayerDto>("api/players", new { fullName = "Bukayo Saka", birthDate = "2001-09-05", nationality = "England", primaryPosition = "RW" });
        await PostAsync<PlayerDto>("api/players", new { fullName = "Pedri", nationality = "Spain", primaryPosition = "CM" });

        // The update body has no birthDate, and the next assertion shows that PUT replaces rather
        // than patches, leaving the birth date null.
        await PutAsync<PlayerDto>($"api/players/{saka.PlayerId}", new { fullName = "Bukayo Saka", nationality = "England", primaryPosition = "LW" });
        Assert.Null((await GetAsync<PlayerDto>($"api/players/{saka.PlayerId}")).BirthDate);
        // The filter key position matches PrimaryPosition, and the updated position now finds the
        // first player.
        var wingers = await GetAsync<PagedResult<PlayerDto>>("api/players?filters[position]=LW");
        Assert.Equal(saka.PlayerId, Assert.Single(wingers.Items).PlayerId);
        // Sorting by nationality in descending order puts the second player first, because that
        // player's nationality sorts later.
        var byNationality = await GetAsync<PagedResult<PlayerDto>>("api/players?sortBy=nationality&sortDesc=true");
        Assert.Equal(["Pedri", "Bukayo Saka"], byNationality.Items.Select(x => x.FullName));

        Assert.Equal(HttpStatusCode.NoContent, await StatusAsync(HttpMethod.Delete, $"api/players/{saka.PlayerId}"));
        Assert.Equal(1, (await GetAsync<PagedResult<PlayerDto>>("api/players")).TotalCount);
    }
}

public class MatchesControllerTests(ApiFactory factory) : ApiTest(factory)
{
    /// <summary>
    /// Seeds one matchday, with its season and league reached through it, and two teams. It returns
    /// the entities carrying their generated ids, ready for request bodies.
    /// </summary>
    private async Task<(Matchday Day, Team Home, Team Away)> SeedMatchdayAsync()
    {
        var day = Matchday(Season(League("Premier League"), "2025/26", 2025));
        Team home = Team("Arsenal"), away = Team("Chelsea");
        await SeedAsync(day, home, away);
        return (day, home, away);
    }

    /// <summary>
    /// Builds a match body. The status defaults to scheduled and the scores to null, and the
    /// kickoff is sent as a local time string with no offset.
    /// </summary>
    private static object Body(Matchday day, Team home, Team away, string kickoff, string status = "scheduled", short? homeGoals = null, short? awayGoals = null)
        => new
        {
            matchdayId = day.MatchdayId, homeTeamId = home.TeamId, awayTeamId = away.TeamId, kickoffAt = kickoff,
            status, homeScoreFt = homeGoals, awayScoreFt = awayGoals, dataSource = "feed",
        };

    [Fact]
    public async Task ManageMatches()
    {
        var (day, home, away) = await SeedMatchdayAsync();
        var match = await PostAsync<MatchDto>("api/matches", Body(day, home, away, "2025-08-16T15:00:00"));
        await PostAsync<MatchDto>("api/matches", Body(day, away, home, "2026-01-10T17:30:00"));
        Assert.Equal(("Premier League", "2025/26", "Chelsea"), (match.LeagueName, match.SeasonName, match.AwayTeamName));

        // Marks the match finished with a 2-1 full-time score, and the PUT response already shows
        // the home goals.
        var played = await PutAsync<MatchDto>($"api/matches/{match.MatchId}", Body(day, home, away, "2025-08-16T15:00:00", "finished", 2, 1));
        Assert.Equal((short?)2, played.HomeScoreFt);
        // The team filter finds the first match through its away team, so the filter covers both
        // sides. The second match is excluded by its status.
        var finished = await GetAsync<PagedResult<MatchDto>>($"api/matches?filters[status]=finished&filters[seasonId]={day.SeasonId}&filters[teamId]={away.TeamId}");
        Assert.Equal(match.MatchId, Assert.Single(finished.Items).MatchId);

        Assert.Equal(HttpStatusCode.NoContent, await StatusAsync(HttpMethod.Delete, $"api/matches/{match.MatchId}"));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Get, $"api/matches/{match.MatchId}"));
    }

    [Fact]
    public async Task DateRange_DateToKeepsTheWholeDay()
    {
        var (day, home, away) = await SeedMatchdayAsync();
        // Three kickoffs: one minute before the target day, one late on that day, and one at the
        // midnight that follows it.
        await PostAsync<MatchDto>("api/matches", Body(day, home, away, "2025-08-15T23:59:00"));
        var late = await PostAsync<MatchDto>("api/matches", Body(day, away, home, "2025-08-16T23:30:00"));
        await PostAsync<MatchDto>("api/matches", Body(day, home, away, "2025-08-17T00:00:00"));

        // dateFrom and dateTo name the same day. dateTo must include the late kickoff on that day
        // but not the following midnight, so only the middle match qualifies.
        var page = await GetAsync<PagedResult<MatchDto>>("api/matches?filters[dateFrom]=2025-08-16&filters[dateTo]=2025-08-16");

        Assert.Equal(late.MatchId, Assert.Single(page.Items).MatchId);
    }
}

public class PlayerContractsControllerTests(ApiFactory factory) : ApiTest(factory)
{
    [Fact]
    public async Task ManagePlayerContracts()
    {
        var palmer = Player("Cole Palmer");
        Team city = Team("Manchester City"), chelsea = Team("Chelsea");
        await SeedAsync(palmer, city, chelsea);

        var first = await PostAsync<PlayerContractDto>("api/player-contracts", new { playerId = palmer.PlayerId, teamId = city.TeamId, shirtNumber = 80, startDate = "2020-07-01" });
        var second = await PostAsync<PlayerContractDto>("api/player-contracts", new { playerId = palmer.PlayerId, teamId = chelsea.TeamId, shirtNumber = 20, startDate = "2023-09-01" });
        Assert.Equal(("Cole Palmer", "Chelsea"), (second.PlayerName, second.TeamName));

        // Setting an end date closes the first contract, and the date comes back as a DateOnly.
        await PutAsync<PlayerContractDto>($"api/player-contracts/{first.ContractId}", new { playerId = palmer.PlayerId, teamId = city.TeamId, shirtNumber = 80, startDate = "2020-07-01", endDate = "2023-08-31" });
        Assert.Equal(new DateOnly(2023, 8, 31), (await GetAsync<PlayerContractDto>($"api/player-contracts/{first.ContractId}")).EndDate);
        // The later contract comes first in the by-player list.
        Assert.Equal([second.ContractId, first.ContractId], (await GetAsync<List<PlayerContractDto>>($"api/player-contracts/by-player/{palmer.PlayerId}")).Select(x => x.ContractId));

        Assert.Equal(HttpStatusCode.NoContent, await StatusAsync(HttpMethod.Delete, $"api/player-contracts/{first.ContractId}"));
        // The search matches the player's name without regard to case, and one contract remains
        // after the delete.
        Assert.Equal(1, (await GetAsync<PagedResult<PlayerContractDto>>("api/player-contracts?search=palmer")).TotalCount);
    }

    [Fact]
    public async Task CurrentFilter_TrueKeepsOpenContracts_AnythingElseEndedOnes()
    {
        var player = Player("Declan Rice");
        Team westHam = Team("West Ham"), arsenal = Team("Arsenal");
        // One ended contract and one with no end date. The player and both teams are passed
        // alongside them in the same save.
        await SeedAsync(player, westHam, arsenal, new PlayerContract { Player = player, Team = westHam, StartDate = new(2017, 1, 1), EndDate = new(2023, 7, 14) },
            new PlayerContract { Player = player, Team = arsenal, StartDate = new(2023, 7, 15) });

        // current=true keeps the contract with no end date, and current=false keeps the one that
        // ended.
        var open = await GetAsync<PagedResult<PlayerContractDto>>("api/player-contracts?filters[current]=true");
        var ended = await GetAsync<PagedResult<PlayerContractDto>>("api/player-contracts?filters[current]=false");

        Assert.Equal("Arsenal", Assert.Single(open.Items).TeamName);
        Assert.Equal("West Ham", Assert.Single(ended.Items).TeamName);
    }
}

public class DashboardControllerTests(ApiFactory factory) : ApiTest(factory)
{
    [Fact]
    public async Task Summary_CountsNextMatchesAndStatusBreakdown()
    {
        var day = Matchday(Season(League("Premier League"), "2025/26", 2025));
        Team home = Team("Arsenal"), away = Team("Chelsea");
        // Kickoffs are set relative to now: one finished a week ago, one scheduled yesterday, one
        // in two days and one in thirty days.
        var now = DateTime.Now;
        var next = Fixture(day, home, away, now.AddDays(2));
        await SeedAsync(Finished(day, home, away, now.AddDays(-7), 1, 0), next,
            Fixture(day, away, home, now.AddDays(30)), Fixture(day, away, home, now.AddDays(-1)), Player("Bukayo Saka"));

        var summary = await GetAsync<DashboardSummaryDto>("api/dashboard");

        // Expected counts: 1 league, 1 season, 2 teams, 1 player, 4 matches, 1 finished, and 1
        // match this week, the fixture two days ahead.
        Assert.Equal((1, 1, 2, 1, 4, 1, 1), (summary.LeagueCount, summary.SeasonCount, summary.TeamCount,
            summary.PlayerCount, summary.MatchCount, summary.FinishedMatches, summary.UpcomingMatchesThisWeek));
        // NextMatches holds only future fixtures, soonest first: the two-day fixture, then the
        // thirty-day one. Yesterday's unplayed fixture is left out.
        Assert.Equal(next.MatchId, summary.NextMatches.First().MatchId);
        Assert.Equal(2, summary.NextMatches.Count);
        // The breakdown counts every match, including yesterday's unplayed fixture, so scheduled
        // comes to 3.
        Assert.Equal(3, summary.StatusBreakdown.Single(x => x.Status == "scheduled").Count);
    }
}

public class LookupsControllerTests(ApiFactory factory) : ApiTest(factory)
{
    [Fact]
    public async Task Lookups_ListEachCatalogueWithItsFilters()
    {
        // Two leagues, three seasons and three teams, linked through TeamSeason rows. Only the
        // links, matchdays and players go to SeedAsync, and everything else is reached through
        // them.
        var epl = League("Premier League");
        Season older = Season(epl, "2024/25", 2024), newer = Season(epl, "2025/26", 2025), liga = Season(League("La Liga", "Spain"), "2025/26", 2025);
        Team arsenal = Team("Arsenal"), chelsea = Team("Chelsea"), sevilla = Team("Sevilla");
        // Matchdays numbered 10 and 2 are added in that order, so the result shows numeric
        // ordering rather than text or insertion ordering.
        await SeedAsync(Matchday(newer, 10), Matchday(newer, 2), Player("Pedri"), Player("Bukayo Saka"),
            new TeamSeason { Team = arsenal, Season = older }, new TeamSeason { Team = arsenal, Season = newer },
            new TeamSeason { Team = chelsea, Season = older }, new TeamSeason { Team = sevilla, Season = liga });

        // League lookups show the name followed by the country in brackets, sorted by name.
        Assert.Equal(["La Liga (Spain)", "Premier League (England)"], (await GetAsync<List<LookupDto>>("api/lookups/leagues")).Select(x => x.Name));
        Assert.Equal(["Premier League 2025/26", "Premier League 2024/25"], (await GetAsync<List<LookupDto>>($"api/lookups/seasons?leagueId={epl.LeagueId}")).Select(x => x.Name));
        // A league's teams come from TeamSeason links across its seasons, each team once. The
        // first team is linked twice but appears once, and the team linked only to the other
        // league is left out.
        Assert.Equal(["Arsenal", "Chelsea"], (await GetAsync<List<LookupDto>>($"api/lookups/teams?leagueId={epl.LeagueId}")).Select(x => x.Name));
        Assert.Equal(3, (await GetAsync<List<LookupDto>>("api/lookups/teams")).Count);
        Assert.Equal(["Bukayo Saka", "Pedri"], (await GetAsync<List<LookupDto>>("api/lookups/players")).Select(x => x.Name));
        // Matchday labels join the league, the season and the round number, with round 2 before
        // round 10.
        Assert.Equal(["Premier League 2025/26 - Round 2", "Premier League 2025/26 - Round 10"], (await GetAsync<List<LookupDto>>("api/lookups/matchdays")).Select(x => x.Name));
    }

    [Fact]
    public async Task Teams_SeasonIdWinsOverLeagueId()
    {
        var epl = League("Premier League");
        Season older = Season(epl, "2024/25", 2024), newer = Season(epl, "2025/26", 2025);
        // Each team is linked to a different season of the same league.
        await SeedAsync(new TeamSeason { Team = Team("Arsenal"), Season = newer }, new TeamSeason { Team = Team("Leicester"), Season = older });

        // The league alone would return both teams, so a single result proves that seasonId
        // decides.
        var teams = await GetAsync<List<LookupDto>>($"api/lookups/teams?leagueId={epl.LeagueId}&seasonId={older.SeasonId}");

        Assert.Equal("Leicester", Assert.Single(teams).Name);
    }
}
