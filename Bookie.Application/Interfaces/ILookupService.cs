/*
 * Declares asynchronous calls that return id-and-label style lookup lists for leagues, seasons,
 * teams, players and matchdays, each cancellable by token.
 */
using Bookie.Application.DTOs.Common;

namespace Bookie.Application.Interfaces
{
    public interface ILookupService
    {
        Task<IReadOnlyList<LookupDto>> LeaguesAsync(CancellationToken ct = default);
        /// <summary>
        /// Omitting leagueId passes null, its default.
        /// </summary>
        Task<IReadOnlyList<LookupDto>> SeasonsAsync(int? leagueId = null, CancellationToken ct = default);
        /// <summary>
        /// Both filters are optional and default to null.
        /// </summary>
        Task<IReadOnlyList<LookupDto>> TeamsAsync(int? leagueId = null, int? seasonId = null, CancellationToken ct = default);
        Task<IReadOnlyList<LookupDto>> PlayersAsync(CancellationToken ct = default);
        Task<IReadOnlyList<LookupDto>> MatchdaysAsync(CancellationToken ct = default);
    }
}
