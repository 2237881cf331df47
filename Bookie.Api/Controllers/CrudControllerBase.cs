/*
 * Maps HTTP verbs onto one injected ICrudService keyed by int, so a derived controller supplies
 * only the three DTO types and a service. The class-level Authorize makes every action require an
 * authenticated caller, and each action passes the request's cancellation token straight to the
 * service.
 */
using System.Threading;
using System.Threading.Tasks;
using Bookie.Application.DTOs.Common;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

/// <summary>
/// The paged list, get, create, update and delete actions shared by the catalogue controllers.
/// A null or false answer from the service means the id is unknown and gives 404.
/// </summary>
[ApiController]
[Authorize]
public abstract class CrudControllerBase<TRead, TCreate, TUpdate> : ControllerBase
{
    private readonly ICrudService<TRead, TCreate, TUpdate, int> _service;

    protected CrudControllerBase(ICrudService<TRead, TCreate, TUpdate, int> service) => _service = service;

    /// <summary>
    /// Paging, search, sort and filters all bind from the query string, and the service's page is
    /// returned as it comes, even when it holds no items.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<PagedResult<TRead>>> GetPaged([FromQuery] PagedQuery query, CancellationToken ct)
        => Ok(await _service.GetPagedAsync(query, ct));

    [HttpGet("{id:int}")]
    public async Task<ActionResult<TRead>> GetById(int id, CancellationToken ct)
    {
        var item = await _service.GetByIdAsync(id, ct);
        return item is null ? NotFound() : Ok(item);
    }

    /// <summary>
    /// Create answers 200 with the created item rather than 201, and has no unknown-id case.
    /// </summary>
    [HttpPost]
    public async Task<ActionResult<TRead>> Create([FromBody] TCreate dto, CancellationToken ct)
        => Ok(await _service.CreateAsync(dto, ct));

    /// <summary>
    /// The id comes from the route, not the body; the int constraint makes a non-numeric id miss
    /// the route instead of reaching the service.
    /// </summary>
    [HttpPut("{id:int}")]
    public async Task<ActionResult<TRead>> Update(int id, [FromBody] TUpdate dto, CancellationToken ct)
    {
        var item = await _service.UpdateAsync(id, dto, ct);
        return item is null ? NotFound() : Ok(item);
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id, CancellationToken ct)
        => await _service.DeleteAsync(id, ct) ? NoContent() : NotFound();
}
