/*
 * Holds one bookmaker's over and under prices for a named market and line in a match, stamped with
 * the time they were fetched.
 */
namespace Bookie.Domain.Entities;

public class MatchExtraOdds
{
    public int MatchExtraOddsId { get; set; }
    public int MatchId { get; set; }
    public string Market { get; set; } = null!;
    public string Bookmaker { get; set; } = null!;
    public decimal Line { get; set; }
    public decimal OverOdds { get; set; }
    public decimal UnderOdds { get; set; }
    public DateTime FetchedAt { get; set; }

    public Match Match { get; set; } = null!;
}
