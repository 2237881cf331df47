/*
 * Groups the matches of one numbered round within a season, with optional start and end dates.
 */
namespace Bookie.Domain.Entities;

public class Matchday
{
    public int MatchdayId { get; set; }
    public int SeasonId { get; set; }
    public short Number { get; set; }
    public DateOnly? DateFrom { get; set; }
    public DateOnly? DateTo { get; set; }

    public Season Season { get; set; } = null!;
    public ICollection<Match> Matches { get; set; } = [];
}
