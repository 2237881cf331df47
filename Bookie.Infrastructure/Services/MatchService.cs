/*
 * Lists, filters, pages, creates, updates and deletes match records through an Entity Framework
 * Core context. Every read goes through one no-tracking projection that flattens a match with its
 * matchday, season, league and both team names into a DTO, so search, filters and sorting run in
 * the database on those flattened fields. Writes change a tracked entity, save, then re-read
 * through the same projection so callers get the joined names. Date-time values are written and
 * compared with Unspecified kind throughout.
 */
using Bookie.Application.DTOs.Common;
using Bookie.Application.DTOs.Matches;
using Bookie.Application.Interfaces;
using Bookie.Domain.Entities;
using Bookie.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

public class MatchService : IMatchService
{
    private readonly BookieDbContext _db;
    public MatchService(BookieDbContext db) => _db = db;

    /// <summary>
    /// Navigation properties in the projection become joins in the generated SQL, and AsNoTracking
    /// keeps the read results out of the change tracker.
    /// </summary>
    private IQueryable<MatchDto> Projected() => _db.Matches.AsNoTracking().Select(m => new MatchDto {
        MatchId = m.MatchId, MatchdayId = m.MatchdayId,
        MatchdayNumber = m.Matchday.Number,
        SeasonId = m.Matchday.SeasonId, SeasonName = m.Matchday.Season.Name,
        LeagueId = m.Matchday.Season.LeagueId,
        LeagueName = m.Matchday.Season.League.Name, Country = m.Matchday.Season.League.Country,
        HomeTeamId = m.HomeTeamId, HomeTeamName = m.HomeTeam.Name,
        AwayTeamId = m.AwayTeamId, AwayTeamName = m.AwayTeam.Name,
        KickoffAt = m.KickoffAt, Stadium = m.Stadium, Referee = m.Referee, Status = m.Status,
        HomeScoreHt = m.HomeScoreHt, AwayScoreHt = m.AwayScoreHt,
        HomeScoreFt = m.HomeScoreFt, AwayScoreFt = m.AwayScoreFt,
        DataSource = m.DataSource
    });

    /// <summary>
    /// Returns null when no match has the given id.
    /// </summary>
    public Task<MatchDto?> GetByIdAsync(int id, CancellationToken ct = default)
        => Projected().FirstOrDefaultAsync(x => x.MatchId == id, ct);

    public async Task<PagedResult<MatchDto>> GetPagedAsync(PagedQuery q, CancellationToken ct = default)
    {
        var query = Projected();
        // Whitespace-only search is ignored. Otherwise the trimmed text is matched as a
        // case-insensitive substring (PostgreSQL ILIKE) against home team, away team, league and
        // status, and any one of them matching is enough. For example, "ars" matches a match whose
        // home team is "Arsenal".
        if (!string.IsNullOrWhiteSpace(q.Search))
        {
            var s = q.Search.Trim();
            query = query.Where(m => EF.Functions.ILike(m.HomeTeamName, $"%{s}%")
                || EF.Functions.ILike(m.AwayTeamName, $"%{s}%")
                || EF.Functions.ILike(m.LeagueName, $"%{s}%")
                || EF.Functions.ILike(m.Status, $"%{s}%"));
        }
        // Each filter is added only when present, and numeric ones only when the value parses as
        // an int, so an unparseable value is silently ignored. All applied filters combine with
        // AND.
        if (q.Filter("seasonId") is { } sv && int.TryParse(sv, out var seasonId))
            query = query.Where(m => m.SeasonId == seasonId);
        if (q.Filter("leagueId") is { } lv && int.TryParse(lv, out var leagueId))
            query = query.Where(m => m.LeagueId == leagueId);
        if (q.Filter("teamId") is { } tv && int.TryParse(tv, out var teamId))
            query = query.Where(m => m.HomeTeamId == teamId || m.AwayTeamId == teamId);
        // Status is compared exactly, unlike the case-insensitive search.
        if (q.Filter("status") is { } status)
            query = query.Where(m => m.Status == status);
        if (q.Filter("dateFrom") is { } df && DateTime.TryParse(df, out var from))
        {
            // The start bound is the midnight of the given day and is inclusive. Its Unspecified
            // kind matches the kind the write methods store.
            var fromDate = DateTime.SpecifyKind(from.Date, DateTimeKind.Unspecified);
            query = query.Where(m => m.KickoffAt >= fromDate);
        }
        if (q.Filter("dateTo") is { } dt && DateTime.TryParse(dt, out var to))
        {
            // The end bound is the following midnight and exclusive, so the whole dateTo day is
            // included. For example, a kickoff at 23:30 on that day passes because it is before
            // 00:00 of the next day.
            var toEnd = DateTime.SpecifyKind(to.Date.AddDays(1), DateTimeKind.Unspecified);
            query = query.Where(m => m.KickoffAt < toEnd);
        }

        // The sort key is matched case-insensitively. A null or unknown SortBy falls back to
        // kickoff time.
        query = q.SortBy?.ToLowerInvariant() switch {
            "status" => q.SortDesc ? query.OrderByDescending(x => x.Status) : query.OrderBy(x => x.Status),
            "league" => q.SortDesc ? query.OrderByDescending(x => x.LeagueName) : query.OrderBy(x => x.LeagueName),
            "hometeam" => q.SortDesc ? query.OrderByDescending(x => x.HomeTeamName) : query.OrderBy(x => x.HomeTeamName),
            _ => q.SortDesc ? query.OrderByDescending(x => x.KickoffAt) : query.OrderBy(x => x.KickoffAt)
        };

        // The count is taken after filtering but before Skip/Take, so TotalCount covers every
        // matching row.
        var total = await query.CountAsync(ct);
        // Page is 1-based. For example, page 3 with size 20 skips 40 rows.
        var items = await query.Skip((q.Page - 1) * q.PageSize).Take(q.PageSize).ToListAsync(ct);
        return new PagedResult<MatchDto> { Items = items, TotalCount = total, Page = q.Page, PageSize = q.PageSize };
    }

