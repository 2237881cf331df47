namespace Bookie.Application.DTOs.Predictions;

/// <summary>
/// A point estimate plus a low–high range for one match-level market
/// (cards, corners, fouls).
/// </summary>
public class MetricEstimateDto
{
    /// <summary>
    /// Plain doubles, not nullable, so an unset estimate and range all read as 0.
    /// </summary>
    public double Estimate { get; set; }

    public double Low { get; set; }

    public double High { get; set; }
}
