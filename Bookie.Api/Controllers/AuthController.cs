using Bookie.Infrastructure.Auth;
using Microsoft.AspNetCore.Mvc;

namespace Bookie.Api.Controllers;

/// <summary>
/// Sign-in: a configured user and password get a bearer token for the other routes.
/// </summary>
[ApiController]
[Route("api/auth")]
public class AuthController : ControllerBase
{
    private readonly IAuthService _auth;

    public AuthController(IAuthService auth) => _auth = auth;

    [HttpPost("login")]
    [ProducesResponseType(200)]
    [ProducesResponseType(401)]
    public IActionResult Login([FromBody] LoginRequest request)
    {
        var token = _auth.Login(request.UserName, request.Password);
        return token is null ? Unauthorized() : Ok(new { token });
    }

    public class LoginRequest
    {
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }
}
