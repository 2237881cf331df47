/*
 * Reads and writes Team rows through the EF Core context and returns them as TeamDto objects built
 * by ToDto. Read methods use AsNoTracking, since nothing they load is saved back. UpdateAsync and
 * DeleteAsync load a tracked entity, change or remove it, then call SaveChangesAsync. They signal
 * a missing id with null or false instead of throwing. GetPagedAsync stacks optional search and
 * filter conditions on one query, orders it, counts the matches and then fetches a single page.
 */
using Bookie.Application.DTOs.Common;
using Bookie.Application.DTOs.Teams;
using Bookie.Application.Interfaces;
using Bookie.Domain.Entities;
using Bookie.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public class TeamService : ITeamService
{
    private readonly BookieDbContext _db;

    public TeamService(BookieDbContext db)
    {
        _db = db;
    }

    private static TeamDto ToDto(Team t) => new()
    {
        TeamId = t.TeamId,
        Name = t.Name,
        ShortName = t.ShortName,
        City = t.City,
        Stadium = t.Stadium,
        FoundedDate = t.FoundedDate
    };

    public async Task<IReadOnlyList<TeamDto>> GetAllAsync(CancellationToken ct = default)
    {
        var entities = await _db.Teams.AsNoTracking()
            .OrderBy(t => t.Name)
            .ToListAsync(ct);
        return entities.Select(ToDto).ToList();
    }

    public async Task<TeamDto?> GetByIdAsync(int id, CancellationToken ct = default)
    {
        // Returns null when no team has this id.
        var t = await _db.Teams.AsNoTracking().FirstOrDefaultAsync(x => x.TeamId == id, ct);
        return t is null ? null : ToDto(t);
    }

    public async Task<TeamDto> CreateAsync(TeamCreateDto dto, CancellationToken ct = default)
    {
        var entity = new Team
        {
            Name = dto.Name,
            ShortName = dto.ShortName,
            City = dto.City,
            Stadium = dto.Stadium,
            FoundedDate = dto.FoundedDate
        };
        _db.Teams.Add(entity);
        await _db.SaveChangesAsync(ct);
        return ToDto(entity);
    }

    public async Task<TeamDto?> UpdateAsync(int id, TeamUpdateDto dto, CancellationToken ct = default)
    {
        // Loaded without AsNoTracking so the change tracker sees the property assignments below
        // and SaveChangesAsync writes them.
        var entity = await _db.Teams.FirstOrDefaultAsync(x => x.TeamId == id, ct);
        if (entity is null) return null;
        entity.Name = dto.Name;
        entity.ShortName = dto.ShortName;
        entity.City = dto.City;
        entity.Stadium = dto.Stadium;
        entity.FoundedDate = dto.FoundedDate;
        await _db.SaveChangesAsync(ct);
        return ToDto(entity);
    }

    /// <summary>
    /// Returns false when no team has this id, and true once the row has been removed and saved.
    /// </summary>
    public async Task<bool> DeleteAsync(int id, CancellationToken ct = default)
    {
        var entity = await _db.Teams.FirstOrDefaultAsync(x => x.TeamId == id, ct);
        if (entity is null) return false;
        _db.Teams.Remove(entity);
        await _db.SaveChangesAsync(ct);
        return true;
    }

    public async Task<PagedResult<TeamDto>> GetPagedAsync(PagedQuery q, CancellationToken ct = default)
    {
        var query = _db.Teams.AsNoTracking();

        // Search matches Name or a non-null City using case-insensitive ILike patterns. Each
        // filter that is present adds another Where, so all conditions must hold together.
        if (!string.IsNullOrWhiteSpace(q.Search))
        {
            var s = q.Search.Trim();
            query = query.Where(e =>
                EF.Functions.ILike(e.Name, $"%{s}%") ||
                (e.City != null && EF.Functions.ILike(e.City, $"%{s}%")));
        }
        if (q.Filter("name") is { } name)
            query = query.Where(e => EF.Functions.ILike(e.Name, $"%{name}%"));
        if (q.Filter("city") is { } city)
            query = query.Where(e => e.City != null && EF.Functions.ILike(e.City, $"%{city}%"));
        if (q.Filter("stadium") is { } stadium)
            query = query.Where(e => e.Stadium != null && EF.Functions.ILike(e.Stadium, $"%{stadium}%"));

        // Any SortBy other than "city", including null, sorts by Name. Ties are ordered by TeamId,
        // so paging neither repeats nor skips a team.
        var sortBy = q.SortBy?.ToLowerInvariant();
        query = sortBy switch
        {
            "city" => q.SortDesc
                ? query.OrderByDescending(x => x.City).ThenBy(x => x.TeamId)
                : query.OrderBy(x => x.City).ThenBy(x => x.TeamId),
            _ => q.SortDesc
                ? query.OrderByDescending(x => x.Name).ThenBy(x => x.TeamId)
                : query.OrderBy(x => x.Name).ThenBy(x => x.TeamId),
        };

        // Counted after filtering but before Skip and Take, so TotalCount is the number of all
        // matching teams, not the size of this page.
        var total = await query.CountAsync(ct);
        // Page is treated as 1-based. For example, Page 3 with PageSize 20 skips 40 rows and
        // returns rows 41 to 60.
        var items = await query
            .Skip((q.Page - 1) * q.PageSize)
            .Take(q.PageSize)
            .ToListAsync(ct);

        return new PagedResult<TeamDto>
        {
            Items = items.Select(ToDto).ToList(),
            TotalCount = total,
            Page = q.Page,
            PageSize = q.PageSize,
        };
    }
}
