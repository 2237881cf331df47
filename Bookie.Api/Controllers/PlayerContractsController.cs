/*
 * Serves player contracts at api/player-contracts, handing the service to the generic base for its
 * actions and adding a by-player lookup through the same service.
 */
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

using System.Threading;
using Bookie.Application.DTOs.Contracts;
using Bookie.Application.Interfaces;

[Route("api/player-contracts")]
public class PlayerContractsController : CrudControllerBase<
    PlayerContractDto,
    PlayerContractCreateDto,
    PlayerContractUpdateDto>
{
    private readonly IPlayerContractService _contracts;

    public PlayerContractsController(IPlayerContractService service) : base(service) => _contracts = service;

    /// <summary>
    /// Non-numeric ids don't match this route; an empty list still returns 200.
    /// </summary>
    [HttpGet("by-player/{playerId:int}")]
    public async Task<ActionResult<IReadOnlyList<PlayerContractDto>>> GetByPlayer(int playerId, CancellationToken ct)
    {
        var contracts = await _contracts.GetByPlayerAsync(playerId, ct);

        return Ok(contracts);
    }
}
