namespace Bookie.Domain.Entities;

public class PlayerContract
{
    public int ContractId { get; set; }
    public int PlayerId { get; set; }
    public int TeamId { get; set; }
    public short? ShirtNumber { get; set; }
    public DateOnly StartDate { get; set; }
    /// <summary>
    /// Null while the contract is open, which marks the player's current club.
    /// </summary>
    public DateOnly? EndDate { get; set; }

    public Player Player { get; set; } = null!;
    public Team Team { get; set; } = null!;
}
