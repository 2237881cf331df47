/*
 * Serves seasons at api/seasons; besides the generic base actions, it lists a league's seasons by
 * sending a query through the base's Mediator.
 */
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

using System.Threading;
using Bookie.Application.DTOs.Seasons;
using Bookie.Application.Queries.Seasons;

[Route("api/seasons")]
public class SeasonsController : CrudControllerBase<
    SeasonDto,
    SeasonCreateDto,
    SeasonUpdateDto>
{
    /// <summary>
    /// Non-numeric league ids won't match this route.
    /// </summary>
    [HttpGet("by-league/{leagueId:int}")]
    public async Task<ActionResult<IReadOnlyList<SeasonDto>>> GetByLeague(int leagueId, CancellationToken ct)
    {
        var seasons = await base.Mediator.Send(
            new GetSeasonsByLeagueIdQuery(leagueId),
            ct);

        return Ok(seasons);
    }
}
