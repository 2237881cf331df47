/*
 * Carries a two-team meeting report. The team pair and the tallies sit on one object, and each
 * meeting keeps both team ids so a client can place its score.
 */
namespace Bookie.Application.DTOs.Reports;

/// <summary>
/// Finished meetings of two teams, newest first, with tallies that follow team A.
/// </summary>
public class HeadToHeadDto
{
    public int TeamAId { get; set; }
    public string TeamAName { get; set; } = string.Empty;
    public int TeamBId { get; set; }
    public string TeamBName { get; set; } = string.Empty;

    public int TotalMeetings { get; set; }
    public int TeamAWins { get; set; }
    public int TeamBWins { get; set; }
    public int Draws { get; set; }
    public int TeamAGoals { get; set; }
    public int TeamBGoals { get; set; }

    public List<HeadToHeadMatchDto> Meetings { get; set; } = new();
}

public class HeadToHeadMatchDto
{
    public int MatchId { get; set; }
    public DateTime KickoffAt { get; set; }
    public string Status { get; set; } = string.Empty;
    public string LeagueName { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string SeasonName { get; set; } = string.Empty;
    /// <summary>
    /// With the home and away ids, each meeting's score can be mapped back to team A or team B.
    /// </summary>
    public int HomeTeamId { get; set; }
    public string HomeTeamName { get; set; } = string.Empty;
    public int AwayTeamId { get; set; }
    public string AwayTeamName { get; set; } = string.Empty;
    /// <summary>
    /// Only full-time scores are carried; half-time scores are not part of this shape.
    /// </summary>
    public short? HomeScoreFt { get; set; }
    public short? AwayScoreFt { get; set; }
}
