/*
 * Player service contract with int keys; it adds nothing to the generic CRUD service.
 */
using Bookie.Application.DTOs.Players;

namespace Bookie.Application.Interfaces
{
    public interface IPlayerService : ICrudService<PlayerDto, PlayerCreateDto, PlayerUpdateDto, int>
    {
    }
}
