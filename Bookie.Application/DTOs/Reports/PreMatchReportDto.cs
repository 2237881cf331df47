namespace Bookie.Application.DTOs.Reports;

/// <summary>
/// Day's pre-match report. Matches are grouped by (league, season) inside each
/// <see cref="LeagueGroupDto"/> so cup matches that reference earlier seasons
/// (qualifier rounds, playoffs) don't get buried in a flat list.
/// </summary>
public class PreMatchReportDto
{
    public DateOnly Date { get; set; }

    public int MatchCount { get; set; }

    /// <summary>
    /// Width of the seasons back window that TeamReportDto.HasHistory is judged against.
    /// </summary>
    public int SeasonsBack { get; set; }

    /// <summary>
    /// Starts as an empty list, never null on a new report; the same holds for Matches, Form,
    /// TopScorers and ExtraOdds.
    /// </summary>
    public List<LeagueGroupDto> Groups { get; set; } = new();
}

/// <summary>
/// Matches grouped by their league and season so cup qualifiers and standalone
/// fixtures from a previous season sit under their proper competition header
/// instead of being lost in a flat list.
/// </summary>
public class LeagueGroupDto
{
    public int LeagueId { get; set; }

    public string LeagueName { get; set; } = string.Empty;

    public string? Country { get; set; }

    public int SeasonId { get; set; }

    public string? SeasonName { get; set; }

    public List<MatchReportDto> Matches { get; set; } = new();

    public LeagueModelParamDto? ModelParams { get; set; }
}

/// <summary>
/// Single match within the daily pre-match report. Core always present;
/// venue/score are null when Sportmonks hasn't filled them yet (especially for
/// matches that reference older seasons via the bulk endpoint).
/// </summary>
public class MatchReportDto
{
    public int MatchId { get; set; }
    public DateTime KickoffAt { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? Stadium { get; set; }
    public string? Referee { get; set; }

    public int HomeTeamId { get; set; }
    public string HomeTeamName { get; set; } = string.Empty;
    public int AwayTeamId { get; set; }
    public string AwayTeamName { get; set; } = string.Empty;

    public short? HomeScoreHt { get; set; }
    public short? AwayScoreHt { get; set; }
    public short? HomeScoreFt { get; set; }
    public short? AwayScoreFt { get; set; }

    /// <summary>
    /// Only the full-time scores count, and both must be set; half-time scores alone leave this
    /// false.
    /// </summary>
    public bool HasScore => HomeScoreFt != null && AwayScoreFt != null;

    /// <summary>
    /// Empty until filled, so an empty list does not by itself mean no history.
    /// </summary>
    public List<string> SeasonsIncluded { get; set; } = new();

    /// <summary>
    /// Home and Away always hold an instance, so check HasHistory rather than null to see whether a
    /// side has data.
    /// </summary>
    public TeamReportDto Home { get; set; } = new();
    public TeamReportDto Away { get; set; } = new();

    public MatchOddsSummaryDto? Odds { get; set; }

    public List<MatchExtraOddsDto> ExtraOdds { get; set; } = new();
}

/// <summary>
/// Per-team analytics. HasHistory=false means Sportmonks had no statistics rows
/// for the (team, league) pair within the seasons back window.
/// </summary>
public class TeamReportDto
{
    public int TeamId { get; set; }
    public string TeamName { get; set; } = string.Empty;
    public int MatchesPlayed { get; set; }

    public bool HasHistory { get; set; }

    public GoalsForAgainstDto? GoalsForAgainst { get; set; }
    public SeasonAveragesDto? SeasonAverages { get; set; }
    public List<FormResultDto> Form { get; set; } = new();
    public List<TopScorerDto> TopScorers { get; set; } = new();

    public MatchTeamPredictionDto? Prediction { get; set; }
    public MatchTeamOpenAiPredictionDto? OpenAiPrediction { get; set; }
    public MatchTeamActualDto? Actual { get; set; }
    public TeamStrengthDto? Strength { get; set; }

    /// <summary>
    /// The Odds API team name for this team (<c>teams.odds_api_name</c>);
    /// null when not yet paired.
    /// </summary>
    public string? OddsApiName { get; set; }
}

/// <summary>
/// Actual stats the team produced in a match, pulled from match_statistics rows.
/// Goals come from match_score (participant + 'ft' + 'goals'): the stat-type
/// catalog has no goals type and Sportmonks does not surface one in match_statistics,
/// so match_score is the only source. All stat fields are null when the team has no
/// statistics row (no telemetry available, or the match is not completed yet).
/// </summary>
public class MatchTeamActualDto
{
    public int? Goals { get; set; }

