namespace Bookie.Domain.Entities;

/// <summary>
/// Fitted attack and defence strengths of one team in one league, stored as logs; keyed on both
/// ids.
/// </summary>
public class TeamStrength
{
    public int TeamId { get; set; }
    public int LeagueId { get; set; }
    public decimal LogAttack { get; set; }
    public decimal LogDefense { get; set; }
    public int MatchesUsed { get; set; }
    public DateTime TrainedAt { get; set; }

    public Team Team { get; set; } = null!;
    public League League { get; set; } = null!;
}
