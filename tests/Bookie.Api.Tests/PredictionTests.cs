/*
 * Tests the match prediction endpoints with Factory.OpenAi answering the service's outgoing
 * chat-completion requests in process. ReplyAsync records each request's user message in _sent. It
 * then builds one reply row per requested match from the statistics that request carried.
 * Assertions can therefore check both what the service sent and how it mapped the reply back onto
 * matches, saved it and reported failures. Single tests swap Factory.OpenAi to return reordered
 * rows, zeroed ids, a refusal or an error status.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bookie.Application.DTOs.Predictions;
using Bookie.Application.DTOs.Reports;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Api.Tests;

public class PredictionsControllerTests : SeededTest
{
    /// <summary>
    /// The user messages PredictionService sent, parsed.
    /// </summary>
    private readonly List<JsonNode> _sent = [];

    /// <summary>
    /// Every outgoing request goes to ReplyAsync unless a test assigns another handler. xUnit
    /// builds a new instance per test, so _sent starts empty each time and Single() on it asserts
    /// exactly one outgoing call.
    /// </summary>
    public PredictionsControllerTests(ApiFactory factory) : base(factory) => Factory.OpenAi = ReplyAsync;

    /// <summary>
    /// Reads the request's matches and answers one row each: a side's goals are its venue split's
    /// avg_goals_for, else its season's, and the reasoning names the match.
    /// </summary>
    private async Task<HttpResponseMessage> ReplyAsync(HttpRequestMessage request)
        => Completion(Rows(await ReadUserMessageAsync(request)));

    /// <summary>
    /// Checks the bearer key the service attached, then takes the user message out of the chat
    /// request. messages[1] holds that message as a JSON string, so its content is parsed a second
    /// time before it is recorded in _sent and returned.
    /// </summary>
    private async Task<JsonNode> ReadUserMessageAsync(HttpRequestMessage request)
    {
        Assert.Equal("Bearer test-key", request.Headers.Authorization!.ToString());
        var body = JsonNode.Parse(await request.Content!.ReadAsStringAsync())!;
        var user = JsonNode.Parse((string)body["messages"]![1]!["content"]!)!;
        _sent.Add(user);
        return user;
    }

    /// <summary>
    /// Answers with one row per requested match, in request order. Each row echoes match_id and
    /// writes "match {id}" as its reasoning, so tests can tell which row the service attached to
    /// which match.
    /// </summary>
    private static JsonArray Rows(JsonNode user) => new(user["matches"]!.AsArray().Select(m => (JsonNode)new JsonObject
    {
        ["match_id"] = (int)m!["match_id"]!,
        ["home"] = Team(m["home"]!, "season_home"),
        ["away"] = Team(m["away"]!, "season_away"),
        ["reasoning"] = $"match {(int)m["match_id"]!}",
        ["confidence"] = "Medium",
        ["flags"] = new JsonArray(),
    }).ToArray());

    private static JsonObject Team(JsonNode block, string split)
    {
        // Falls back to the season-wide block when the venue split is missing, and to 0 when
        // neither exists. For LateFixture, Everton's season_home holds only AwayWin, a 0-1 home
        // defeat, so the home estimate is 0.0; Arsenal's season_away gives 1.0.
        var goals = (double?)(block[split] ?? block["season_overall"])?["avg_goals_for"] ?? 0;
        var team = new JsonObject();
        // Only goals carry the derived estimate; every other metric is a fixed 1 within 0 to 2.
        foreach (var metric in new[] { "goals", "shots_on_target", "corners", "fouls", "yellow_cards", "red_cards" })
            team[metric] = new JsonObject { ["estimate"] = metric == "goals" ? goals : 1, ["low"] = 0, ["high"] = 2 };
        return team;
    }

    /// <summary>
    /// Serializes the rows as a predictions object into the assistant message's content string.
    /// Given a refusal, content is null and refusal carries the reason instead.
    /// </summary>
    private static HttpResponseMessage Completion(JsonArray rows, string? refusal = null) => new(HttpStatusCode.OK)
    {
        Content = JsonContent.Create(new
        {
            choices = new[] { new { message = new { role = "assistant", content = refusal is null ? new JsonObject { ["predictions"] = rows }.ToJsonString() : null, refusal } } },
        }),
    };

    /// <summary>
    /// Posts the id list to the batch endpoint and reads back the list of predictions.
    /// </summary>
    private Task<List<MatchPredictionDto>> PredictAsync(params int[] matchIds)
        => PostAsync<List<MatchPredictionDto>>("api/predictions/matches", new { matchIds });

    [Fact]
    public async Task PredictOneMatch()
    {
        // Predicting one match saves its rows, so the report read right after shows the same goal
        // figures and model name.
        var prediction = await PostAsync<MatchPredictionDto>($"api/predictions/match/{LateFixture.MatchId}", new { });
        var details = await GetAsync<MatchDetailsDto>($"api/reports/match/{LateFixture.MatchId}");

        Assert.Equal(("Everton", "Arsenal", "Premier League", 0.0, 1.0), (prediction.HomeTeam, prediction.AwayTeam, prediction.League,
            prediction.Home.Goals.Estimate, prediction.Away.Goals.Estimate));
        Assert.Equal((0.00m, 1.00m), (details.HomeOpenAiPrediction!.PredictedGoals, details.AwayOpenAiPrediction!.PredictedGoals));
        Assert.Equal(prediction.Model, details.AwayOpenAiPrediction.Model);
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Post, "api/predictions/match/404"));
    }

    [Fact]
    public async Task PredictSeveralMatches()
    {
        // Id 404 matches no seeded match and is dropped without an error. The remaining results
        // keep the request's order rather than kickoff order, since LigaFixture kicks off after
        // LateFixture.
        var predictions = await PredictAsync(LigaFixture.MatchId, 404, LateFixture.MatchId);

        Assert.Equal([LigaFixture.MatchId, LateFixture.MatchId], predictions.Select(p => p.MatchId));
        Assert.Equal(["Sevilla", "Everton"], predictions.Select(p => p.HomeTeam));
        // An empty list and a list of 21 ids are both rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(HttpMethod.Post, "api/predictions/matches", new { matchIds = Array.Empty<int>() }));
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(HttpMethod.Post, "api/predictions/matches", new { matchIds = Enumerable.Range(1, 21) }));
    }

    [Fact]
    public async Task HistorySent_HoldsOnlyEarlierFinishedMatchesOfTheSeason()
    {
        // EarlyFixture is stored as finished on FixtureDay, yet its own result must stay out of
        // the history sent for it.
        await PredictAsync(EarlyFixture.MatchId);

        var match = _sent.Single()["matches"]![0]!;
        // Arsenal's count is Opener and AwayWin. LastSeason belongs to the previous season and
        // EarlyFixture is the match itself, and their goals, 2 and 1, give the 1.5 average.
        Assert.Equal(2, (int)match["home"]!["season_overall"]!["matches_played"]!);
        Assert.Equal(["2025-08-16", "2025-08-23"], match["home"]!["recent_form"]!.AsArray().Select(f => (string)f!["date"]!));
        Assert.Equal(2, (int)match["away"]!["season_overall"]!["matches_played"]!);
        Assert.Equal(1.5, (double)match["home"]!["season_overall"]!["avg_goals_for"]!);
        // Chelsea's game without a statistics row has no card count, and the average skips it.
        Assert.Null(match["away"]!["recent_form"]![1]!["yellow_cards"]);
        // 3.0 is the yellow count from Chelsea's only statistics row, in Opener.
        Assert.Equal(3.0, (double)match["away"]!["season_overall"]!["avg_yellow_cards"]!);
    }

    [Fact]
    public async Task ReplyRows_MatchByEchoedId_ElseByPosition()
    {
        // Reversed rows still carry their match_id, so the service has to pair them by id.
        // DeepClone is needed because each row already belongs to the array Rows built, and a
        // JsonNode that has a parent cannot be added to another array.
        Factory.OpenAi = async request => Completion(new JsonArray(Rows(await ReadUserMessageAsync(request)).Reverse().Select(r => r!.DeepClone()).ToArray()));
        var byId = await PredictAsync(LateFixture.MatchId, LigaFixture.MatchId);

        Factory.OpenAi = async request =>
        {
            var rows = Rows(await ReadUserMessageAsync(request));
            // Zeroed ids match no requested match, which forces the service to pair rows with
            // matches by position.
            foreach (var row in rows) row!["match_id"] = 0;
            return Completion(rows);
        };
        var byPosition = await PredictAsync(LateFixture.MatchId, LigaFixture.MatchId);

        Assert.Equal([$"match {LateFixture.MatchId}", $"match {LigaFixture.MatchId}"], byId.Select(p => p.Reasoning));
        Assert.Equal([$"match {LateFixture.MatchId}", $"match {LigaFixture.MatchId}"], byPosition.Select(p => p.Reasoning));
        // Pairing by position must still report the requested ids, not the zeros the reply
        // carried.
        Assert.Equal([LateFixture.MatchId, LigaFixture.MatchId], byPosition.Select(p => p.MatchId));
    }

    [Fact]
    public async Task RefusalOrFailedReply_Gives502WithTheReason()
    {
        // A refusal and an HTTP 429 both surface as 502. The body carries either the refusal text
        // or the status code and the upstream body.
        Factory.OpenAi = _ => Task.FromResult(Completion([], refusal: "content policy"));
        var refused = await RequestAsync(HttpMethod.Post, $"api/predictions/match/{LateFixture.MatchId}");
        Factory.OpenAi = _ => Task.FromResult(new HttpResponseMessage(HttpStatusCode.TooManyRequests) { Content = new StringContent("rate limited") });
        var failed = await RequestAsync(HttpMethod.Post, "api/predictions/matches", new { matchIds = new[] { LateFixture.MatchId } });

        Assert.Equal((HttpStatusCode.BadGateway, HttpStatusCode.BadGateway), (refused.StatusCode, failed.StatusCode));
        Assert.Contains("content policy", await refused.Content.ReadAsStringAsync());
        Assert.Contains("(429): rate limited", await failed.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task DuplicateIds_ArePredictedAndSavedOnce()
    {
        // The repeated id collapses to one match, both in the result and in the outgoing request.
        var predictions = await PredictAsync(LateFixture.MatchId, LateFixture.MatchId);

        Assert.Single(predictions);
        Assert.Single(_sent.Single()["matches"]!.AsArray());
        // Two rows are expected because one prediction stores a row for each team, home and away.
        await WithDbAsync(async db => Assert.Equal(2, await db.MatchPredictionOpenAis.CountAsync(p => p.MatchId == LateFixture.MatchId)));
    }

    [Fact]
    public async Task NoApiKey_Gives502WithTheMessage()
    {
        // The key is cleared from both the process environment and configuration, so neither can
        // supply it. The copied Authorization header makes the new client send the same
        // credentials as Client.
        Environment.SetEnvironmentVariable("OPENAI_API_KEY", null);
        using var keyless = Factory.WithWebHostBuilder(b => b.UseSetting("OpenAI:ApiKey", ""));
        var client = keyless.CreateClient();
        client.DefaultRequestHeaders.Authorization = Client.DefaultRequestHeaders.Authorization;

        var response = await client.PostAsync($"api/predictions/match/{LateFixture.MatchId}", null);

        Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
        Assert.Contains("OpenAI API key is not configured", await response.Content.ReadAsStringAsync());
    }
}
