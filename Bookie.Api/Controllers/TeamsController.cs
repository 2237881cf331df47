/*
 * Team endpoints built on the generic CRUD base controller, plus a listing of all teams from the
 * team service.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bookie.Application.DTOs.Teams;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

[Route("api/teams")]
public class TeamsController : CrudControllerBase<TeamDto, TeamCreateDto, TeamUpdateDto>
{
    private readonly ITeamService _teams;

    public TeamsController(ITeamService service) : base(service) => _teams = service;

    /// <summary>
    /// Returns whatever GetAllAsync yields as 200, with no filtering or paging done here.
    /// </summary>
    [HttpGet("all")]
    public async Task<ActionResult<IReadOnlyList<TeamDto>>> GetAll(CancellationToken ct)
    {
        var items = await _teams.GetAllAsync(ct);
        return Ok(items);
    }
}
