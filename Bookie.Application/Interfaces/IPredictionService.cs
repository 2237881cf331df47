/*
 * Declares prediction of one match by id, or of a batch given a read-only list of ids.
 */
using Bookie.Application.DTOs.Predictions;

namespace Bookie.Application.Interfaces
{
    public interface IPredictionService
    {
        Task<MatchPredictionDto> PredictMatchAsync(int matchId, CancellationToken ct = default);
        Task<List<MatchPredictionDto>> PredictMatchesAsync(IReadOnlyList<int> matchIds, CancellationToken ct = default);
    }
}
