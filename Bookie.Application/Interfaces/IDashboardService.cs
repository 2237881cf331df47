/*
 * Declares one cancellable asynchronous call that builds the dashboard summary.
 */
using Bookie.Application.DTOs.Dashboard;

namespace Bookie.Application.Interfaces
{
    public interface IDashboardService
    {
        Task<DashboardSummaryDto> GetSummaryAsync(CancellationToken ct = default);
    }
}
