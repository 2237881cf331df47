/*
 * Carries a team statistics report: overall record, per-season records, form, recent matches,
 * season averages and top scorers. The lists and the averages object are created up front, so a
 * team with no finished matches still serialises with empty values.
 */
using Bookie.Application.DTOs.Reports;

namespace Bookie.Application.DTOs.Stats;

/// <summary>
/// A team's record from its finished matches, with form, averages and top scorers.
/// </summary>
public class TeamStatsDto
{
    public int TeamId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? City { get; set; }
    public string? Stadium { get; set; }

    public int Played { get; set; }
    public int Wins { get; set; }
    public int Draws { get; set; }
    public int Losses { get; set; }
    public int GoalsFor { get; set; }
    public int GoalsAgainst { get; set; }

    public List<TeamSeasonStatDto> Seasons { get; set; } = new();
    public List<FormResultDto> Form { get; set; } = new();
    public List<TeamRecentMatchDto> RecentMatches { get; set; } = new();
    /// <summary>
    /// A single object rather than a list, created empty so it is never null.
    /// </summary>
    public SeasonAveragesDto Averages { get; set; } = new();
    public List<TopScorerDto> TopScorers { get; set; } = new();
}

/// <summary>
/// One row per season, with the same record fields as the team's totals.
/// </summary>
public class TeamSeasonStatDto
{
    public string SeasonName { get; set; } = string.Empty;
    public string LeagueName { get; set; } = string.Empty;
    public int Played { get; set; }
    public int Wins { get; set; }
    public int Draws { get; set; }
    public int Losses { get; set; }
    public int GoalsFor { get; set; }
    public int GoalsAgainst { get; set; }
}

public class TeamRecentMatchDto
{
    public int MatchId { get; set; }
    public DateTime KickoffAt { get; set; }
    public string LeagueName { get; set; } = string.Empty;
    public string SeasonName { get; set; } = string.Empty;
    public string HomeTeamName { get; set; } = string.Empty;
    public string AwayTeamName { get; set; } = string.Empty;
    /// <summary>
    /// Full-time scores are nullable, and the row gives both team names instead of marking the
    /// subject team as home or away.
    /// </summary>
    public short? HomeScoreFt { get; set; }
    public short? AwayScoreFt { get; set; }
}
