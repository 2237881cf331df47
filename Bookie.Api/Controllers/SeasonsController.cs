/*
 * Season endpoints built on the generic CRUD base controller, plus a lookup of the seasons that
 * belong to one league.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bookie.Application.DTOs.Seasons;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

[Route("api/seasons")]
public class SeasonsController : CrudControllerBase<SeasonDto, SeasonCreateDto, SeasonUpdateDto>
{
    private readonly ISeasonService _seasons;

    /// <summary>
    /// The same service instance goes to the base class and is also kept as ISeasonService for the
    /// league query.
    /// </summary>
    public SeasonsController(ISeasonService service) : base(service) => _seasons = service;

    [HttpGet("by-league/{leagueId:int}")]
    public async Task<ActionResult<IReadOnlyList<SeasonDto>>> GetByLeague(int leagueId, CancellationToken ct)
    {
        var items = await _seasons.GetByLeagueAsync(leagueId, ct);
        return Ok(items);
    }
}
