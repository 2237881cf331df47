/*
 * Registers the infrastructure layer with the dependency injection container. It reads the
 * "BookieDb" connection string, connects EF Core to PostgreSQL, and binds three options classes to
 * their configuration sections. It then maps each application service interface to its
 * implementation. Call the extension once at startup with the app configuration; it returns the
 * same collection so further registrations can be chained.
 */
using Bookie.Application.Interfaces;
using Bookie.Infrastructure.Auth;
using Bookie.Infrastructure.Persistence;
using Bookie.Infrastructure.Predictions;
using Bookie.Infrastructure.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace Bookie.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddBookieInfrastructure(
        this IServiceCollection services, IConfiguration configuration)
    {
        // Throws while services are being registered, so a missing connection string stops startup
        // instead of failing on the first query.
        string connectionString =
            configuration.GetConnectionString("BookieDb")
            ?? throw new InvalidOperationException(
                "Connection string 'BookieDb' is not configured.");

        // EF migration history is kept in a table named __ef_migrations_history under the "bookie"
        // schema, not in the provider's default table.
        services.AddDbContext<BookieDbContext>(options =>
            options.UseNpgsql(connectionString, npgsql =>
                npgsql.MigrationsHistoryTable("__ef_migrations_history", "bookie")));

        services.Configure<JwtOptions>(configuration.GetSection("Jwt"));
        services.Configure<AuthSeedOptions>(configuration.GetSection("AuthUsers"));
        services.Configure<OpenAiOptions>(configuration.GetSection(OpenAiOptions.SectionName));

        // A typed HttpClient is injected into PredictionService, with a 90-second timeout
        // replacing HttpClient's default of 100 seconds.
        services.AddHttpClient<IPredictionService, PredictionService>(client =>
            client.Timeout = TimeSpan.FromSeconds(90));
        // Scoped services get one instance per scope and share that scope's BookieDbContext.
        services.AddScoped<IPreMatchReportService, PreMatchReportService>();
        services.AddScoped<ILeagueService, LeagueService>();
        services.AddScoped<ISeasonService, SeasonService>();
        services.AddScoped<ITeamService, TeamService>();
        services.AddScoped<IPlayerService, PlayerService>();
        services.AddScoped<IMatchService, MatchService>();
        services.AddScoped<IPlayerContractService, PlayerContractService>();
        services.AddScoped<IDashboardService, DashboardService>();
        services.AddScoped<ILookupService, LookupService>();
        services.AddScoped<IStatsService, StatsService>();
        // As a singleton, one AuthService instance is shared by every request and outlives every
        // request scope.
        services.AddSingleton<IAuthService, AuthService>();

        return services;
    }
}
