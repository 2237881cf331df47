/*
 * Serves read-only pre-match reports from the report service: fixtures for a date, details for one
 * match, and head-to-head history for two teams. Each action passes its route or query values and
 * the cancellation token straight to the service. The match and head-to-head actions return 404
 * for a null result, while the date report always returns 200.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Bookie.Application.DTOs.Reports;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

/// <summary>
/// Pre-match analytical reports: fixtures, match details, head-to-head.
/// </summary>
[ApiController]
[Route("api/reports")]
[Authorize]
public class ReportsController : ControllerBase
{
    private readonly IPreMatchReportService _service;

    public ReportsController(IPreMatchReportService service) => _service = service;

    /// <summary>
    /// Pre-match report for fixtures on a date (defaults to today).
    /// </summary>
    [HttpGet("pre-match")]
    [ProducesResponseType(typeof(PreMatchReportDto), 200)]
    public async Task<ActionResult<PreMatchReportDto>> GetPreMatch(
        [FromQuery] DateOnly? date, [FromQuery] int seasonsBack = 0, CancellationToken ct = default)
    {
        // When the date is omitted it defaults to today on the server's local clock, so the result
        // depends on the host's time zone.
        var target = date ?? DateOnly.FromDateTime(DateTime.Today);
        // seasonsBack defaults to 0 when absent and is passed on without range checks.
        var report = await _service.GetPreMatchReportAsync(target, seasonsBack, ct);
        return Ok(report);
    }

    /// <summary>Detailed pre-match report for a single match.</summary>
    [HttpGet("match/{matchId:int}")]
    [ProducesResponseType(typeof(MatchDetailsDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<MatchDetailsDto>> GetMatchDetails(int matchId, CancellationToken ct)
    {
        var details = await _service.GetMatchDetailsAsync(matchId, ct);
        return details == null ? NotFound() : Ok(details);
    }

    /// <summary>Head-to-head history between two teams.</summary>
    [HttpGet("head-to-head")]
    [ProducesResponseType(typeof(HeadToHeadDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<HeadToHeadDto>> GetHeadToHead(
        [FromQuery] int teamAId, [FromQuery] int teamBId, [FromQuery] int? beforeMatchId, CancellationToken ct)
    {
        // beforeMatchId is optional, and null is passed to the service unchanged.
        var h2h = await _service.GetHeadToHeadAsync(teamAId, teamBId, beforeMatchId, ct);
        return h2h == null ? NotFound() : Ok(h2h);
    }
}
