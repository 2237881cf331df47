/*
 * Shapes player-contract data for the API. The read model adds the contract id and the resolved
 * player and team names. Create and update bodies carry only the two ids, the shirt number and the
 * dates.
 */
namespace Bookie.Application.DTOs.Contracts;

public class PlayerContractDto
{
    public int ContractId { get; set; }
    public int PlayerId { get; set; }
    public string PlayerName { get; set; } = string.Empty;
    public int TeamId { get; set; }
    public string TeamName { get; set; } = string.Empty;
    public short? ShirtNumber { get; set; }
    public DateOnly StartDate { get; set; }
    /// <summary>
    /// Null marks an open contract, and the tests' current=true filter keeps only those.
    /// </summary>
    public DateOnly? EndDate { get; set; }
}

public class PlayerContractCreateDto
{
    public int PlayerId { get; set; }
    public int TeamId { get; set; }
    public short? ShirtNumber { get; set; }
    public DateOnly StartDate { get; set; }
    public DateOnly? EndDate { get; set; }
}

/// <summary>
/// An update replaces every field a create sets.
/// </summary>
public class PlayerContractUpdateDto : PlayerContractCreateDto
{
}
