/*
 * Exposes match create, read, update, delete and list under api/matches through the shared CRUD
 * controller and the match service.
 */
using Bookie.Application.DTOs.Matches;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

[Route("api/matches")]
public class MatchesController : CrudControllerBase<MatchDto, MatchCreateDto, MatchUpdateDto>
{
    public MatchesController(IMatchService service) : base(service) { }
}
