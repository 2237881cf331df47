namespace Bookie.Application.DTOs.Reports;

/// <summary>
/// A penalty kick taken in a match — scorer (null on a saved kick), minute
/// (null for a shootout kick, which Sportmonks records without a minute), and
/// converted/missed/saved. The API resolves names and team sides server-side.
/// </summary>
public class PenaltyDetailDto
{
    public int TeamId { get; set; }
    public bool IsHome { get; set; }
    public string? PlayerName { get; set; }
    /// <summary>
    /// Nullable because shootout kicks have no minute, so null marks a shootout kick rather than
    /// missing data.
    /// </summary>
    public short? Minute { get; set; }
    public string? Result { get; set; }
}
