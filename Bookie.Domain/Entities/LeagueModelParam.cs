/*
 * Stores fitted parameters for one league, with the number of matches used, an optional half-life
 * and the training time.
 */
namespace Bookie.Domain.Entities;

public class LeagueModelParam
{
    public int LeagueId { get; set; }
    public decimal HomeAdvantage { get; set; }
    public decimal Rho { get; set; }
    public decimal? AvgHomeGoals { get; set; }
    public decimal? AvgAwayGoals { get; set; }
    public int MatchesUsed { get; set; }
    public int? HalfLifeDays { get; set; }
    public DateTime TrainedAt { get; set; }
    public League League { get; set; } = null!;
}
