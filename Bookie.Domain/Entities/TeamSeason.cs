namespace Bookie.Domain.Entities;

/// <summary>
/// A team's participation in one season; keyed on both ids.
/// </summary>
public class TeamSeason
{
    public int TeamId { get; set; }
    public int SeasonId { get; set; }

    public Team Team { get; set; } = null!;
    public Season Season { get; set; } = null!;
}
