/*
 * The option values are captured once, when the service is built, so every Login call uses those
 * settings. Login returns either a signed compact token string or null, and it never throws for
 * credentials that match no user.
 */
using System.Security.Claims;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Bookie.Infrastructure.Auth;

/// <summary>
/// Checks a user against AuthSeedOptions and issues a JWT signed with JwtOptions.Key.
/// </summary>
public class AuthService : IAuthService
{
    private readonly JwtOptions _jwt;
    private readonly AuthSeedOptions _seed;

    public AuthService(IOptions<JwtOptions> jwt, IOptions<AuthSeedOptions> seed)
    {
        _jwt = jwt.Value;
        _seed = seed.Value;
    }

    public string? Login(string userName, string password)
    {
        // The name and password must both match one entry exactly, using ordinal, case-sensitive
        // comparison. No match returns null, which the tests see as 401 from the login route.
        var user = _seed.Users.FirstOrDefault(u => u.UserName == userName && u.Password == password);
        if (user is null) return null;

        // The token's only claim is the user name. It expires ExpiryMinutes after issue and is
        // signed with HMAC-SHA256.
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([new Claim(ClaimTypes.Name, user.UserName)]),
            Issuer = _jwt.Issuer,
            Audience = _jwt.Audience,
            Expires = DateTime.UtcNow.AddMinutes(_jwt.ExpiryMinutes),
            SigningCredentials = new SigningCredentials(_jwt.SigningKey(), SecurityAlgorithms.HmacSha256),
        });
    }
}
