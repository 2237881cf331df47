using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace Bookie.Infrastructure.Auth;

/// <summary>
/// Token settings, bound from the "Jwt" section. Key signs the tokens (HMAC-SHA256), so it must
/// be at least 32 bytes long.
/// </summary>
public class JwtOptions
{
    public string Issuer { get; set; } = "";
    public string Audience { get; set; } = "";
    public string Key { get; set; } = "";
    public int ExpiryMinutes { get; set; } = 60;

    /// <summary>
    /// The key that AuthService signs with and the bearer validation checks against.
    /// </summary>
    public SymmetricSecurityKey SigningKey() => new(Encoding.UTF8.GetBytes(Key));
}
