/*
 * Adds a player-id query to the int-keyed CRUD contract for player contracts.
 */
using Bookie.Application.DTOs.Contracts;

namespace Bookie.Application.Interfaces
{
    public interface IPlayerContractService : ICrudService<PlayerContractDto, PlayerContractCreateDto, PlayerContractUpdateDto, int>
    {
        Task<IReadOnlyList<PlayerContractDto>> GetByPlayerAsync(int playerId, CancellationToken ct = default);
    }
}
