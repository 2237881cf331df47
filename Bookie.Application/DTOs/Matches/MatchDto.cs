/*
 * Shapes match data for the API. The read model flattens the matchday, season, league and both
 * teams into ids plus display names, so a list row needs no further lookups. Create and update
 * bodies carry only the matchday id and the two team ids; in the tests, the season and league
 * names in the response follow from the matchday.
 */
namespace Bookie.Application.DTOs.Matches;

public class MatchDto
{
    public int MatchId { get; set; }
    public int MatchdayId { get; set; }
    public short MatchdayNumber { get; set; }
    public int SeasonId { get; set; }
    public string SeasonName { get; set; } = string.Empty;
    public int LeagueId { get; set; }
    public string LeagueName { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public int HomeTeamId { get; set; }
    public string HomeTeamName { get; set; } = string.Empty;
    public int AwayTeamId { get; set; }
    public string AwayTeamName { get; set; } = string.Empty;
    public DateTime KickoffAt { get; set; }
    public string? Stadium { get; set; }
    public string? Referee { get; set; }
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Both half-time and full-time scores may be null. The tests create scheduled matches without
    /// scores and set full-time goals when marking a match finished.
    /// </summary>
    public short? HomeScoreHt { get; set; }
    public short? AwayScoreHt { get; set; }
    public short? HomeScoreFt { get; set; }
    public short? AwayScoreFt { get; set; }
    public string DataSource { get; set; } = string.Empty;
}

public class MatchCreateDto
{
    public int MatchdayId { get; set; }
    public int HomeTeamId { get; set; }
    public int AwayTeamId { get; set; }
    public DateTime KickoffAt { get; set; }
    public string? Stadium { get; set; }
    public string? Referee { get; set; }
    public string Status { get; set; } = string.Empty;
    public short? HomeScoreHt { get; set; }
    public short? AwayScoreHt { get; set; }
    public short? HomeScoreFt { get; set; }
    public short? AwayScoreFt { get; set; }
    public string DataSource { get; set; } = string.Empty;
}

/// <summary>
/// An update replaces every field a create sets.
/// </summary>
public class MatchUpdateDto : MatchCreateDto
{
}
