namespace Bookie.Application.DTOs.Common;

/// <summary>
/// Paging, search and sort for a list, bound from the query string. Page is 1-based. Column
/// filters bind as filters[name]=value and are read through <see cref="Filter"/>.
/// </summary>
public class PagedQuery
{
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    public string? Search { get; set; }
    public string? SortBy { get; set; }
    public bool SortDesc { get; set; }
    public Dictionary<string, string> Filters { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The filter's value, or null when it is absent or blank.
    /// </summary>
    public string? Filter(string name)
        => Filters.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value) ? value : null;
}
