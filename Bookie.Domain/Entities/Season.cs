/*
 * Season entity tied to exactly one league through LeagueId and its League navigation.
 */
namespace Bookie.Domain.Entities;

public class Season
{
    public int SeasonId { get; set; }
    public int LeagueId { get; set; }
    public string Name { get; set; } = null!;
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }

    public League League { get; set; } = null!;
}
