/*
 * Declares asynchronous statistics lookups for one player or one team, each by int id.
 */
using Bookie.Application.DTOs.Stats;

namespace Bookie.Application.Interfaces
{
    public interface IStatsService
    {
        Task<PlayerStatsDto> GetPlayerStatsAsync(int playerId, CancellationToken ct = default);
        Task<TeamStatsDto> GetTeamStatsAsync(int teamId, CancellationToken ct = default);
    }
}
