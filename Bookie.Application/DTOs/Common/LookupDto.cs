namespace Bookie.Application.DTOs.Common;

/// <summary>
/// An id and a display name for a drop-down.
/// </summary>
public class LookupDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
