/*
 * Team entity in which only Name is required; the descriptive fields and founding date are
 * optional.
 */
namespace Bookie.Domain.Entities;

public class Team
{
    public int TeamId { get; set; }
    public string Name { get; set; } = null!;
    public string? ShortName { get; set; }
    public string? City { get; set; }
    public string? Stadium { get; set; }
    public DateOnly? FoundedDate { get; set; }
}
