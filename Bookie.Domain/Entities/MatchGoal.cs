/*
 * Records one goal in a match with its scorer, team, minute plus added time, and goal type.
 */
namespace Bookie.Domain.Entities;

public class MatchGoal
{
    public int GoalId { get; set; }
    public int MatchId { get; set; }
    public int TeamId { get; set; }
    public int PlayerId { get; set; }
    /// <summary>
    /// The assist is optional, so both its id and its Player navigation are nullable.
    /// </summary>
    public int? AssistPlayerId { get; set; }
    public short Minute { get; set; }
    public short AddedTime { get; set; }
    public string GoalType { get; set; } = null!;

    public Match Match { get; set; } = null!;
    public Team Team { get; set; } = null!;
    public Player Player { get; set; } = null!;
    public Player? AssistPlayer { get; set; }
}
