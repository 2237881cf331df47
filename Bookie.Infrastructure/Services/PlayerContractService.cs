/*
 * Provides the create, read, update, delete and paged-list operations for player contracts against
 * the database context. Every read goes through one shared projection that turns contracts into
 * DTOs carrying player and team names, so the query runs in the database and no entity is tracked.
 * The write methods change a tracked entity, save it, and then read the row back through that
 * projection so that callers get the names filled in.
 */
using Bookie.Application.DTOs.Common;
using Bookie.Application.DTOs.Contracts;
using Bookie.Application.Interfaces;
using Bookie.Domain.Entities;
using Bookie.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public class PlayerContractService : IPlayerContractService
{
    private readonly BookieDbContext _db;
    public PlayerContractService(BookieDbContext db) => _db = db;

    /// <summary>
    /// Player and team names come through navigation properties in the select, so EF turns them
    /// into joins rather than loading the related entities.
    /// </summary>
    private IQueryable<PlayerContractDto> Projected() => _db.PlayerContracts.AsNoTracking().Select(c => new PlayerContractDto {
        ContractId = c.ContractId, PlayerId = c.PlayerId, PlayerName = c.Player.FullName,
        TeamId = c.TeamId, TeamName = c.Team.Name,
        ShirtNumber = c.ShirtNumber, StartDate = c.StartDate, EndDate = c.EndDate
    });

    public Task<PlayerContractDto?> GetByIdAsync(int id, CancellationToken ct = default) =>
        Projected().FirstOrDefaultAsync(x => x.ContractId == id, ct);

    public async Task<IReadOnlyList<PlayerContractDto>> GetByPlayerAsync(int playerId, CancellationToken ct = default) =>
        await Projected().Where(x => x.PlayerId == playerId).OrderByDescending(x => x.StartDate).ToListAsync(ct);

    public async Task<PagedResult<PlayerContractDto>> GetPagedAsync(PagedQuery q, CancellationToken ct = default)
    {
        var query = Projected();
        // A search term matches either name case-insensitively. Only the term is trimmed, so the
        // filter values below are used exactly as given.
        if (!string.IsNullOrWhiteSpace(q.Search))
        {
            var s = q.Search.Trim();
            query = query.Where(c => EF.Functions.ILike(c.PlayerName, $"%{s}%")
                                  || EF.Functions.ILike(c.TeamName, $"%{s}%"));
        }
        if (q.Filter("playerName") is { } player) query = query.Where(c => EF.Functions.ILike(c.PlayerName, $"%{player}%"));
        if (q.Filter("teamName") is { } team) query = query.Where(c => EF.Functions.ILike(c.TeamName, $"%{team}%"));
        // Only the exact string "true" selects open-ended contracts (null EndDate). Any other
        // value, such as "True" or "false", selects contracts that have ended.
        if (q.Filter("current") is { } current)
            query = current == "true" ? query.Where(c => c.EndDate == null) : query.Where(c => c.EndDate != null);

        // An unknown or missing sort key falls back to player name.
        query = q.SortBy?.ToLowerInvariant() switch
        {
            "team" => q.SortDesc ? query.OrderByDescending(x => x.TeamName) : query.OrderBy(x => x.TeamName),
            "startdate" => q.SortDesc ? query.OrderByDescending(x => x.StartDate) : query.OrderBy(x => x.StartDate),
            _ => q.SortDesc ? query.OrderByDescending(x => x.PlayerName) : query.OrderBy(x => x.PlayerName),
        };

        // The total is counted after filtering but before paging. For example, Page 3 with
        // PageSize 20 skips 40 rows, while TotalCount still reports every match.
        var total = await query.CountAsync(ct);
        var items = await query.Skip((q.Page - 1) * q.PageSize).Take(q.PageSize).ToListAsync(ct);
        return new PagedResult<PlayerContractDto>
        {
            Items = items, TotalCount = total, Page = q.Page, PageSize = q.PageSize
        };
    }

    public async Task<PlayerContractDto> CreateAsync(PlayerContractCreateDto dto, CancellationToken ct = default)
    {
        var entity = new PlayerContract {
            PlayerId = dto.PlayerId, TeamId = dto.TeamId,
            ShirtNumber = dto.ShirtNumber, StartDate = dto.StartDate, EndDate = dto.EndDate
        };
        _db.PlayerContracts.Add(entity);
        // Saving fills entity.ContractId from the database, and the read-back uses it to return
        // the projected DTO with names.
        await _db.SaveChangesAsync(ct);
        return (await GetByIdAsync(entity.ContractId, ct))!;
    }

    public async Task<PlayerContractDto?> UpdateAsync(int id, PlayerContractUpdateDto dto, CancellationToken ct = default)
    {
        // The entity is loaded with tracking, so the assignments below are detected and written by
        // SaveChangesAsync.
        var entity = await _db.PlayerContracts.FirstOrDefaultAsync(x => x.ContractId == id, ct);
        if (entity is null) return null;
        entity.PlayerId = dto.PlayerId; entity.TeamId = dto.TeamId;
        entity.ShirtNumber = dto.ShirtNumber; entity.StartDate = dto.StartDate; entity.EndDate = dto.EndDate;
        await _db.SaveChangesAsync(ct);
        return await GetByIdAsync(id, ct);
    }

    public async Task<bool> DeleteAsync(int id, CancellationToken ct = default)
    {
        var entity = await _db.PlayerContracts.FirstOrDefaultAsync(x => x.ContractId == id, ct);
        // A missing id returns false instead of throwing.
        if (entity is null) return false;
        _db.PlayerContracts.Remove(entity);
        await _db.SaveChangesAsync(ct);
        return true;
    }
}
