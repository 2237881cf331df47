namespace Bookie.Infrastructure.Auth;

/// <summary>
/// The users who may sign in, bound from the "AuthUsers" section.
/// </summary>
public class AuthSeedOptions
{
    public List<AuthUser> Users { get; set; } = new();

    public class AuthUser
    {
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
    }
}
