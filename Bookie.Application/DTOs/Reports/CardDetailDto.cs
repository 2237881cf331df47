namespace Bookie.Application.DTOs.Reports;

/// <summary>
/// One match's yellow/red card — minute, carded player, type. The API resolves
/// names and team sides server-side so clients don't need a player catalog.
/// </summary>
public class CardDetailDto
{
    public int TeamId { get; set; }
    public bool IsHome { get; set; }
    public string? PlayerName { get; set; }
    /// <summary>
    /// Non-nullable here, unlike a penalty's minute, so every card carries a minute value.
    /// </summary>
    public short Minute { get; set; }
    public string? CardType { get; set; }
    public string? Reason { get; set; }
}
