/*
 * Serves teams at api/teams, adding to the generic base an all-teams listing that sends a
 * parameterless query through Mediator.
 */
using Microsoft.AspNetCore.Mvc;
using Bookie.Application.DTOs.Teams;
using Bookie.Application.Queries.Teams.GetAllTeams;
using System.Threading;

namespace Bookie.Api.Controllers;

[Route("api/teams")]
public class TeamsController : CrudControllerBase<
    TeamDto,
    TeamCreateDto,
    TeamUpdateDto>
{
    [HttpGet("all")]
    public async Task<ActionResult<IReadOnlyList<TeamDto>>> GetAll(CancellationToken ct)
    {
        // Forwarding ct lets the request's cancellation reach Send.
        var result = await Mediator.Send(new GetAllTeamsQuery(), ct);
        return Ok(result);
    }
}
