/*
 * Exposes player create, read, update, delete and list under api/players through the shared CRUD
 * controller and the player service.
 */
using Bookie.Application.DTOs.Players;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

[Route("api/players")]
public class PlayersController : CrudControllerBase<PlayerDto, PlayerCreateDto, PlayerUpdateDto>
{
    public PlayersController(IPlayerService service) : base(service) { }
}
