/*
 * Describes one fixture: the matchday it falls in, both sides by id and navigation, kickoff,
 * status and scores, plus child collections for team stats, goals, cards and penalties.
 */
namespace Bookie.Domain.Entities;

public class Match
{
    public int MatchId { get; set; }
    public int MatchdayId { get; set; }
    public int HomeTeamId { get; set; }
    public int AwayTeamId { get; set; }
    public DateTime KickoffAt { get; set; }
    public string? Stadium { get; set; }
    public string? Referee { get; set; }
    public string Status { get; set; } = null!;
    /// <summary>
    /// Half-time and full-time scores are nullable, so a match with no recorded result keeps them
    /// null.
    /// </summary>
    public short? HomeScoreHt { get; set; }
    public short? AwayScoreHt { get; set; }
    public short? HomeScoreFt { get; set; }
    public short? AwayScoreFt { get; set; }
    public string DataSource { get; set; } = null!;
    public DateTime? UpdatedAt { get; set; }

    public Matchday Matchday { get; set; } = null!;
    public Team HomeTeam { get; set; } = null!;
    public Team AwayTeam { get; set; } = null!;
    public ICollection<MatchTeamStats> TeamStats { get; set; } = [];
    public ICollection<MatchGoal> Goals { get; set; } = [];
    public ICollection<MatchCard> Cards { get; set; } = [];
    public ICollection<MatchPenalty> Penalties { get; set; } = [];
}
