/*
 * Declares the report calls: a pre-match report for a date, one match's details, and a
 * head-to-head between two teams.
 */
using Bookie.Application.DTOs.Reports;

namespace Bookie.Application.Interfaces
{
    public interface IPreMatchReportService
    {
        /// <summary>
        /// seasonsBack defaults to zero when omitted.
        /// </summary>
        Task<PreMatchReportDto> GetPreMatchReportAsync(DateOnly date, int seasonsBack = 0, CancellationToken ct = default);
        Task<MatchDetailsDto> GetMatchDetailsAsync(int matchId, CancellationToken ct = default);
        /// <summary>
        /// beforeMatchId is nullable and has no default.
        /// </summary>
        Task<HeadToHeadDto> GetHeadToHeadAsync(int teamAId, int teamBId, int? beforeMatchId, CancellationToken ct = default);
    }
}
