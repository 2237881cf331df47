namespace Bookie.Application.DTOs.Reports;

/// <summary>
/// Per-team model prediction for one match, together with when the underlying
/// model was trained and the half-life it was trained with.
/// </summary>
public class MatchTeamPredictionDto
{
    public decimal? PredictedGoals { get; set; }

    public decimal? PredictedShotsTotal { get; set; }

    public decimal? PredictedShotsOnTarget { get; set; }

    public decimal? PredictedCorners { get; set; }

    public decimal? PredictedFouls { get; set; }

    public decimal? PredictedYellowCards { get; set; }

    /// <summary>
    /// Training time of the model, kept apart from PredictedAt, which is when this prediction was
    /// made.
    /// </summary>
    public DateTime ModelTrainedAt { get; set; }

    public int? HalfLifeDays { get; set; }

    public DateTime PredictedAt { get; set; }
}
