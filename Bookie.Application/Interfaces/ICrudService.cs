/*
 * Declares the generic asynchronous contract for paged listing, lookup by key, create, update and
 * delete, which the season, team and player contract services all extend.
 */
using Bookie.Application.DTOs.Common;

namespace Bookie.Application.Interfaces
{
    /// <summary>
    /// The input types are contravariant through `in`; TRead stays invariant because it is returned
    /// inside Task.
    /// </summary>
    public interface ICrudService<TRead, in TCreate, in TUpdate, in TKey>
    {
        Task<PagedResult<TRead>> GetPagedAsync(PagedQuery query, CancellationToken ct = default);
        Task<TRead> GetByIdAsync(TKey id, CancellationToken ct = default);
        Task<TRead> CreateAsync(TCreate dto, CancellationToken ct = default);
        Task<TRead> UpdateAsync(TKey id, TUpdate dto, CancellationToken ct = default);
        Task<bool> DeleteAsync(TKey id, CancellationToken ct = default);
    }
}
