/*
 * Adds an unpaged list of all teams to the int-keyed team CRUD contract.
 */
using Bookie.Application.DTOs.Teams;

namespace Bookie.Application.Interfaces
{
    public interface ITeamService : ICrudService<TeamDto, TeamCreateDto, TeamUpdateDto, int>
    {
        Task<IReadOnlyList<TeamDto>> GetAllAsync(CancellationToken ct = default);
    }
}
