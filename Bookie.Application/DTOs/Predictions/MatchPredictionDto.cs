namespace Bookie.Application.DTOs.Predictions;

/// <summary>
/// One match's prediction as the model returns it; property names map onto the snake_case
/// json_schema that PredictionService sends (match_id, home_team, away_team, league, home, away,
/// reasoning, confidence, flags). Country, KickoffAt and Model are filled in from the database and
/// the settings.
/// </summary>
public class MatchPredictionDto
{
    public int MatchId { get; set; }
    public string HomeTeam { get; set; } = string.Empty;
    public string AwayTeam { get; set; } = string.Empty;
    public string League { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public DateTime KickoffAt { get; set; }

    public TeamPredictionDto Home { get; set; } = new();
    public TeamPredictionDto Away { get; set; } = new();

    public string? Reasoning { get; set; }
    public string Confidence { get; set; } = string.Empty;
    public List<string> Flags { get; set; } = new();
    public string Model { get; set; } = string.Empty;
}

/// <summary>
/// One side's estimates, each with a low-high range.
/// </summary>
public class TeamPredictionDto
{
    public MetricEstimateDto Goals { get; set; } = new();
    public MetricEstimateDto ShotsOnTarget { get; set; } = new();
    public MetricEstimateDto Corners { get; set; } = new();
    public MetricEstimateDto Fouls { get; set; } = new();
    public MetricEstimateDto YellowCards { get; set; } = new();
    public MetricEstimateDto RedCards { get; set; } = new();
}
