/*
 * Provides player lookup, filtered and sorted paged listing, creation, update and deletion against
 * the database context, returning PlayerDto copies rather than entities. Read methods use
 * no-tracking queries and only map results. Update and delete first load a tracked entity so that
 * SaveChangesAsync writes the change. An unknown id gives null from the lookup and update methods
 * and false from delete, not an exception.
 */
using Bookie.Application.DTOs.Common;
using Bookie.Application.DTOs.Players;
using Bookie.Application.Interfaces;
using Bookie.Domain.Entities;
using Bookie.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public class PlayerService : IPlayerService
{
    private readonly BookieDbContext _db;
    public PlayerService(BookieDbContext db) => _db = db;

    private static PlayerDto ToDto(Player p) => new()
    {
        PlayerId = p.PlayerId, FullName = p.FullName, BirthDate = p.BirthDate,
        Nationality = p.Nationality, PrimaryPosition = p.PrimaryPosition
    };

    public async Task<PlayerDto?> GetByIdAsync(int id, CancellationToken ct = default)
    {
        // No tracking is needed because the entity is only mapped to a DTO, never modified.
        var p = await _db.Players.AsNoTracking().FirstOrDefaultAsync(x => x.PlayerId == id, ct);
        return p == null ? null : ToDto(p);
    }

    public async Task<PagedResult<PlayerDto>> GetPagedAsync(PagedQuery q, CancellationToken ct = default)
    {
        var query = _db.Players.AsNoTracking();

        // Trimmed search text matches either name or nationality case-insensitively; players with
        // no nationality can still match on name.
        if (!string.IsNullOrWhiteSpace(q.Search))
        {
            var s = q.Search.Trim();
            query = query.Where(p =>
                EF.Functions.ILike(p.FullName, $"%{s}%") ||
                (p.Nationality != null && EF.Functions.ILike(p.Nationality!, $"%{s}%")));
        }

        // Each filter present narrows the query further, so filters combine with AND; name and
        // nationality match substrings, position must match exactly.
        var name = q.Filter("fullName");
        if (name != null) query = query.Where(p => EF.Functions.ILike(p.FullName, $"%{name}%"));

        var nat = q.Filter("nationality");
        if (nat != null) query = query.Where(p => p.Nationality != null && EF.Functions.ILike(p.Nationality!, $"%{nat}%"));

        var pos = q.Filter("position");
        if (pos != null) query = query.Where(p => p.PrimaryPosition == pos);

        // The sort key ignores case, and a null or unrecognised key sorts by full name.
        query = q.SortBy?.ToLowerInvariant() switch
        {
            "nationality" => q.SortDesc ? query.OrderByDescending(x => x.Nationality) : query.OrderBy(x => x.Nationality),
            "position" => q.SortDesc ? query.OrderByDescending(x => x.PrimaryPosition) : query.OrderBy(x => x.PrimaryPosition),
            "birthdate" => q.SortDesc ? query.OrderByDescending(x => x.BirthDate) : query.OrderBy(x => x.BirthDate),
            _ => q.SortDesc ? query.OrderByDescending(x => x.FullName) : query.OrderBy(x => x.FullName),
        };

        // Counting happens after filtering but before paging, so TotalCount reports every match,
        // not just this page.
        var total = await query.CountAsync(ct);
        // Page is 1-based: Page 3 with PageSize 20 skips 40 rows and returns rows 41 to 60.
        var items = await query.Skip((q.Page - 1) * q.PageSize).Take(q.PageSize).ToListAsync(ct);

        return new PagedResult<PlayerDto>
        {
            Items = items.Select(ToDto).ToList(),
            TotalCount = total,
            Page = q.Page,
            PageSize = q.PageSize,
        };
    }

    public async Task<PlayerDto> CreateAsync(PlayerCreateDto dto, CancellationToken ct = default)
    {
        var entity = new Player
        {
            FullName = dto.FullName,
            BirthDate = dto.BirthDate,
            Nationality = dto.Nationality,
            PrimaryPosition = dto.PrimaryPosition,
        };
        _db.Players.Add(entity);
        await _db.SaveChangesAsync(ct);
        return ToDto(entity);
    }

    public async Task<PlayerDto?> UpdateAsync(int id, PlayerUpdateDto dto, CancellationToken ct = default)
    {
        // Loaded with tracking so the assignments below are detected and saved.
        var entity = await _db.Players.FirstOrDefaultAsync(x => x.PlayerId == id, ct);
        if (entity == null) return null;
        // Every field is overwritten, so a null Nationality in the DTO clears the stored value.
        entity.FullName = dto.FullName;
        entity.BirthDate = dto.BirthDate;
        entity.Nationality = dto.Nationality;
        entity.PrimaryPosition = dto.PrimaryPosition;
        await _db.SaveChangesAsync(ct);
        return ToDto(entity);
    }

    public async Task<bool> DeleteAsync(int id, CancellationToken ct = default)
    {
        var entity = await _db.Players.FirstOrDefaultAsync(x => x.PlayerId == id, ct);
        if (entity == null) return false;
        _db.Players.Remove(entity);
        await _db.SaveChangesAsync(ct);
        return true;
    }
}
