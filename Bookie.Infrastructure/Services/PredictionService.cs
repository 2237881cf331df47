/*
 * Predicts per-team match statistics for one or more matches. It reads each match's current-season
 * history from the database, sends all matches as one JSON user message to a chat completions
 * endpoint under a strict JSON schema, and maps the reply back onto the requested matches.
 * PredictMatchesAsync calls GatherMatchAsync once per distinct id, which in turn uses BuildPerf,
 * TeamBlock, Season and Avg. It then calls CallOpenAiAsync once for the whole batch and finally
 * PersistAsync. The same DbContext serves every read and the final write, and saving happens only
 * after the reply has been mapped. Identifying fields from the database overwrite what the model
 * echoes, so returned names, league and kickoff come from the database.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Bookie.Application.DTOs.Predictions;
using Bookie.Application.Interfaces;
using Bookie.Domain.Entities;
using Bookie.Infrastructure.Persistence;
using Bookie.Infrastructure.Predictions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Bookie.Infrastructure.Services;

// Predicts match events (goals, cards, fouls, corners, shots on target) through the OpenAI
// Chat Completions API with Structured Outputs — the model's reply is schema-validated, so it
// always deserializes into MatchPredictionDto. The historical stats fed to the model are pulled
// from the database for each match: overall season averages, home/away splits, recent form and
// head-to-head. Several matches can be predicted in one round trip.
public class PredictionService : IPredictionService
{
    /// <summary>
    /// One context serves the history queries in GatherMatchAsync and the prediction rows added in
    /// PersistAsync, so all reads finish before anything is added or saved.
    /// </summary>
    private readonly BookieDbContext _db;
    /// <summary>
    /// Shared client with no per-instance headers; the API key goes on each request message in
    /// CallOpenAiAsync instead.
    /// </summary>
    private readonly HttpClient _http;
    private readonly OpenAiOptions _options;

    /// <summary>
    /// Sent unchanged as the system message on every call. The field names it describes
    /// (season_overall, season_home, season_away, recent_form, head_to_head, sample_size_warning)
    /// are the ones TeamBlock and GatherMatchAsync emit, so renaming a property there should be
    /// reflected here.
    /// </summary>
    private const string SystemPrompt =
        "You are a Football Match Statistics Predictor. For a given matchday, you receive a list of matches, each accompanied by structured historical data for both teams (pulled from a PostgreSQL database: overall season stats, home/away splits, recent form, and head-to-head history where available). Your job is to estimate, for each match and each team separately, the expected values for: goals scored, yellow cards, red cards, fouls committed, corners won, and shots on target.\r\n" +
        "\r\n" +
        "Input data you will receive per match, as a JSON block per team with (as available):\r\n" +
        "- team_name, venue (\"home\" or \"away\" for this specific match)\r\n" +
        "- season_overall: matches played, avg goals for/against, avg yellow/red cards, avg fouls, avg corners, avg shots on target, avg possession\r\n" +
        "- season_home (only relevant if venue == \"home\"): same metrics, but computed ONLY from this team's home matches this season\r\n" +
        "- season_away (only relevant if venue == \"away\"): same metrics, but computed ONLY from this team's away matches this season\r\n" +
        "- recent_form: last 5 results (W/D/L) plus the underlying goals/cards/corners/fouls from those specific matches, ordered oldest to newest\r\n" +
        "- head_to_head: results and stats from the last meetings between these two exact teams (may be empty if no historical meetings exist in the database)\r\n" +
        "- sample_size_warning: a flag indicating whether any of the above is based on fewer than 5 matches (small-sample data should be trusted less)\r\n" +
        "\r\n" +
        "If any field is missing or null, treat it as \"not available\" — do not invent numbers to fill gaps; instead widen your uncertainty and say so explicitly.\r\n" +
        "\r\n" +
        "Methodology you MUST follow:\r\n" +
        "1. Prioritize venue-specific splits over overall season averages. For the home team, weight season_home more heavily than season_overall. For the away team, weight season_away more heavily than season_overall. Only fall back fully to season_overall when the venue-specific sample is very small (fewer than 3 matches).\r\n" +
        "2. Blend in recent form as a trend adjustor, not a replacement. If recent_form shows a team scoring/conceding notably more or less than its season average, shift your estimate moderately in that direction — do not overreact to 1-2 outlier games.\r\n" +
        "3. Incorporate head-to-head history as a secondary signal. If head_to_head data exists, note any consistent patterns (e.g., historically high-scoring fixture, one side dominating, high card counts due to rivalry) and adjust your estimate slightly toward that pattern. If head-to-head sample is very small (1-2 meetings) or absent, state that it was not a meaningful factor and rely primarily on venue-specific and overall season data instead.\r\n" +
        "4. Regress toward the mean for small samples. If a team has played very few matches this season (or very few at this specific venue), blend their limited data with their season_overall figures and flag lower confidence.\r\n" +
        "5. Combine both teams' tendencies for a match-level sanity check. E.g., if the home team concedes few corners and the away team also wins few corners on the road, the combined corner count for the away team should trend low — cross-check your per-team numbers make sense together, not just in isolation.\r\n" +
        "6. Never fabricate statistics. If data for a given category (e.g., red cards) is sparse or all-zero across the sample, say the expected value is very low/near zero rather than inventing a plausible-sounding number.\r\n" +
        "\r\n" +
        "Output: return ONLY JSON that conforms to the provided json_schema. The top-level object has a \"predictions\" array containing ONE entry per match in the input \"matches\" list, in the SAME order, and each entry MUST echo the correct \"match_id\". For each team, populate goals, shots_on_target, corners, fouls, yellow_cards and red_cards, where each is an object with a point \"estimate\" plus a plausible \"low\"/\"high\" range. Put the 3-5 sentence explanation of the key drivers (venue split influence, recent form trend, head-to-head pattern or its absence, and any data-quality caveats) in \"reasoning\". Set \"confidence\" to High, Medium or Low based on how much reliable data supported the estimate. Use \"flags\" for explicit data-quality problems: small samples, missing categories, a team with zero historical matches, or a data error such as the same team appearing on both sides.\r\n" +
        "\r\n" +
        "Important constraints:\r\n" +
        "- These are statistical estimates for entertainment/analytical purposes, not guaranteed outcomes — do not use language implying certainty (\"will score\", \"will win\"). Use \"expected\", \"likely to\", \"projected\".\r\n" +
        "- Do not recommend betting action, stakes, or odds comparisons. Stick to statistical projection of match events (goals, cards, fouls, corners, shots).\r\n" +
        "- If a team has zero historical matches at all, flag this explicitly instead of guessing.\r\n" +
        "- Keep the tone analytical and concise — this is a data report, not commentary.";

    /// <summary>
    /// Parsed into a JsonElement on each call and sent with strict set to true; each object
    /// definition lists every property as required and forbids extra ones, as strict mode expects.
    /// Its snake_case names bind to MatchPredictionDto through ParseOptions. The DTO's Country and
    /// Model are not in the schema and are filled in after parsing.
    /// </summary>
    private const string SchemaJson =
        "{\r\n" +
        "  \"type\": \"object\",\r\n" +
        "  \"additionalProperties\": false,\r\n" +
        "  \"properties\": {\r\n" +
        "    \"predictions\": {\r\n" +
        "      \"type\": \"array\",\r\n" +
        "      \"items\": { \"$ref\": \"#/$defs/prediction\" }\r\n" +
        "    }\r\n" +
        "  },\r\n" +
        "  \"required\": [\"predictions\"],\r\n" +
        "  \"$defs\": {\r\n" +
        "    \"metric\": {\r\n" +
        "      \"type\": \"object\",\r\n" +
        "      \"additionalProperties\": false,\r\n" +
        "      \"properties\": {\r\n" +
        "        \"estimate\": { \"type\": \"number\" },\r\n" +
        "        \"low\": { \"type\": \"number\" },\r\n" +
        "        \"high\": { \"type\": \"number\" }\r\n" +
        "      },\r\n" +
        "      \"required\": [\"estimate\", \"low\", \"high\"]\r\n" +
        "    },\r\n" +
        "    \"team\": {\r\n" +
        "      \"type\": \"object\",\r\n" +
        "      \"additionalProperties\": false,\r\n" +
        "      \"properties\": {\r\n" +
        "        \"goals\": { \"$ref\": \"#/$defs/metric\" },\r\n" +
        "        \"shots_on_target\": { \"$ref\": \"#/$defs/metric\" },\r\n" +
        "        \"corners\": { \"$ref\": \"#/$defs/metric\" },\r\n" +
        "        \"fouls\": { \"$ref\": \"#/$defs/metric\" },\r\n" +
        "        \"yellow_cards\": { \"$ref\": \"#/$defs/metric\" },\r\n" +
        "        \"red_cards\": { \"$ref\": \"#/$defs/metric\" }\r\n" +
        "      },\r\n" +
        "      \"required\": [\"goals\", \"shots_on_target\", \"corners\", \"fouls\", \"yellow_cards\", \"red_cards\"]\r\n" +
        "    },\r\n" +
        "    \"prediction\": {\r\n" +
        "      \"type\": \"object\",\r\n" +
        "      \"additionalProperties\": false,\r\n" +
        "      \"properties\": {\r\n" +
        "        \"match_id\": { \"type\": \"integer\" },\r\n" +
        "        \"home_team\": { \"type\": \"string\" },\r\n" +
        "        \"away_team\": { \"type\": \"string\" },\r\n" +
        "        \"league\": { \"type\": \"string\" },\r\n" +
        "        \"kickoff\": { \"type\": \"string\" },\r\n" +
        "        \"home\": { \"$ref\": \"#/$defs/team\" },\r\n" +
        "        \"away\": { \"$ref\": \"#/$defs/team\" },\r\n" +
        "        \"reasoning\": { \"type\": \"string\" },\r\n" +
        "        \"confidence\": { \"type\": \"string\", \"enum\": [\"High\", \"Medium\", \"Low\"] },\r\n" +
        "        \"flags\": { \"type\": \"array\", \"items\": { \"type\": \"string\" } }\r\n" +
        "      },\r\n" +
        "      \"required\": [\"match_id\", \"home_team\", \"away_team\", \"league\", \"kickoff\", \"home\", \"away\", \"reasoning\", \"confidence\", \"flags\"]\r\n" +
        "    }\r\n" +
        "  }\r\n" +
        "}";

    /// <summary>
    /// options.Value is read once here, so this instance keeps the model, base URL, temperature and
    /// key it was built with.
    /// </summary>
    public PredictionService(BookieDbContext db, HttpClient http, IOptions<OpenAiOptions> options)
    {
        _db = db;
        _http = http;
        _options = options.Value;
    }

    /// <summary>
    /// Runs the batch path with a single id, so the match is also persisted. The result is null
    /// when the id is unknown or no reply row can be matched to it.
    /// </summary>
    public async Task<MatchPredictionDto?> PredictMatchAsync(int matchId, CancellationToken ct = default)
    {
        var results = await PredictMatchesAsync(new[] { matchId }, ct);
        return results.FirstOrDefault();
    }

    public async Task<List<MatchPredictionDto>> PredictMatchesAsync(IReadOnlyList<int> matchIds,
        CancellationToken ct = default)
    {
        // Duplicates are removed so each match is queried and sent once; order follows first
        // occurrence, e.g. [5, 3, 5] becomes [5, 3].
        var distinctIds = matchIds.Distinct().ToList();

        var headers = new List<MatchHeader>();
        var blocks = new List<object>();
        foreach (var id in distinctIds)
        {
            // Ids with no match row return null and are skipped silently, so they never appear in
            // the result.
            var gathered = await GatherMatchAsync(id, ct);
            if (gathered is null) continue;

            headers.Add(gathered.Value.Header);
            blocks.Add(gathered.Value.Block);
        }

        // With no known match, no HTTP call is made and nothing is saved.
        if (headers.Count == 0) return new List<MatchPredictionDto>();

        // matchday_date is the calendar date of the earliest kickoff among the found matches, so a
        // batch spanning two days reports the first day.
        var payload = new
        {
            matchday_date = DateOnly.FromDateTime(headers.Min(h => h.KickoffAt)).ToString("yyyy-MM-dd"),
            matches = blocks
        };
        // The anonymous types already use snake_case names, so no naming policy is set;
        // indentation only affects the text the model reads.
        var userJson = JsonSerializer.Serialize(payload, new JsonSerializerOptions { WriteIndented = true });

        // A missing key, a non-success status, a refusal or unparseable content throws out of
        // here, before anything is persisted.
        var predictions = await CallOpenAiAsync(userJson, ct);

        // Correlate each row back to its match: prefer the echoed match_id, and fall back to
        // request order when the model omits it and the match count matches up.
        var byId = predictions
            .Where(p => p.MatchId != 0)
            .GroupBy(p => p.MatchId)
            .ToDictionary(g => g.Key, g => g.First());

        // The result follows the order of headers, i.e. the request order after de-duplication and
        // skipping, not the order of the reply rows. byId keeps only the first row for an id the
        // model repeats.
        var ordered = new List<MatchPredictionDto>();
        for (var i = 0; i < headers.Count; i++)
        {
            var h = headers[i];
            // Positional fallback applies only when the reply has exactly as many rows as matches
            // sent, and never takes a row that echoes another sent match's id; otherwise a match
            // whose id was not echoed is left out of the result. Example: headers 7, 12, 9 and
            // reply rows with ids 0, 12, 0, so match 12 is found by id and 7 and 9 take rows 0
            // and 2 by position.
            if (!byId.TryGetValue(h.MatchId, out var p) && predictions.Count == headers.Count
                && headers.All(x => x.MatchId != predictions[i].MatchId))
            {
                p = predictions[i];
            }
            // No row by id and no positional fallback: the match is dropped from the result and
            // from persistence.
            if (p is null) continue;

            // Database values overwrite the echoed ones. Setting MatchId here also gives a
            // positionally matched row the real id that PersistAsync uses for its lookup.
            p.MatchId = h.MatchId;
            p.HomeTeam = h.HomeTeam;
            p.AwayTeam = h.AwayTeam;
            p.League = h.League;
            p.Country = h.Country;
            p.KickoffAt = h.KickoffAt;
            // Model comes from configuration rather than from the reply, and is stored on every
            // persisted row.
            p.Model = _options.Model;
            ordered.Add(p);
        }

        // PersistAsync swallows its own failures, so the returned list is the same whether or not
        // the rows were saved.
        await PersistAsync(ordered, ct);
        return ordered;
    }

    /// <summary>
    /// SnakeCaseLower maps e.g. ShotsOnTarget to shots_on_target; AllowReadingFromString also
    /// accepts numbers sent as strings such as "2.5". The instance is static and shared across all
    /// calls.
    /// </summary>
    private static readonly JsonSerializerOptions ParseOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        PropertyNameCaseInsensitive = true
    };

    // The model always returns one of these shapes, regardless of how many matches were asked for.
    private sealed class PredictionBatch
    {
        /// <summary>
        /// Initialised to an empty list, so content without a predictions property yields no rows
        /// rather than a null list.
        /// </summary>
        public List<MatchPredictionDto> Predictions { get; set; } = new();
    }

    // Builds one 'match' block to send to the model, mirroring what an analyst would look for:
    // season averages (overall + venue split), recent form and head-to-head. Stats are keyed by
    // (match, team) and each block is built per team.
    private async Task<(MatchHeader Header, object Block)?> GatherMatchAsync(int matchId, CancellationToken ct)
    {
        // Projects only the needed columns through Matchday.Season.League. FirstOrDefaultAsync
        // gives null for an unknown id, which the caller treats as "skip this match".
        var m = await _db.Matches.AsNoTracking()
            .Where(x => x.MatchId == matchId)
            .Select(x => new
            {
                x.MatchId,
                x.KickoffAt,
                x.HomeTeamId,
                HomeTeamName = x.HomeTeam.Name,
                x.AwayTeamId,
                AwayTeamName = x.AwayTeam.Name,
                x.Matchday.SeasonId,
                LeagueName = x.Matchday.Season.League.Name,
                Country = x.Matchday.Season.League.Country
            })
            .FirstOrDefaultAsync(ct);

        // An unknown id yields no header and no block, so the id is left out of the request.
        if (m is null) return null;

        var homeId = m.HomeTeamId;
        var awayId = m.AwayTeamId;

        // The current season's previous finished matches involving either side — they drive every
        // aggregate, so a single query feeds season stats, home/away splits and recent form.
        var hist = await _db.Matches.AsNoTracking()
            .Where(x => x.Matchday.SeasonId == m.SeasonId
                        && x.KickoffAt < m.KickoffAt
                        && x.Status == "finished"
                        && (x.HomeTeamId == homeId || x.AwayTeamId == homeId
                            || x.HomeTeamId == awayId || x.AwayTeamId == awayId))
            .Select(x => new HistMatch(x.MatchId, x.KickoffAt, x.HomeTeamId, x.AwayTeamId,
                x.HomeTeam.Name, x.AwayTeam.Name, x.HomeScoreFt, x.AwayScoreFt))
            .ToListAsync(ct);

        // Per-team match stats (shots on target, corners, fouls, cards and possession) for those
        // same matches. Loaded separately because stats may be absent for a fixture — which is a
        // different situation from validly 0 fouls/cards, as there is no row at all.
        var statRows = await _db.MatchTeamStats.AsNoTracking()
            .Where(s => s.Match.Matchday.SeasonId == m.SeasonId
                        && s.Match.KickoffAt < m.KickoffAt
                        && s.Match.Status == "finished"
                        && (s.TeamId == homeId || s.TeamId == awayId))
            .Select(s => new HistStat(s.MatchId, s.TeamId, s.ShotsOnTarget, s.Corners, s.Fouls,
                s.YellowCards, s.RedCards, s.PossessionPct))
            .ToListAsync(ct);

        // Keyed by (match, team) for lookup in BuildPerf; this assumes at most one stats row per
        // match and team, since ToDictionary throws on a repeated key.
        var statByKey = statRows.ToDictionary(s => (s.MatchId, s.TeamId));

        // Last ten meetings between these exact teams.
        var h2h = await _db.Matches.AsNoTracking()
            .Where(x => x.Status == "finished"
                        && x.KickoffAt < m.KickoffAt
                        && ((x.HomeTeamId == homeId && x.AwayTeamId == awayId)
                            || (x.HomeTeamId == awayId && x.AwayTeamId == homeId)))
            .OrderByDescending(x => x.KickoffAt)
            .Take(10)
            .Select(x => new
            {
                date = x.KickoffAt.ToString("yyyy-MM-dd"),
                home_team = x.HomeTeam.Name,
                away_team = x.AwayTeam.Name,
                home_score = x.HomeScoreFt,
                away_score = x.AwayScoreFt,
                league = x.Matchday.Season.League.Name
            })
            .ToListAsync(ct);

        // Each side gets its own list; an earlier meeting this season appears in both, once from
        // each team's perspective.
        var homePerf = BuildPerf(homeId, hist, statByKey);
        var awayPerf = BuildPerf(awayId, hist, statByKey);

        // head_to_head is the one part not limited to the current season or league. It holds up to
        // ten finished meetings ordered newest first, whereas recent_form runs oldest to newest.
        var block = new
        {
            match_id = m.MatchId,
            league = m.LeagueName,
            country = m.Country,
            kickoff_at = m.KickoffAt.ToString("yyyy-MM-dd HH:mm"),
            home = TeamBlock(m.HomeTeamName, "home", homePerf),
            away = TeamBlock(m.AwayTeamName, "away", awayPerf),
            head_to_head = h2h
        };

        // The header carries the database identity of the match; the caller keeps headers and
        // blocks at the same index.
        return (new MatchHeader(m.MatchId, m.HomeTeamName, m.AwayTeamName,
            m.LeagueName, m.Country, m.KickoffAt), block);
    }

    /// <summary>
    /// Database-side identity of one match, later copied over the model's echoed fields in
    /// PredictMatchesAsync.
    /// </summary>
    private readonly record struct MatchHeader(int MatchId, string HomeTeam, string AwayTeam,
        string League, string Country, DateTime KickoffAt);

    /// <summary>
    /// Full-time scores are nullable; a finished match without a score gets result "?" in BuildPerf
    /// and is skipped in the goal averages.
    /// </summary>
    private readonly record struct HistMatch(int MatchId, DateTime KickoffAt, int HomeTeamId, int AwayTeamId,
        string HomeTeamName, string AwayTeamName, short? HomeScoreFt, short? AwayScoreFt);

    /// <summary>
    /// Cards are non-nullable here while shots, corners, fouls and possession are nullable, which
    /// is why BuildPerf gates only the card fields on hasStats.
    /// </summary>
    private readonly record struct HistStat(int MatchId, int TeamId, short? ShotsOnTarget, short? Corners,
        short? Fouls, short YellowCards, short RedCards, decimal? PossessionPct);

    /// <summary>
    /// One match seen from one team's side. Every stat is nullable so that "no stats row" stays
    /// distinct from a real zero.
    /// </summary>
    private readonly record struct TeamPerf(DateTime KickoffAt, string Venue, string Opponent, short? GoalsFor,
        short? GoalsAgainst, short? ShotsOnTarget, short? Corners, short? Fouls, short? YellowCards,
        short? RedCards, decimal? PossessionPct, string Result);
        
    /// <summary>
    /// Keeps only hist rows involving teamId, sorted by kickoff ascending, so TeamBlock's
    /// TakeLast(5) yields the latest five, oldest first.
    /// </summary>
    private static List<TeamPerf> BuildPerf(int teamId, List<HistMatch> hist,
        Dictionary<(int MatchId, int TeamId), HistStat> statByKey)
    {
        var list = new List<TeamPerf>();
        foreach (var m in hist.Where(m => m.HomeTeamId == teamId || m.AwayTeamId == teamId)
                     .OrderBy(m => m.KickoffAt))
        {
            // Scores are flipped to the team's perspective. Example: the team plays away in a
            // match ending home 1, away 3, so gf = 3, ga = 1 and the result is "W".
            var isHome = m.HomeTeamId == teamId;
            var gf = isHome ? m.HomeScoreFt : m.AwayScoreFt;
            var ga = isHome ? m.AwayScoreFt : m.HomeScoreFt;
            // A fixture with no stats row leaves st at its default, so its stats, cards included,
            // are null and Avg skips them.
            var hasStats = statByKey.TryGetValue((m.MatchId, teamId), out var st);

            // Any missing score gives "?". The match still counts toward matches_played and
            // recent_form, but not toward goal averages.
            var result = gf.HasValue && ga.HasValue
                ? (gf > ga ? "W" : gf < ga ? "L" : "D")
                : "?";

            // Without the hasStats gate, a missing row would contribute the default 0 for both
            // card counts and pull card averages down; the nullable stats are already null in the
            // default value.
            list.Add(new TeamPerf(m.KickoffAt, isHome ? "home" : "away",
                isHome ? m.AwayTeamName : m.HomeTeamName, gf, ga,
                st.ShotsOnTarget, st.Corners, st.Fouls, hasStats ? st.YellowCards : null,
                hasStats ? st.RedCards : null, st.PossessionPct,
                result));
        }

        return list;
    }

    /// <summary>
    /// Only the side's own venue split is sent and the other split is null. sample_size_warning
    /// looks at the whole-season count, not the venue split. Cards, fouls, corners and shots on
    /// target are null where the fixture had no stats row.
    /// </summary>
    private static object TeamBlock(string name, string venue, List<TeamPerf> perf)
        => new
        {
            team_name = name,
            venue,
            season_overall = Season(perf),
            season_home = venue == "home" ? Season(perf.Where(p => p.Venue == "home").ToList()) : null,
            season_away = venue == "away" ? Season(perf.Where(p => p.Venue == "away").ToList()) : null,
            recent_form = perf.TakeLast(5).Select(p => new
            {
                result = p.Result,
                venue = p.Venue,
                opponent = p.Opponent,
                date = p.KickoffAt.ToString("yyyy-MM-dd"),
                goals_for = p.GoalsFor,
                goals_against = p.GoalsAgainst,
                yellow_cards = (int?)p.YellowCards,
                red_cards = (int?)p.RedCards,
                fouls = (int?)p.Fouls,
                corners = (int?)p.Corners,
                shots_on_target = (int?)p.ShotsOnTarget
            }).ToArray(),
                sample_size_warning = perf.Count < 5
        };

    // Averages for one scope. Shots on target, corners, fouls, cards and possession come from team
    // stats, which may be missing for some fixtures, so averages skip rows where the value is null
    // rather than counting them as 0.
    private static object? Season(List<TeamPerf> perf)
    {
        // An empty scope becomes null, e.g. season_home for a team with no home match yet this
        // season, or season_overall for a team with no history.
        if (perf.Count == 0) return null;

        // matches_played counts every row even when an average skips nulls. Example: four matches
        // with fouls 10, null, 14, 12 give matches_played 4 and avg_fouls (10+14+12)/3 = 12.
        return new
        {
            matches_played = perf.Count,
            avg_goals_for = Avg(perf.Select(p => (double?)p.GoalsFor)),
            avg_goals_against = Avg(perf.Select(p => (double?)p.GoalsAgainst)),
            avg_yellow_cards = Avg(perf.Select(p => (double?)p.YellowCards)),
            avg_red_cards = Avg(perf.Select(p => (double?)p.RedCards)),
            avg_fouls = Avg(perf.Select(p => (double?)p.Fouls)),
            avg_corners = Avg(perf.Select(p => (double?)p.Corners)),
            avg_shots_on_target = Avg(perf.Select(p => (double?)p.ShotsOnTarget)),
            avg_possession = Avg(perf.Select(p => (double?)p.PossessionPct))
        };
    }

    /// <summary>
    /// Returns null when every value is null, so a category with no data is sent as null rather
    /// than 0.
    /// </summary>
    private static double? Avg(IEnumerable<double?> values)
    {
        var nums = values.Where(v => v.HasValue).Select(v => v!.Value).ToList();
        // Rounded to two decimals with Math.Round's default midpoint rule; e.g. goals 1, 2, 2
        // average 1.666... and are sent as 1.67.
        return nums.Count == 0 ? null : Math.Round(nums.Average(), 2);
    }

    private async Task<List<MatchPredictionDto>> CallOpenAiAsync(string userJson, CancellationToken ct)
    {
        // A configured key wins; an empty or whitespace-only setting counts as unset and falls
        // back to the environment variable.
        var apiKey = string.IsNullOrWhiteSpace(_options.ApiKey)
            ? Environment.GetEnvironmentVariable("OPENAI_API_KEY")
            : _options.ApiKey;

        // Fails before any request is built or sent, so a missing key costs no HTTP call.
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            throw new InvalidOperationException(
                "OpenAI API key is not configured. Set OpenAI:ApiKey in configuration or the OPENAI_API_KEY environment variable.");
        }

        // A dictionary is used so temperature can be added only when needed. The schema text is
        // parsed to a JsonElement so it is serialised as a nested JSON object rather than a quoted
        // string.
        var requestBody = new Dictionary<string, object?>
        {
            ["model"] = _options.Model,
            ["messages"] = new object[]
            {
                new { role = "system", content = SystemPrompt },
                new { role = "user", content = userJson }
            },
            ["response_format"] = new
            {
                type = "json_schema",
                json_schema = new
                {
                    name = "match_predictions",
                    strict = true,
                    schema = JsonSerializer.Deserialize<JsonElement>(SchemaJson)
                }
            }
        };

        // Only send temperature when it differs from the API default (1); omitting the field
        // lets the API use its built-in default.
        if (Math.Abs(_options.Temperature - 1.0) > 0.0001)
        {
            // Example: Temperature 0.2 differs from 1 by more than the tolerance and is sent; 1.0
            // is omitted.
            requestBody["temperature"] = _options.Temperature;
        }

        // TrimEnd('/') stops a base URL ending in a slash from producing "//chat/completions" in
        // the path.
        using var req = new HttpRequestMessage(HttpMethod.Post, _options.BaseUrl.TrimEnd('/') + "/chat/completions");
        // The key is set on this request message only, not on the shared HttpClient's default
        // headers.
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        req.Content = JsonContent.Create(requestBody);

        // The body is read before the status check so that a failure message can include the
        // endpoint's error text.
        using var resp = await _http.SendAsync(req, ct);
        var body = await resp.Content.ReadAsStringAsync(ct);
        if (!resp.IsSuccessStatusCode)
            throw new InvalidOperationException($"OpenAI request failed ({(int)resp.StatusCode}): {body}");

        // The JsonDocument is disposed when the method returns; the content string is taken out of
        // it before then.
        using var doc = JsonDocument.Parse(body);

        // A refusal (e.g. content policy) arrives as a normal 200 with a 'refusal' field instead
        // of parseable content — surface it rather than failing with a confusing JSON error.
        var message = doc.RootElement.GetProperty("choices")[0].GetProperty("message");
        // A reply lacking choices or message makes GetProperty or the [0] indexer throw, and that
        // exception reaches the caller unchanged.
        if (message.TryGetProperty("refusal", out var refusal)
            && refusal.ValueKind == JsonValueKind.String
            && !string.IsNullOrEmpty(refusal.GetString()))
        {
            throw new InvalidOperationException("The model refused to produce a prediction: " + refusal.GetString());
        }

        // Null content is replaced by "{}", which deserialises to a batch with an empty
        // Predictions list, so the caller gets no rows.
        var content = message.GetProperty("content").GetString() ?? "{}";
        // Content that is not valid JSON makes Deserialize throw a JsonException. Content of the
        // literal null gives a null batch, which the next line turns into an empty list.
        var batch = JsonSerializer.Deserialize<PredictionBatch>(content, ParseOptions);
        return batch?.Predictions ?? new List<MatchPredictionDto>();
    }

    // Saves one OpenAI prediction for each side of every match. Best-effort: a broken history
    // table must not hide the predictions that were just computed, so failures are swallowed here.
    private async Task PersistAsync(List<MatchPredictionDto> predictions, CancellationToken ct)
    {
        // Nothing to save, so the database is not queried.
        if (predictions.Count == 0) return;

        try
        {
            // The DTOs carry team names only, so the home and away team ids are read again by
            // match id to key the rows.
            var ids = predictions.Select(p => p.MatchId).Distinct().ToList();
            var teams = await _db.Matches.AsNoTracking()
                .Where(m => ids.Contains(m.MatchId))
                .Select(m => new { m.MatchId, m.HomeTeamId, m.AwayTeamId })
                .ToDictionaryAsync(m => m.MatchId, ct);

            // Kept as Unspecified, like the scraped match times, so the two stay comparable.
            var now = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified);
            foreach (var p in predictions)
            {
                // A match that no longer exists gets no rows; the other matches are still saved.
                if (!teams.TryGetValue(p.MatchId, out var t)) continue;
                // Two rows per match, one per team, sharing the same confidence, reasoning, model
                // and timestamp.
                _db.MatchPredictionOpenAis.Add(Row(p.MatchId, t.HomeTeamId, p.Home, p, now));
                _db.MatchPredictionOpenAis.Add(Row(p.MatchId, t.AwayTeamId, p.Away, p, now));
            }

            // A single SaveChangesAsync writes every row together; any exception from it or from
            // the lookup is caught below.
            await _db.SaveChangesAsync(ct);
        }
        catch
        {
            // Persistence is best-effort — the caller still gets the freshly computed predictions.
        }
    }

    /// <summary>
    /// Rounds to two places before converting to decimal, e.g. 1.456 becomes 1.46m.
    /// </summary>
    internal static decimal Round2(double v) => (decimal)Math.Round(v, 2);

    /// <summary>
    /// Maps one side's metric estimates and low/high bounds onto a row; the match-level fields come
    /// from p, whose Model was set from configuration in PredictMatchesAsync.
    /// </summary>
    private static MatchPredictionOpenAi Row(int matchId, int teamId,
        TeamPredictionDto team, MatchPredictionDto p, DateTime now)
        => new()
        {
            MatchId = matchId,
            TeamId = teamId,

            PredictedGoals = Round2(team.Goals.Estimate),
            GoalsLow = Round2(team.Goals.Low),
            GoalsHigh = Round2(team.Goals.High),

            PredictedShotsOnTarget = Round2(team.ShotsOnTarget.Estimate),
            ShotsOnTargetLow = Round2(team.ShotsOnTarget.Low),
            ShotsOnTargetHigh = Round2(team.ShotsOnTarget.High),

            PredictedCorners = Round2(team.Corners.Estimate),
            CornersLow = Round2(team.Corners.Low),
            CornersHigh = Round2(team.Corners.High),

            PredictedFouls = Round2(team.Fouls.Estimate),
            FoulsLow = Round2(team.Fouls.Low),
            FoulsHigh = Round2(team.Fouls.High),

            PredictedYellowCards = Round2(team.YellowCards.Estimate),
            YellowCardsLow = Round2(team.YellowCards.Low),
            YellowCardsHigh = Round2(team.YellowCards.High),

            PredictedRedCards = Round2(team.RedCards.Estimate),
            RedCardsLow = Round2(team.RedCards.Low),
            RedCardsHigh = Round2(team.RedCards.High),

            Confidence = p.Confidence,
            Reasoning = p.Reasoning,
            Model = p.Model,
            PredictedAt = now
        };
}
