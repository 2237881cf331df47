namespace Bookie.Application.DTOs.Reports;

/// <summary>
/// One match's goals in the report — minute, scorer, assist, type. The API resolves
/// player names and team sides server-side so clients don't need to maintain the
/// player or goal_type catalogs.
/// </summary>
public class GoalDetailDto
{
    public int TeamId { get; set; }
    public bool IsHome { get; set; }
    public string? ScorerName { get; set; }
    public string? AssistName { get; set; }
    public short Minute { get; set; }
    /// <summary>
    /// Stoppage minutes are held apart from Minute; a non-nullable short, so a goal with no added
    /// time carries 0.
    /// </summary>
    public short AddedTime { get; set; }
    public string? GoalType { get; set; }
}
