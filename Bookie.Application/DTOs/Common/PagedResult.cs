namespace Bookie.Application.DTOs.Common;

public class PagedResult<T>
{
    public List<T> Items { get; set; } = new();
    /// <summary>
    /// Every row that matched, not only this page.
    /// </summary>
    public int TotalCount { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
}
