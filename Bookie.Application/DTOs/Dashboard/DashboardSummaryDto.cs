/*
 * Carries the dashboard summary: counts across the whole catalogue, counts of finished matches and
 * of matches this week, the next fixtures with display names, and a count of matches per status.
 */
namespace Bookie.Application.DTOs.Dashboard;

public class DashboardSummaryDto
{
    public int LeagueCount { get; set; }
    public int SeasonCount { get; set; }
    public int TeamCount { get; set; }
    public int PlayerCount { get; set; }
    public int MatchCount { get; set; }
    public int FinishedMatches { get; set; }
    /// <summary>
    /// In the tests, a fixture two days ahead counts here, while one thirty days ahead does not.
    /// </summary>
    public int UpcomingMatchesThisWeek { get; set; }
    /// <summary>
    /// Listed soonest first. In the tests it holds both future fixtures and leaves out one from the
    /// day before.
    /// </summary>
    public List<UpcomingMatchDto> NextMatches { get; set; } = new();
    public List<StatusBreakdownDto> StatusBreakdown { get; set; } = new();
}

public class UpcomingMatchDto
{
    public int MatchId { get; set; }
    public DateTime KickoffAt { get; set; }
    public string HomeTeamName { get; set; } = string.Empty;
    public string AwayTeamName { get; set; } = string.Empty;
    public string LeagueName { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}

public class StatusBreakdownDto
{
    public string Status { get; set; } = string.Empty;
    public int Count { get; set; }
}
