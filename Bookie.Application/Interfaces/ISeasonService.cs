/*
 * Adds a league-id query to the int-keyed CRUD contract for seasons.
 */
using Bookie.Application.DTOs.Seasons;

namespace Bookie.Application.Interfaces
{
    public interface ISeasonService : ICrudService<SeasonDto, SeasonCreateDto, SeasonUpdateDto, int>
    {
        Task<IReadOnlyList<SeasonDto>> GetByLeagueAsync(int leagueId, CancellationToken ct = default);
    }
}
