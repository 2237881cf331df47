namespace Bookie.Domain.Entities;

/// <summary>
/// The name an odds feed uses for a team; keyed on that name, so a team may have several.
/// </summary>
public class TeamOddsAlias
{
    public string OddsApiName { get; set; } = null!;
    public int TeamId { get; set; }

    public Team Team { get; set; } = null!;
}
