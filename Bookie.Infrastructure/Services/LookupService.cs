/*
 * Serves id-and-label pairs for dropdowns from leagues, seasons, teams, players and matchdays
 * through the injected database context. Each method builds a no-tracking query, composes the
 * display name inside the query's LookupDto projection, sorts, and materializes the list with the
 * caller's cancellation token. The methods share only the context and never call one another, so
 * call order does not matter.
 */
using Bookie.Application.DTOs.Common;
using Bookie.Application.Interfaces;
using Bookie.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Services;

/// <summary>Lightweight dropdown data — not cached (small tables, changes rarely, cheap query).</summary>
public class LookupService : ILookupService
{
    private readonly BookieDbContext _db;
    public LookupService(BookieDbContext db) => _db = db;

    /// <summary>
    /// The label joins name and country, so a league named "Premier" in "England" becomes "Premier
    /// (England)", keeping same-named leagues apart.
    /// </summary>
    public async Task<IReadOnlyList<LookupDto>> LeaguesAsync(CancellationToken ct = default)
        => await _db.Leagues.AsNoTracking().OrderBy(x => x.Name)
            .Select(x => new LookupDto { Id = x.LeagueId, Name = x.Name + " (" + x.Country + ")" })
            .ToListAsync(ct);

    public async Task<IReadOnlyList<LookupDto>> SeasonsAsync(int? leagueId = null, CancellationToken ct = default)
    {
        IQueryable<Domain.Entities.Season> query = _db.Seasons.AsNoTracking();
        // With a null leagueId the filter is skipped and seasons of every league come back, newest
        // StartDate first.
        if (leagueId is int lid)
            query = query.Where(x => x.LeagueId == lid);
        return await query.OrderByDescending(x => x.StartDate)
            .Select(x => new LookupDto { Id = x.SeasonId, Name = x.League.Name + " " + x.Name })
            .ToListAsync(ct);
    }

    /// <summary>
    /// When seasonId is given, leagueId is ignored; when neither is given, every team is returned.
    /// </summary>
    public async Task<IReadOnlyList<LookupDto>> TeamsAsync(int? leagueId = null, int? seasonId = null, CancellationToken ct = default)
    {
        // When scoping to a season, join via TeamSeasons.
        if (seasonId is int sid)
        {
            return await _db.TeamSeasons.AsNoTracking()
                .Where(ts => ts.SeasonId == sid)
                .Select(ts => new LookupDto { Id = ts.Team.TeamId, Name = ts.Team.Name })
                .Distinct()
                .OrderBy(x => x.Name)
                .ToListAsync(ct);
        }

        // A team that played three seasons of this league has three TeamSeasons rows, and Distinct
        // collapses them into one entry.
        if (leagueId is int lid)
        {
            // Teams that have participated in any season of this league.
            return await _db.TeamSeasons.AsNoTracking()
                .Where(ts => ts.Season.LeagueId == lid)
                .Select(ts => new LookupDto { Id = ts.Team.TeamId, Name = ts.Team.Name })
                .Distinct()
                .OrderBy(x => x.Name)
                .ToListAsync(ct);
        }

        return await _db.Teams.AsNoTracking().OrderBy(x => x.Name)
            .Select(x => new LookupDto { Id = x.TeamId, Name = x.Name })
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<LookupDto>> PlayersAsync(CancellationToken ct = default)
        => await _db.Players.AsNoTracking().OrderBy(x => x.FullName)
            .Select(x => new LookupDto { Id = x.PlayerId, Name = x.FullName })
            .ToListAsync(ct);

    /// <summary>
    /// Ordering follows the label's parts, so league "L", season "S" and number 5 give "L S - Round
    /// 5".
    /// </summary>
    public async Task<IReadOnlyList<LookupDto>> MatchdaysAsync(CancellationToken ct = default)
        => await _db.Matchdays.AsNoTracking()
            .OrderBy(x => x.Season.League.Name).ThenBy(x => x.Season.Name).ThenBy(x => x.Number)
            .Select(x => new LookupDto { Id = x.MatchdayId, Name = x.Season.League.Name + " " + x.Season.Name + " - Round " + x.Number })
            .ToListAsync(ct);
}
