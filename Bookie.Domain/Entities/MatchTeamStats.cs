/*
 * Holds one team's box-score statistics for one match.
 */
namespace Bookie.Domain.Entities;

public class MatchTeamStats
{
    public int MatchTeamStatsId { get; set; }
    public int MatchId { get; set; }
    public int TeamId { get; set; }
    public decimal? PossessionPct { get; set; }
    public short? ShotsTotal { get; set; }
    public short? ShotsOnTarget { get; set; }
    public short? Corners { get; set; }
    public short? Fouls { get; set; }
    public short? Offsides { get; set; }
    /// <summary>
    /// Card counts are non-nullable and start at zero, while the other statistics stay null when
    /// not recorded.
    /// </summary>
    public short YellowCards { get; set; }
    public short RedCards { get; set; }

    public Match Match { get; set; } = null!;
    public Team Team { get; set; } = null!;
}
