/*
 * Builds entity objects holding just the fields the seed needs, linked by reference rather than by
 * id, so SeedAsync can store a whole graph at once.
 */
using Bookie.Domain.Entities;

namespace Bookie.Api.Tests;

/// <summary>
/// Rows as the data feed writes them, for SeedAsync.
/// </summary>
public static class TestData
{
    public static League League(string name, string country = "England")
        => new() { Name = name, Country = country, TierLevel = 1, CompetitionType = "league", Source = "test" };

    /// <summary>
    /// Spans from August of startYear to the end of May the next year.
    /// </summary>
    public static Season Season(League league, string name, int startYear)
        => new() { League = league, Name = name, StartDate = new(startYear, 8, 1), EndDate = new(startYear + 1, 5, 31) };

    public static Matchday Matchday(Season season, short number = 1) => new() { Season = season, Number = number };

    public static Team Team(string name) => new() { Name = name };

    public static Player Player(string name) => new() { FullName = name };

    /// <summary>
    /// Scores are nullable so a match can be finished yet unscored.
    /// </summary>
    public static Match Finished(Matchday day, Team home, Team away, DateTime kickoff, short? homeGoals, short? awayGoals)
        => new()
        {
            Matchday = day, HomeTeam = home, AwayTeam = away, KickoffAt = kickoff, Status = "finished",
            HomeScoreFt = homeGoals, AwayScoreFt = awayGoals, DataSource = "test",
        };

    /// <summary>
    /// Leaves both scores unset.
    /// </summary>
    public static Match Fixture(Matchday day, Team home, Team away, DateTime kickoff)
        => new() { Matchday = day, HomeTeam = home, AwayTeam = away, KickoffAt = kickoff, Status = "scheduled", DataSource = "test" };
}
