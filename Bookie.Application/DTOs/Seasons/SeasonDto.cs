/*
 * Shapes season data for the API. The read model adds the league's name and country, and the tests
 * see these follow the new league after an update moves the season.
 */
namespace Bookie.Application.DTOs.Seasons;

public class SeasonDto
{
    public int SeasonId { get; set; }
    public int LeagueId { get; set; }
    public string LeagueName { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
}

public class SeasonCreateDto
{
    public int LeagueId { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
}

/// <summary>
/// An update replaces every field a create sets.
/// </summary>
public class SeasonUpdateDto : SeasonCreateDto
{
}
