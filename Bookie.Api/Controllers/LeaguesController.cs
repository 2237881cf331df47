/*
 * Exposes league create, read, update, delete and list under api/leagues by handing the league
 * service to the shared CRUD controller.
 */
using Bookie.Application.DTOs.Leagues;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

[Route("api/leagues")]
public class LeaguesController : CrudControllerBase<LeagueDto, LeagueCreateDto, LeagueUpdateDto>
{
    public LeaguesController(ILeagueService service) : base(service) { }
}
