// Stand-in for OpenAI's chat-completions API, so that Bookie's prediction jobs can run on a machine
// that cannot reach OpenAI. It is not a language model: POST /v1/chat/completions reads the match
// history that PredictionService puts in the user message and answers a chat completion whose
// content fits the request's json_schema, each estimate computed from the side's own figures.
// Start: dotnet run --project stubs/OpenAiStub --urls http://127.0.0.1:5099
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/v1/chat/completions", (HttpRequest request, JsonObject body) =>
{
    var auth = request.Headers.Authorization.ToString();
    if (!auth.StartsWith("Bearer ") || auth.Length <= "Bearer ".Length)
        return Results.Json(new { error = new { message = "No API key provided.", type = "invalid_request_error" } }, statusCode: 401);

    var user = body["messages"]!.AsArray().Last(m => (string?)m!["role"] == "user")!;
    var input = JsonNode.Parse((string)user["content"]!)!;
    var predictions = new JsonArray(input["matches"]!.AsArray().Select(m => Predict(m!)).ToArray());
    var content = new JsonObject { ["predictions"] = predictions }.ToJsonString();

    return Results.Json(new
    {
        id = "chatcmpl-stub-" + Guid.NewGuid().ToString("N"),
        @object = "chat.completion",
        created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
        model = (string?)body["model"],
        choices = new[]
        {
            new { index = 0, message = new { role = "assistant", content, refusal = (string?)null }, finish_reason = "stop" },
        },
    });
});

app.Run();

// One prediction per match, echoing the match's identity.
static JsonNode Predict(JsonNode match)
{
    var flags = new List<string>();
    var home = Side(match["home"]!, "season_home", flags, out var homeSample, out var homeSource);
    var away = Side(match["away"]!, "season_away", flags, out var awaySample, out var awaySource);
    if ((string?)match["home"]!["team_name"] == (string?)match["away"]!["team_name"])
        flags.Add("The same team appears on both sides.");

    var sample = Math.Min(homeSample, awaySample);
    return new JsonObject
    {
        ["match_id"] = (int)match["match_id"]!,
        ["home_team"] = (string?)match["home"]!["team_name"],
        ["away_team"] = (string?)match["away"]!["team_name"],
        ["league"] = (string?)match["league"],
        ["kickoff"] = (string?)match["kickoff_at"],
        ["home"] = home,
        ["away"] = away,
        ["reasoning"] = $"Home estimates from {homeSource}, away estimates from {awaySource}; recent form and head-to-head were not weighed.",
        ["confidence"] = sample >= 8 ? "High" : sample >= 4 ? "Medium" : "Low",
        ["flags"] = new JsonArray(flags.Select(f => (JsonNode?)JsonValue.Create(f)).ToArray()),
    };
}

// A side's six estimates from its venue split where it has one, else from its whole season. A side
// with no earlier matches gets a low estimate per metric and a flag.
static JsonObject Side(JsonNode team, string venueSplit, List<string> flags, out int sample, out string source)
{
    var name = (string?)team["team_name"];
    var figures = team[venueSplit] ?? team["season_overall"];
    sample = figures is null ? 0 : (int)figures["matches_played"]!;
    source = figures is null ? $"no history for {name}" : $"{name}'s {(team[venueSplit] is null ? "season_overall" : venueSplit)} ({Matches(sample)})";
    if (figures is null)
        flags.Add($"{name} has no earlier matches this season.");
    else if ((bool?)team["sample_size_warning"] == true)
        flags.Add($"{name}: small sample ({Matches((int)team["season_overall"]!["matches_played"]!)} this season).");

    var side = new JsonObject();
    foreach (var (metric, average, low) in new[]
             {
                 ("goals", "avg_goals_for", 0.8), ("shots_on_target", "avg_shots_on_target", 2.5),
                 ("corners", "avg_corners", 3.0), ("fouls", "avg_fouls", 9.0),
                 ("yellow_cards", "avg_yellow_cards", 1.0), ("red_cards", "avg_red_cards", 0.05),
             })
    {
        var estimate = (double?)figures?[average] ?? low;
        if (figures is not null && figures[average] is null)
            flags.Add($"{name}: no {metric.Replace('_', ' ')} figures; a low estimate was used.");
        // The range narrows as the sample grows: half the estimate with one match, a fifth from seven on.
        var spread = Math.Max(0.2, estimate * Math.Max(0.2, 0.5 / Math.Sqrt(Math.Max(sample, 1))));
        side[metric] = new JsonObject
        {
            ["estimate"] = Math.Round(estimate, 2),
            ["low"] = Math.Round(Math.Max(0, estimate - spread), 2),
            ["high"] = Math.Round(estimate + spread, 2),
        };
    }
    return side;
}

static string Matches(int count) => count == 1 ? "1 match" : $"{count} matches";
