using Bookie.Infrastructure;
using Bookie.Infrastructure.Auth;
using Bookie.Infrastructure.Persistence;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddBookieInfrastructure(builder.Configuration);
builder.Services.AddControllers();

// Tokens are checked against the same JwtOptions that AuthService signs them with.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
builder.Services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
    .Configure<IOptions<JwtOptions>>((options, jwt) =>
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidIssuer = jwt.Value.Issuer,
            ValidAudience = jwt.Value.Audience,
            IssuerSigningKey = jwt.Value.SigningKey(),
        });
builder.Services.AddAuthorization();

var app = builder.Build();

// No migrations: the schema is created from the model when the database has none.
using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<BookieDbContext>().Database.EnsureCreated();

app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();