    public short? ShotsTotal { get; set; }
    public short? ShotsOnTarget { get; set; }
    public short? Corners { get; set; }
    public short? Fouls { get; set; }
    /// <summary>
    /// Card counts are non-nullable, so a team with no statistics row still reports 0 here, not
    /// null.
    /// </summary>
    public short YellowCards { get; set; }
    public short RedCards { get; set; }

    /// <summary>
    /// Only the four nullable stats decide this; Goals come from match_score and cards default to
    /// 0, so neither can signal a statistics row.
    /// </summary>
    public bool HasData => ShotsTotal != null || ShotsOnTarget != null || Corners != null || Fouls != null;
}

public class FormResultDto
{
    /// <summary>
    /// Stays "-" until a result is assigned.
    /// </summary>
    public string Result { get; set; } = "-";
    public int MatchId { get; set; }
    public DateTime KickoffAt { get; set; }
    public string OpponentName { get; set; } = string.Empty;
    public bool IsHome { get; set; }
    public int GoalsFor { get; set; }
    public int GoalsAgainst { get; set; }
}

public class GoalsForAgainstDto
{
    public int MatchesPlayed { get; set; }
    public decimal? AvgGoalsFor { get; set; }
    public decimal? AvgGoalsAgainst { get; set; }

    /// <summary>
    /// Depends only on the count; the two averages are nullable and are not checked here.
    /// </summary>
    public bool HasData => MatchesPlayed > 0;
}

/// <summary>
/// Season averages. <see cref="HasData"/> is true only when at least
/// one of the stats had a non-null value — seasons where Sportmonks only entered score
/// data (so ball_possession / total_shots / etc. are all null) don't surface "—" tiles.
/// </summary>
public class SeasonAveragesDto
{
    public int MatchesPlayed { get; set; }

    public decimal? Possession { get; set; }
    public decimal? ShotsTotal { get; set; }
    public decimal? ShotsOnTarget { get; set; }
    public decimal? Corners { get; set; }
    public decimal? Fouls { get; set; }
    public decimal? Offsides { get; set; }
    public decimal? YellowCards { get; set; }
    public decimal? RedCards { get; set; }

    /// <summary>
    /// Any single non-null stat is enough; MatchesPlayed is not consulted.
    /// </summary>
    public bool HasData =>
        Possession is not null ||
        ShotsTotal is not null ||
        ShotsOnTarget is not null ||
        Corners is not null ||
        Fouls is not null ||
        Offsides is not null ||
        YellowCards is not null ||
        RedCards is not null;
}

public class TopScorerDto
{
    public string PlayerName { get; set; } = string.Empty;
    public int Goals { get; set; }
    public int Assists { get; set; }
}

public class LeagueModelParamDto
{
    public decimal HomeAdvantage { get; set; }
    public decimal Rho { get; set; }
    public decimal? AvgHomeGoals { get; set; }
    public decimal? AvgAwayGoals { get; set; }
    public int MatchesUsed { get; set; }
    public int? HalfLifeDays { get; set; }
    public DateTime TrainedAt { get; set; }
}

public class TeamStrengthDto
{
    public decimal LogAttack { get; set; }
    public decimal LogDefense { get; set; }
    public decimal AttackFactor { get; set; }
    public decimal DefenseFactor { get; set; }
    public int MatchesUsed { get; set; }
    public DateTime TrainedAt { get; set; }
}

public class MatchOddsSummaryDto
{
    public int BookmakerCount { get; set; }
    public decimal AvgHomeOdds { get; set; }
    public decimal AvgDrawOdds { get; set; }
    public decimal AvgAwayOdds { get; set; }
    public decimal HomeImplied { get; set; }
    public decimal DrawImplied { get; set; }
    public decimal AwayImplied { get; set; }

    /// <summary>
    /// Average of the Over/Under goal-total line across bookmakers, or null if
    /// no totals row exists for this match.
    /// </summary>
    public decimal? AvgTotalLine { get; set; }
    /// <summary>
    /// Totals fields are nullable while the 1X2 averages are not, since a match can have 1X2 rows
    /// without a totals row.
    /// </summary>
    public decimal? AvgOverOdds { get; set; }
    public decimal? AvgUnderOdds { get; set; }
    public decimal? OverImplied { get; set; }
    public decimal? UnderImplied { get; set; }
    /// <summary>
    /// Counted apart from BookmakerCount because the totals averages come from their own set of
    /// rows.
    /// </summary>
    public int TotalsBookmakerCount { get; set; }

    public DateTime LatestFetchedAt { get; set; }
}

public class MatchExtraOddsDto
{
    public string Market { get; set; } = string.Empty;
    public string Bookmaker { get; set; } = string.Empty;
    public decimal Line { get; set; }
    public decimal OverOdds { get; set; }
    public decimal UnderOdds { get; set; }
    public DateTime FetchedAt { get; set; }
}
