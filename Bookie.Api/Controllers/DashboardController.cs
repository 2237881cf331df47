/*
 * Serves GET api/dashboard to signed-in callers. It passes the request's cancellation token to the
 * dashboard service and returns the service's result in a 200 response.
 */
using System.Threading;
using System.Threading.Tasks;
using Bookie.Application.DTOs.Dashboard;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

/// <summary>
/// Counts, the next scheduled matches and the status breakdown.
/// </summary>
[ApiController]
[Route("api/dashboard")]
[Authorize]
public class DashboardController : ControllerBase
{
    private readonly IDashboardService _service;

    public DashboardController(IDashboardService service) => _service = service;

    /// <summary>
    /// There is no not-found branch, so whatever the service builds is returned as it is.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(DashboardSummaryDto), 200)]
    public async Task<ActionResult<DashboardSummaryDto>> GetSummary(CancellationToken ct)
        => Ok(await _service.GetSummaryAsync(ct));
}
