/*
 * Carries a player statistics report: profile fields, career counters, per-season goal and assist
 * rows, and a list of recent goals, each with its match.
 */
namespace Bookie.Application.DTOs.Stats;

/// <summary>
/// A player's career totals, season breakdown and latest goals.
/// </summary>
public class PlayerStatsDto
{
    public int PlayerId { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string? Nationality { get; set; }
    public string? PrimaryPosition { get; set; }
    public DateOnly? BirthDate { get; set; }
    public string? CurrentTeam { get; set; }

    /// <summary>
    /// The counters are plain ints, so a player with no goals or cards reports zeros rather than
    /// nulls.
    /// </summary>
    public int TotalGoals { get; set; }
    public int TotalAssists { get; set; }
    public int MatchesScored { get; set; }
    public int GoalsOpenPlay { get; set; }
    public int GoalsPenalty { get; set; }
    public int GoalsOwn { get; set; }
    public int YellowCards { get; set; }
    public int RedCards { get; set; }

    public List<PlayerSeasonStatDto> Seasons { get; set; } = new();
    /// <summary>
    /// Starts as an empty list, never null, so a client can loop over it without a null check.
    /// </summary>
    public List<PlayerGoalDto> RecentGoals { get; set; } = new();
}

public class PlayerSeasonStatDto
{
    public string SeasonName { get; set; } = string.Empty;
    public string LeagueName { get; set; } = string.Empty;
    public int Goals { get; set; }
    public int Assists { get; set; }
}

public class PlayerGoalDto
{
    public int MatchId { get; set; }
    public DateTime KickoffAt { get; set; }
    public string HomeTeamName { get; set; } = string.Empty;
    public string AwayTeamName { get; set; } = string.Empty;
    /// <summary>
    /// Minute and AddedTime are kept as two separate numbers rather than folded into one value.
    /// </summary>
    public short Minute { get; set; }
    public short AddedTime { get; set; }
    public string GoalType { get; set; } = string.Empty;
}
