/*
 * Snapshot of one bookmaker's home, draw and away prices for a match at fetch time.
 */
namespace Bookie.Domain.Entities;

public class MatchOdds
{
    public int MatchOddsId { get; set; }
    public int MatchId { get; set; }
    public string Bookmaker { get; set; } = null!;
    public decimal HomeOdds { get; set; }
    public decimal DrawOdds { get; set; }
    public decimal AwayOdds { get; set; }
    /// <summary>
    /// The totals line and its prices are nullable, while the three result odds are not.
    /// </summary>
    public decimal? TotalLine { get; set; }
    public decimal? OverOdds { get; set; }
    public decimal? UnderOdds { get; set; }
    public DateTime FetchedAt { get; set; }

    public Match Match { get; set; } = null!;
}
