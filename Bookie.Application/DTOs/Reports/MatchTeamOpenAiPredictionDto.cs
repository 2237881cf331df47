namespace Bookie.Application.DTOs.Reports;

/// <summary>
/// Per-team OpenAI-authored prediction for one match, overlaid server-side from
/// <c>match_predictions</c> rows. Mirrors the shape of
/// <see cref="MatchTeamPredictionDto"/> so a client can render a side-by-side
/// "Model" / "AI" comparison by reading two parallel blocks, but the two are
/// sourced independently.
///
/// Only a handful of fields are surfaced here:
/// expected goals, shots on target, corners, fouls, yellow cards, red cards,
/// confidence and the model name.
/// </summary>
public class MatchTeamOpenAiPredictionDto
{
    /// <summary>
    /// Lacks PredictedShotsTotal and adds PredictedRedCards compared with MatchTeamPredictionDto,
    /// so a side-by-side view must handle fields present on one side only.
    /// </summary>
    public decimal? PredictedGoals { get; set; }

    public decimal? PredictedShotsOnTarget { get; set; }

    public decimal? PredictedCorners { get; set; }

    public decimal? PredictedFouls { get; set; }

    public decimal? PredictedYellowCards { get; set; }

    public decimal? PredictedRedCards { get; set; }

    /// <summary>
    /// Free-form confidence band the model reports (e.g. "low" / "medium" /
    /// "high").
    /// </summary>
    public string? Confidence { get; set; }

    /// <summary>
    /// Name of the model that produced the prediction (e.g. "gpt-4o").
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// There is no model training time here, unlike MatchTeamPredictionDto; this is the only
    /// timestamp.
    /// </summary>
    public DateTime PredictedAt { get; set; }
}
