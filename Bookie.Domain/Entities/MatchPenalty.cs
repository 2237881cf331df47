/*
 * Records one penalty for a team in a match, with its result and an optional reason.
 */
namespace Bookie.Domain.Entities;

public class MatchPenalty
{
    public int PenaltyId { get; set; }
    public int MatchId { get; set; }
    public int TeamId { get; set; }
    /// <summary>
    /// Player and minute are nullable, so a penalty can be stored without either.
    /// </summary>
    public int? PlayerId { get; set; }
    public short? Minute { get; set; }
    public string Result { get; set; } = null!;
    public string? Reason { get; set; }

    public Match Match { get; set; } = null!;
    public Team Team { get; set; } = null!;
    public Player? Player { get; set; }
}
