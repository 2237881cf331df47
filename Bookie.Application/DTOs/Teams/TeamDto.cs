/*
 * Shapes team data for the API. Name is the only non-nullable field, and create and update bodies
 * repeat the read model's fields without the id.
 */
namespace Bookie.Application.DTOs.Teams;

public class TeamDto
{
    public int TeamId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ShortName { get; set; }
    public string? City { get; set; }
    public string? Stadium { get; set; }
    /// <summary>
    /// Holds a date only, with no time part.
    /// </summary>
    public DateOnly? FoundedDate { get; set; }
}

public class TeamCreateDto
{
    public string Name { get; set; } = string.Empty;
    public string? ShortName { get; set; }
    public string? City { get; set; }
    public string? Stadium { get; set; }
    public DateOnly? FoundedDate { get; set; }
}

/// <summary>
/// An update replaces every field a create sets.
/// </summary>
public class TeamUpdateDto : TeamCreateDto
{
}
