/*
 * Maps the domain entities to tables in the bookie schema and exposes one DbSet per entity. The
 * schema is built from this model by EnsureCreated, which does nothing when the database already
 * exists. A change to keys or column types here therefore reaches only databases created after it,
 * and an existing database keeps its old tables.
 */
using Bookie.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace Bookie.Infrastructure.Persistence;

/// <summary>
/// The database in schema "bookie". Keys the naming conventions do not find are set in
/// OnModelCreating; the schema is created at start with EnsureCreated.
/// </summary>
public class BookieDbContext : DbContext
{
    public BookieDbContext(DbContextOptions<BookieDbContext> options) : base(options) { }

    /// <summary>
    /// Each property calls Set&lt;T&gt;() when read, so no set is stored on the context.
    /// </summary>
    public DbSet<League> Leagues => Set<League>();
    public DbSet<Season> Seasons => Set<Season>();
    public DbSet<Team> Teams => Set<Team>();
    public DbSet<TeamSeason> TeamSeasons => Set<TeamSeason>();
    public DbSet<Player> Players => Set<Player>();
    public DbSet<PlayerContract> PlayerContracts => Set<PlayerContract>();
    public DbSet<Matchday> Matchdays => Set<Matchday>();
    public DbSet<Match> Matches => Set<Match>();
    public DbSet<MatchTeamStats> MatchTeamStats => Set<MatchTeamStats>();
    public DbSet<MatchGoal> MatchGoals => Set<MatchGoal>();
    public DbSet<MatchCard> MatchCards => Set<MatchCard>();
    public DbSet<MatchPenalty> MatchPenalties => Set<MatchPenalty>();
    public DbSet<MatchOdds> MatchOdds => Set<MatchOdds>();
    public DbSet<MatchExtraOdds> MatchExtraOdds => Set<MatchExtraOdds>();
    public DbSet<MatchPrediction> MatchPredictions => Set<MatchPrediction>();
    public DbSet<MatchPredictionOpenAi> MatchPredictionOpenAis => Set<MatchPredictionOpenAi>();
    public DbSet<LeagueModelParam> LeagueModelParams => Set<LeagueModelParam>();
    public DbSet<TeamStrength> TeamStrengths => Set<TeamStrength>();
    public DbSet<TeamOddsAlias> TeamOddsAliases => Set<TeamOddsAlias>();

    /// <summary>
    /// The services write DateTime values of Unspecified kind, which Npgsql takes only for
    /// timestamp without time zone.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        => configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Every table without its own schema setting is placed under bookie.
        modelBuilder.HasDefaultSchema("bookie");
        // These ids are not named Id or after the entity type plus Id, so the key convention would
        // not find them; without these lines model building fails for want of a key.
        modelBuilder.Entity<MatchCard>().HasKey(x => x.CardId);
        modelBuilder.Entity<MatchGoal>().HasKey(x => x.GoalId);
        modelBuilder.Entity<MatchPenalty>().HasKey(x => x.PenaltyId);
        modelBuilder.Entity<MatchPrediction>().HasKey(x => x.PredictionId);
        modelBuilder.Entity<MatchPredictionOpenAi>().HasKey(x => x.PredictionId);
        modelBuilder.Entity<PlayerContract>().HasKey(x => x.ContractId);
        // One row per league, keyed by the league's own id.
        modelBuilder.Entity<LeagueModelParam>().HasKey(x => x.LeagueId);
        // The one-to-one link has no navigation back from League, so LeagueId is both the key and
        // the foreign key, and a params row can exist only for an existing league.
        modelBuilder.Entity<LeagueModelParam>()
            .HasOne(x => x.League).WithOne().HasForeignKey<LeagueModelParam>(x => x.LeagueId);
        // A team can appear at most once per season, and the next line allows only one strength
        // row per team and league.
        modelBuilder.Entity<TeamSeason>().HasKey(x => new { x.TeamId, x.SeasonId });
        modelBuilder.Entity<TeamStrength>().HasKey(x => new { x.TeamId, x.LeagueId });
        // The alias text is the key, so one feed name can never point at two teams.
        modelBuilder.Entity<TeamOddsAlias>().HasKey(x => x.OddsApiName);
    }
}
