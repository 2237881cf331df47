/*
 * Player entity in which only FullName is required; the profile fields stay nullable.
 */
namespace Bookie.Domain.Entities;

public class Player
{
    public int PlayerId { get; set; }
    public string FullName { get; set; } = null!;
    public DateOnly? BirthDate { get; set; }
    public string? Nationality { get; set; }
    public string? PrimaryPosition { get; set; }
}
