/*
 * Stores one team's generated forecast for a match: each statistic has a point value and a low and
 * high bound, plus a confidence label, optional reasoning, the model name and the prediction time.
 */
namespace Bookie.Domain.Entities;

public class MatchPredictionOpenAi
{
    public int PredictionId { get; set; }
    public int MatchId { get; set; }
    public int TeamId { get; set; }
    /// <summary>
    /// All figures and bounds are nullable, so a missing value or range is stored as null.
    /// </summary>
    public decimal? PredictedGoals { get; set; }
    public decimal? GoalsLow { get; set; }
    public decimal? GoalsHigh { get; set; }
    public decimal? PredictedShotsOnTarget { get; set; }
    public decimal? ShotsOnTargetLow { get; set; }
    public decimal? ShotsOnTargetHigh { get; set; }
    public decimal? PredictedCorners { get; set; }
    public decimal? CornersLow { get; set; }
    public decimal? CornersHigh { get; set; }
    public decimal? PredictedFouls { get; set; }
    public decimal? FoulsLow { get; set; }
    public decimal? FoulsHigh { get; set; }
    public decimal? PredictedYellowCards { get; set; }
    public decimal? YellowCardsLow { get; set; }
    public decimal? YellowCardsHigh { get; set; }
    /// <summary>
    /// Red cards appear here, though MatchPrediction has no red card field.
    /// </summary>
    public decimal? PredictedRedCards { get; set; }
    public decimal? RedCardsLow { get; set; }
    public decimal? RedCardsHigh { get; set; }
    public string Confidence { get; set; } = null!;
    public string? Reasoning { get; set; }
    public string Model { get; set; } = null!;
    public DateTime PredictedAt { get; set; }

    public Match Match { get; set; } = null!;
    public Team Team { get; set; } = null!;
}
