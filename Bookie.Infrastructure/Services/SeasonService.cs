/*
 * Serves seasons as SeasonDto records through BookieDbContext. Reads go through one no-tracking
 * projection that adds each season's league name and country, while create, update and delete work
 * on tracked Season entities. Writes save first and then reload through that projection, so
 * callers get league fields the entity does not carry. The paged query applies search and filters,
 * then sorts, counts and slices one page.
 */
using Bookie.Application.DTOs.Common;
using Bookie.Application.DTOs.Seasons;
using Bookie.Application.Interfaces;
using Bookie.Domain.Entities;
using Bookie.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public class SeasonService : ISeasonService
{
    private readonly BookieDbContext _db;
    public SeasonService(BookieDbContext db) => _db = db;

    /// <summary>
    /// Later filters and sorts on LeagueName compose onto this projection, so they apply to the
    /// joined league.
    /// </summary>
    private IQueryable<SeasonDto> Projected() => _db.Seasons.AsNoTracking().Select(s => new SeasonDto
    {
        SeasonId = s.SeasonId, LeagueId = s.LeagueId, LeagueName = s.League.Name, Country = s.League.Country,
        Name = s.Name, StartDate = s.StartDate, EndDate = s.EndDate
    });

    public Task<SeasonDto?> GetByIdAsync(int id, CancellationToken ct = default)
        => Projected().FirstOrDefaultAsync(x => x.SeasonId == id, ct);

    public async Task<IReadOnlyList<SeasonDto>> GetByLeagueAsync(int leagueId, CancellationToken ct = default)
        => await Projected().Where(x => x.LeagueId == leagueId).OrderByDescending(x => x.StartDate).ToListAsync(ct);

    public async Task<SeasonDto> CreateAsync(SeasonCreateDto dto, CancellationToken ct = default)
    {
        var entity = new Season { LeagueId = dto.LeagueId, Name = dto.Name, StartDate = dto.StartDate, EndDate = dto.EndDate };
        _db.Seasons.Add(entity);
        await _db.SaveChangesAsync(ct);
        // The reload fills LeagueName and Country; the null-forgiving operator assumes the
        // just-saved row is found.
        return (await GetByIdAsync(entity.SeasonId, ct))!;
    }

    public async Task<SeasonDto?> UpdateAsync(int id, SeasonUpdateDto dto, CancellationToken ct = default)
    {
        var entity = await _db.Seasons.FirstOrDefaultAsync(x => x.SeasonId == id, ct);
        if (entity is null) return null;
        entity.LeagueId = dto.LeagueId; entity.Name = dto.Name; entity.StartDate = dto.StartDate; entity.EndDate = dto.EndDate;
        await _db.SaveChangesAsync(ct);
        // Reloads so the league fields match a possibly changed LeagueId; null comes back only
        // when no season has the id.
        return await GetByIdAsync(id, ct);
    }

    public async Task<bool> DeleteAsync(int id, CancellationToken ct = default)
    {
        var entity = await _db.Seasons.FirstOrDefaultAsync(x => x.SeasonId == id, ct);
        if (entity is null) return false;
        _db.Seasons.Remove(entity);
        await _db.SaveChangesAsync(ct);
        return true;
    }

    public async Task<PagedResult<SeasonDto>> GetPagedAsync(PagedQuery q, CancellationToken ct = default)
    {
        var query = Projected();

        // Search is a trimmed, case-insensitive substring match on the season or league name; the
        // name and leagueName filters then narrow further, all joined with AND.
        if (!string.IsNullOrWhiteSpace(q.Search))
        {
            var s = q.Search.Trim();
            query = query.Where(x =>
                EF.Functions.ILike(x.Name, $"%{s}%") ||
                EF.Functions.ILike(x.LeagueName, $"%{s}%"));
        }

        if (q.Filter("name") is { } name)
            query = query.Where(x => EF.Functions.ILike(x.Name, $"%{name}%"));

        if (q.Filter("leagueName") is { } league)
            query = query.Where(x => EF.Functions.ILike(x.LeagueName, $"%{league}%"));

        // SortBy is compared case-insensitively, and a null or unknown key sorts by season name.
        query = q.SortBy?.ToLowerInvariant() switch
        {
            "league" => q.SortDesc ? query.OrderByDescending(x => x.LeagueName) : query.OrderBy(x => x.LeagueName),
            "startdate" => q.SortDesc ? query.OrderByDescending(x => x.StartDate) : query.OrderBy(x => x.StartDate),
            _ => q.SortDesc ? query.OrderByDescending(x => x.Name) : query.OrderBy(x => x.Name)
        };

        // Counted before paging, so TotalCount covers every filtered row. Page is 1-based, so Page
        // 3 with PageSize 20 skips 40 rows and takes the next 20.
        var total = await query.CountAsync(ct);
        var items = await query
            .Skip((q.Page - 1) * q.PageSize)
            .Take(q.PageSize)
            .ToListAsync(ct);

        return new PagedResult<SeasonDto>
        {
            Items = items,
            TotalCount = total,
            Page = q.Page,
            PageSize = q.PageSize
        };
    }
}
