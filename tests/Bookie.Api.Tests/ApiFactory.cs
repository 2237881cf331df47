/*
 * Hosts the real API in memory for integration tests. ApiFactory points the API at the test
 * database, adds one login user and a chat-completions key, and sends PredictionService's HTTP
 * traffic to whatever delegate the current test has stored in OpenAi. ApiTest is shared through
 * the api collection: before each test it empties every mapped table and signs in. It then offers
 * helpers that seed rows directly and call routes with the bearer token.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Bookie.Application.Interfaces;
using Bookie.Infrastructure.Persistence;
using Bookie.Infrastructure.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bookie.Api.Tests;

/// <summary>
/// The API as Program.cs builds it, on the PostgreSQL test database named by BOOKIE_TEST_DB
/// (default: database bookie_test of the local role bookie), with one test user.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// ApiTest signs in with these credentials, which match the user added to the configuration
    /// below.
    /// </summary>
    public const string UserName = "tester";
    public const string Password = "tester-password";

    /// <summary>
    /// Answers PredictionService's requests to the chat-completions API inside the test.
    /// </summary>
    public Func<HttpRequestMessage, Task<HttpResponseMessage>> OpenAi { get; set; } = null!;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:BookieDb",
            Environment.GetEnvironmentVariable("BOOKIE_TEST_DB")
            ?? "Host=localhost;Port=5432;Database=bookie_test;Username=bookie;Password=bookie");
        builder.UseSetting("AuthUsers:Users:0:UserName", UserName);
        builder.UseSetting("AuthUsers:Users:0:Password", Password);
        builder.UseSetting("OpenAI:ApiKey", "test-key");
        // ConfigureTestServices runs after the app's own service registrations, so this
        // typed-client registration gives PredictionService OpenAiHandler as its primary handler,
        // and no request leaves the process.
        builder.ConfigureTestServices(services => services.AddHttpClient<IPredictionService, PredictionService>()
            .ConfigurePrimaryHttpMessageHandler(() => new OpenAiHandler(this)));
    }

    /// <summary>
    /// The handler reads the OpenAi delegate on every send, so a test may replace it at any time.
    /// The cancellation token is not passed on.
    /// </summary>
    private sealed class OpenAiHandler(ApiFactory factory) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
            => factory.OpenAi(request);
    }
}

/// <summary>
/// One ApiFactory is shared by every class in this collection, so the host is built only once.
/// Because parallel runs are disabled, no two tests touch the tables at the same time.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFactory>;

/// <summary>
/// Each test starts on empty tables, with a client that carries a token from the login route.
/// </summary>
[Collection("api")]
public abstract class ApiTest(ApiFactory factory) : IAsyncLifetime
{
    protected readonly ApiFactory Factory = factory;
    protected HttpClient Client = null!;

    public virtual async Task InitializeAsync()
    {
        Client = Factory.CreateClient();
        await WithDbAsync(db =>
        {
            // Table names come from the EF model, so a newly mapped entity gets emptied without
            // any change to this code.
            var tables = db.Model.GetEntityTypes().Select(e => $"bookie.\"{e.GetTableName()}\"");
            // RESTART IDENTITY makes generated ids start over in each test. CASCADE lets the
            // statement run despite foreign keys between the listed tables.
            var truncate = $"TRUNCATE {string.Join(", ", tables)} RESTART IDENTITY CASCADE";
            return db.Database.ExecuteSqlRawAsync(truncate);
        });
        // Because the token comes from the real login route, a broken login fails every test, not
        // only the auth tests.
        var login = await Client.PostAsJsonAsync("api/auth/login",
            new { userName = ApiFactory.UserName, password = ApiFactory.Password });
        var token = (await login.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["token"];
        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }

    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Each call gets its own scope and therefore its own BookieDbContext, separate from the
    /// contexts that serve API requests.
    /// </summary>
    protected async Task WithDbAsync(Func<BookieDbContext, Task> work)
    {
        using var scope = Factory.Services.CreateScope();
        await work(scope.ServiceProvider.GetRequiredService<BookieDbContext>());
    }

    /// <summary>
    /// Inserts rows the way the data feed does, straight through BookieDbContext.
    /// </summary>
    protected Task SeedAsync(params object[] rows) => WithDbAsync(db =>
    {
        // AddRange also tracks entities reachable through navigation properties. SaveChanges then
        // writes the generated ids back onto these same objects, so tests can put them in URLs.
        db.AddRange(rows);
        return db.SaveChangesAsync();
    });

    protected Task<HttpResponseMessage> RequestAsync(HttpMethod method, string url, object? body = null)
        => Client.SendAsync(new HttpRequestMessage(method, url)
        {
            Content = body is null ? null : JsonContent.Create(body),
        });

    protected async Task<T> SendAsync<T>(HttpMethod method, string url, object? body = null)
    {
        var response = await RequestAsync(method, url, body);
        Assert.True(response.IsSuccessStatusCode,
            $"{method} {url}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    protected Task<T> GetAsync<T>(string url) => SendAsync<T>(HttpMethod.Get, url);

    protected Task<T> PostAsync<T>(string url, object body) => SendAsync<T>(HttpMethod.Post, url, body);

    protected Task<T> PutAsync<T>(string url, object body) => SendAsync<T>(HttpMethod.Put, url, body);

    protected async Task<HttpStatusCode> StatusAsync(HttpMethod method, string url, object? body = null)
        => (await RequestAsync(method, url, body)).StatusCode;
}
