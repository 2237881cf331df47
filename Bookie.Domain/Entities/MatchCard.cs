/*
 * Records a single card shown in a match, linked to the match, the player and the team, with its
 * minute and type.
 */
namespace Bookie.Domain.Entities;

public class MatchCard
{
    public int CardId { get; set; }
    public int MatchId { get; set; }
    public int TeamId { get; set; }
    public int PlayerId { get; set; }
    public short Minute { get; set; }
    public string CardType { get; set; } = null!;
    public string? Reason { get; set; }

    public Match Match { get; set; } = null!;
    public Team Team { get; set; } = null!;
    public Player Player { get; set; } = null!;
}
