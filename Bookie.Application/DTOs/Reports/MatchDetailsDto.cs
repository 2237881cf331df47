/*
 * Groups everything shown for a single match. Every per-side part is a nullable object, so a match
 * lacking statistics or predictions still serialises with nulls there. The goal, card and penalty
 * lists start empty rather than null.
 */
namespace Bookie.Application.DTOs.Reports;

/// <summary>
/// One match: header, both sides' statistics and predictions, goals, cards and penalties.
/// </summary>
public class MatchDetailsDto
{
    public int MatchId { get; set; }
    public DateTime KickoffAt { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? Stadium { get; set; }
    public string? Referee { get; set; }
    public string LeagueName { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string SeasonName { get; set; } = string.Empty;
    public short MatchdayNumber { get; set; }

    public int HomeTeamId { get; set; }
    public string HomeTeamName { get; set; } = string.Empty;
    public int AwayTeamId { get; set; }
    public string AwayTeamName { get; set; } = string.Empty;

    public short? HomeScoreHt { get; set; }
    public short? AwayScoreHt { get; set; }
    public short? HomeScoreFt { get; set; }
    public short? AwayScoreFt { get; set; }

    /// <summary>
    /// Each side has its own statistics object, and either may be absent.
    /// </summary>
    public TeamMatchStatsDto? HomeStats { get; set; }
    public TeamMatchStatsDto? AwayStats { get; set; }
    public MatchTeamPredictionDto? HomePrediction { get; set; }
    public MatchTeamPredictionDto? AwayPrediction { get; set; }
    /// <summary>
    /// Each side has two kinds of prediction in separate properties, so one kind can be present
    /// without the other.
    /// </summary>
    public MatchTeamOpenAiPredictionDto? HomeOpenAiPrediction { get; set; }
    public MatchTeamOpenAiPredictionDto? AwayOpenAiPrediction { get; set; }

    public List<GoalDetailDto> Goals { get; set; } = new();
    public List<CardDetailDto> Cards { get; set; } = new();
    public List<PenaltyDetailDto> Penalties { get; set; } = new();
}

/// <summary>
/// One side's statistics row for a match.
/// </summary>
public class TeamMatchStatsDto
{
    /// <summary>
    /// Possession is a decimal percentage. Every other counter is a short, and only the yellow and
    /// red card counts are non-nullable, so they default to zero.
    /// </summary>
    public decimal? PossessionPct { get; set; }
    public short? ShotsTotal { get; set; }
    public short? ShotsOnTarget { get; set; }
    public short? Corners { get; set; }
    public short? Fouls { get; set; }
    public short? Offsides { get; set; }
    public short YellowCards { get; set; }
    public short RedCards { get; set; }
}
