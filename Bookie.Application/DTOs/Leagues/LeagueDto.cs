/*
 * Shapes league data for the API. The read model adds the id and a count of the league's seasons.
 * Create and update bodies share the same five writable fields.
 */
namespace Bookie.Application.DTOs.Leagues;

public class LeagueDto
{
    public int LeagueId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public short TierLevel { get; set; }
    public string CompetitionType { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    /// <summary>
    /// This count is derived, so it has no matching field in the create or update bodies.
    /// </summary>
    public int SeasonCount { get; set; }
}

public class LeagueCreateDto
{
    public string Name { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public short TierLevel { get; set; }
    public string CompetitionType { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
}

/// <summary>
/// An update replaces every field a create sets.
/// </summary>
public class LeagueUpdateDto : LeagueCreateDto
{
}
