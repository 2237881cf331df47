/*
 * Returns aggregated statistics for one player or one team by id from the stats service, and
 * answers 404 when the service returns null.
 */
using System.Threading;
using System.Threading.Tasks;
using Bookie.Application.DTOs.Stats;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

[ApiController]
[Authorize]
public class StatsController : ControllerBase
{
    private readonly IStatsService _service;

    public StatsController(IStatsService service) => _service = service;

    /// <summary>
    /// The class has no route prefix, so each action declares its full path, which puts these
    /// endpoints under the players and teams URL trees.
    /// </summary>
    [HttpGet("api/players/{playerId:int}/stats")]
    [ProducesResponseType(typeof(PlayerStatsDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<PlayerStatsDto>> GetPlayerStats(int playerId, CancellationToken ct)
    {
        var stats = await _service.GetPlayerStatsAsync(playerId, ct);
        return stats == null ? NotFound() : Ok(stats);
    }

    /// <summary>
    /// Because of the int constraint, a non-numeric id does not match this route.
    /// </summary>
    [HttpGet("api/teams/{teamId:int}/stats")]
    [ProducesResponseType(typeof(TeamStatsDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<TeamStatsDto>> GetTeamStats(int teamId, CancellationToken ct)
    {
        var stats = await _service.GetTeamStatsAsync(teamId, ct);
        return stats == null ? NotFound() : Ok(stats);
    }
}
