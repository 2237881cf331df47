/*
 * Declares two private row shapes used by the pre-match report service, both keyed by season,
 * match, team and kickoff time.
 */
using Bookie.Application.Interfaces;

namespace Bookie.Infrastructure.Services;

public partial class PreMatchReportService : IPreMatchReportService
{
    /// <summary>
    /// One team's statistics for one match; the counting stats may be null, but the card counts
    /// always hold a value.
    /// </summary>
    private readonly record struct SeasonStatRow(
        int SeasonId,
        int MatchId,
        int TeamId,
        DateTime KickoffAt,
        decimal? PossessionPct,
        short? ShotsTotal,
        short? ShotsOnTarget,
        short? Corners,
        short? Fouls,
        short? Offsides,
        short YellowCards,
        short RedCards);

    /// <summary>
    /// One goal with its scorer; the assist fields are nullable, so a goal can be recorded without
    /// an assist.
    /// </summary>
    private readonly record struct SeasonGoalRow(
        int SeasonId,
        int MatchId,
        int TeamId,
        DateTime KickoffAt,
        int PlayerId,
        string ScorerName,
        int? AssistPlayerId,
        string? AssistName);
}