    public async Task<MatchDto> CreateAsync(MatchCreateDto dto, CancellationToken ct = default)
    {
        // SpecifyKind only relabels KickoffAt and does not shift the clock value. UpdatedAt stores
        // the current UTC time labelled Unspecified.
        var entity = new Match {
            MatchdayId = dto.MatchdayId,
            HomeTeamId = dto.HomeTeamId, AwayTeamId = dto.AwayTeamId,
            KickoffAt = DateTime.SpecifyKind(dto.KickoffAt, DateTimeKind.Unspecified),
            Stadium = dto.Stadium, Referee = dto.Referee, Status = dto.Status,
            HomeScoreHt = dto.HomeScoreHt, AwayScoreHt = dto.AwayScoreHt,
            HomeScoreFt = dto.HomeScoreFt, AwayScoreFt = dto.AwayScoreFt,
            DataSource = dto.DataSource,
            UpdatedAt = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified)
        };
        _db.Matches.Add(entity);
        await _db.SaveChangesAsync(ct);
        // SaveChangesAsync fills entity.MatchId from the generated key. The re-read through the
        // projection supplies the team, matchday, season and league names.
        return (await GetByIdAsync(entity.MatchId, ct))!;
    }

    public async Task<MatchDto?> UpdateAsync(int id, MatchUpdateDto dto, CancellationToken ct = default)
    {
        // This load is tracked, so the assignments below are detected and written on save.
        var entity = await _db.Matches.FirstOrDefaultAsync(x => x.MatchId == id, ct);
        if (entity is null) return null;
        entity.MatchdayId = dto.MatchdayId;
        entity.HomeTeamId = dto.HomeTeamId;
        entity.AwayTeamId = dto.AwayTeamId;
        entity.KickoffAt = DateTime.SpecifyKind(dto.KickoffAt, DateTimeKind.Unspecified);
        entity.Stadium = dto.Stadium;
        entity.Referee = dto.Referee;
        entity.Status = dto.Status;
        entity.HomeScoreHt = dto.HomeScoreHt;
        entity.AwayScoreHt = dto.AwayScoreHt;
        entity.HomeScoreFt = dto.HomeScoreFt;
        entity.AwayScoreFt = dto.AwayScoreFt;
        entity.DataSource = dto.DataSource;
        entity.UpdatedAt = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified);
        await _db.SaveChangesAsync(ct);
        // Re-reading returns names for any newly assigned teams or matchday.
        return await GetByIdAsync(id, ct);
    }

    public async Task<bool> DeleteAsync(int id, CancellationToken ct = default)
    {
        var entity = await _db.Matches.FirstOrDefaultAsync(x => x.MatchId == id, ct);
        // Returns false for an unknown id and true once the removal is saved.
        if (entity is null) return false;
        _db.Matches.Remove(entity);
        await _db.SaveChangesAsync(ct);
        return true;
    }
}
