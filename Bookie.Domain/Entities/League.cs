/*
 * Plain data class for a league, holding its descriptive fields and the collection of seasons that
 * belong to it.
 */
namespace Bookie.Domain.Entities;

public class League
{
    public int LeagueId { get; set; }
    public string Name { get; set; } = null!;
    public string Country { get; set; } = null!;
    public short TierLevel { get; set; }
    public string CompetitionType { get; set; } = null!;
    public string Source { get; set; } = null!;
    public ICollection<Season> Seasons { get; set; } = [];
}
