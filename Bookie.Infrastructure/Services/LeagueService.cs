/*
 * Maps between League entities in BookieDbContext and league DTOs. It covers lookup by id, a
 * filtered, sorted and paged list, and create, update and delete. Reads use no-tracking queries.
 * Writes add or load a tracked entity, call SaveChangesAsync once, then map the result back
 * through ToDto. A missing league yields null or false rather than an exception.
 */
using Bookie.Application.DTOs.Common;
using Bookie.Application.DTOs.Leagues;
using Bookie.Application.Interfaces;
using Bookie.Domain.Entities;
using Bookie.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public class LeagueService : ILeagueService
{
    private readonly BookieDbContext _db;

    public LeagueService(BookieDbContext db) => _db = db;

    /// <summary>
    /// SeasonCount becomes 0 when Seasons is null, so callers needing the true count must Include
    /// the seasons first, as GetByIdAsync does.
    /// </summary>
    private static LeagueDto ToDto(League l) => new()
    {
        LeagueId = l.LeagueId, Name = l.Name, Country = l.Country,
        TierLevel = l.TierLevel, CompetitionType = l.CompetitionType,
        Source = l.Source, SeasonCount = l.Seasons?.Count ?? 0,
    };

    public async Task<LeagueDto?> GetByIdAsync(int id, CancellationToken ct = default)
    {
        var l = await _db.Leagues.AsNoTracking()
            .Include(x => x.Seasons).FirstOrDefaultAsync(x => x.LeagueId == id, ct);
        return l is null ? null : ToDto(l);
    }

    public async Task<PagedResult<LeagueDto>> GetPagedAsync(PagedQuery q, CancellationToken ct = default)
    {
        // Projecting inside the query lets Seasons.Count run as a per-league count in the database
        // instead of loading seasons. The filters and sorting below therefore work on DTO
        // properties.
        var query = _db.Leagues.AsNoTracking()
            .Select(l => new LeagueDto
            {
                LeagueId = l.LeagueId, Name = l.Name, Country = l.Country,
                TierLevel = l.TierLevel, CompetitionType = l.CompetitionType,
                Source = l.Source, SeasonCount = l.Seasons.Count,
            });

        if (!string.IsNullOrWhiteSpace(q.Search))
        {
            var s = q.Search.Trim();
            // ILike is a case-insensitive LIKE, so the search matches a substring of either name
            // or country; for example "  prem " is trimmed to the pattern "%prem%".
            query = query.Where(l => EF.Functions.ILike(l.Name, $"%{s}%") || EF.Functions.ILike(l.Country, $"%{s}%"));
        }
        // Each filter narrows the query further, combined with AND with the search and the other
        // filters. Name and country match substrings, while competitionType must match exactly.
        var name = q.Filter("name"); if (name is not null) query = query.Where(l => EF.Functions.ILike(l.Name, $"%{name}%"));
        var country = q.Filter("country"); if (country is not null) query = query.Where(l => EF.Functions.ILike(l.Country, $"%{country}%"));
        var comp = q.Filter("competitionType"); if (comp is not null) query = query.Where(l => l.CompetitionType == comp);

        // The sort key is compared in lower case, and a null or unrecognised SortBy falls back to
        // ordering by Name.
        query = q.SortBy?.ToLowerInvariant() switch
        {
            "country" => q.SortDesc ? query.OrderByDescending(x => x.Country) : query.OrderBy(x => x.Country),
            "tierlevel" => q.SortDesc ? query.OrderByDescending(x => x.TierLevel) : query.OrderBy(x => x.TierLevel),
            "competitiontype" => q.SortDesc ? query.OrderByDescending(x => x.CompetitionType) : query.OrderBy(x => x.CompetitionType),
            _ => q.SortDesc ? query.OrderByDescending(x => x.Name) : query.OrderBy(x => x.Name),
        };

        // Counting before Skip/Take gives the total across all matching rows; with Page 3 and
        // PageSize 20, the next line skips 40 rows.
        var total = await query.CountAsync(ct);
        var items = await query.Skip((q.Page - 1) * q.PageSize).Take(q.PageSize).ToListAsync(ct);
        return new PagedResult<LeagueDto> { Items = items, TotalCount = total, Page = q.Page, PageSize = q.PageSize };
    }

    public async Task<LeagueDto> CreateAsync(LeagueCreateDto dto, CancellationToken ct = default)
    {
        var entity = new League
        {
            Name = dto.Name, Country = dto.Country, TierLevel = dto.TierLevel,
            CompetitionType = dto.CompetitionType, Source = dto.Source,
        };
        _db.Leagues.Add(entity);
        // Mapping after the save means the DTO reflects the stored row, including any values the
        // database assigned.
        await _db.SaveChangesAsync(ct);
        return ToDto(entity);
    }

    public async Task<LeagueDto?> UpdateAsync(int id, LeagueUpdateDto dto, CancellationToken ct = default)
    {
        // The entity is tracked, so SaveChanges writes the assigned fields back. Its seasons are
        // loaded so the returned SeasonCount is the real one.
        var entity = await _db.Leagues.Include(x => x.Seasons).FirstOrDefaultAsync(x => x.LeagueId == id, ct);
        if (entity is null) return null;
        entity.Name = dto.Name; entity.Country = dto.Country; entity.TierLevel = dto.TierLevel;
        entity.CompetitionType = dto.CompetitionType; entity.Source = dto.Source;
        await _db.SaveChangesAsync(ct);
        return ToDto(entity);
    }

    public async Task<bool> DeleteAsync(int id, CancellationToken ct = default)
    {
        var entity = await _db.Leagues.FirstOrDefaultAsync(x => x.LeagueId == id, ct);
        // Returning false for an unknown id lets the caller tell "not found" apart from a
        // completed delete.
        if (entity is null) return false;
        _db.Leagues.Remove(entity);
        await _db.SaveChangesAsync(ct);
        return true;
    }
}
