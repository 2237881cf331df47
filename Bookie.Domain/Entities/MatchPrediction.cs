/*
 * Stores one team's predicted statistics for a match, each figure nullable, together with when the
 * model was trained and when the prediction was made.
 */
namespace Bookie.Domain.Entities;

public class MatchPrediction
{
    public int PredictionId { get; set; }
    public int MatchId { get; set; }
    public int TeamId { get; set; }
    public decimal? PredictedGoals { get; set; }
    public decimal? PredictedShotsTotal { get; set; }
    public decimal? PredictedShotsOnTarget { get; set; }
    public decimal? PredictedCorners { get; set; }
    public decimal? PredictedFouls { get; set; }
    public decimal? PredictedYellowCards { get; set; }
    public DateTime ModelTrainedAt { get; set; }
    /// <summary>
    /// Optional, like the HalfLifeDays field on LeagueModelParam.
    /// </summary>
    public int? HalfLifeDays { get; set; }
    public DateTime PredictedAt { get; set; }

    public Match Match { get; set; } = null!;
    public Team Team { get; set; } = null!;
}
