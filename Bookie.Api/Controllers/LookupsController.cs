/*
 * Serves id-and-name lists under api/lookups to signed-in callers. Each action passes straight
 * through to one lookup-service method, along with the request's cancellation token. Optional
 * query parameters narrow the seasons and teams lists, and a parameter left out of the URL arrives
 * as null.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bookie.Application.DTOs.Common;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

/// <summary>
/// Id and name lists for drop-downs.
/// </summary>
[ApiController]
[Route("api/lookups")]
[Authorize]
public class LookupsController : ControllerBase
{
    private readonly ILookupService _service;

    public LookupsController(ILookupService service) => _service = service;

    [HttpGet("leagues")]
    public async Task<ActionResult<IReadOnlyList<LookupDto>>> Leagues(CancellationToken ct)
        => Ok(await _service.LeaguesAsync(ct));

    /// <summary>
    /// The tests expect a leagueId to keep only that league's seasons, with the later season first.
    /// </summary>
    [HttpGet("seasons")]
    public async Task<ActionResult<IReadOnlyList<LookupDto>>> Seasons([FromQuery] int? leagueId, CancellationToken ct)
        => Ok(await _service.SeasonsAsync(leagueId, ct));

    /// <summary>
    /// When both ids are given, the tests expect seasonId to decide and leagueId to be ignored;
    /// with neither id, every team is listed.
    /// </summary>
    [HttpGet("teams")]
    public async Task<ActionResult<IReadOnlyList<LookupDto>>> Teams(
        [FromQuery] int? leagueId, [FromQuery] int? seasonId, CancellationToken ct)
        => Ok(await _service.TeamsAsync(leagueId, seasonId, ct));

    [HttpGet("players")]
    public async Task<ActionResult<IReadOnlyList<LookupDto>>> Players(CancellationToken ct)
        => Ok(await _service.PlayersAsync(ct));

    [HttpGet("matchdays")]
    public async Task<ActionResult<IReadOnlyList<LookupDto>>> Matchdays(CancellationToken ct)
        => Ok(await _service.MatchdaysAsync(ct));
}
