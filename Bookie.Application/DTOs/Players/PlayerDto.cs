/*
 * Shapes player data for the API. Create and update bodies hold the read model's fields without
 * the id.
 */
namespace Bookie.Application.DTOs.Players;

public class PlayerDto
{
    public int PlayerId { get; set; }
    public string FullName { get; set; } = string.Empty;
    /// <summary>
    /// The tests show that an update body without a birth date leaves this null.
    /// </summary>
    public DateOnly? BirthDate { get; set; }
    public string? Nationality { get; set; }
    public string? PrimaryPosition { get; set; }
}

public class PlayerCreateDto
{
    public string FullName { get; set; } = string.Empty;
    public DateOnly? BirthDate { get; set; }
    public string? Nationality { get; set; }
    public string? PrimaryPosition { get; set; }
}

/// <summary>
/// An update replaces every field a create sets.
/// </summary>
public class PlayerUpdateDto : PlayerCreateDto
{
}
