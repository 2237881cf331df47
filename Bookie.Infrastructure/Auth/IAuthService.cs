namespace Bookie.Infrastructure.Auth;

public interface IAuthService
{
    /// <summary>
    /// A signed token for a known user with the right password, otherwise null.
    /// </summary>
    string? Login(string userName, string password);
}
