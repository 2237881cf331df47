/*
 * Checks sign-in end to end. The client that ApiTest builds already carries the login token, while
 * fresh clients from the factory carry none.
 */
using System.Net;
using System.Net.Http.Json;

namespace Bookie.Api.Tests;

public class AuthTests(ApiFactory factory) : ApiTest(factory)
{
    [Fact]
    public async Task ConfiguredUserSignsIn_AndTheTokenOpensAnAuthorizedRoute()
    {
        var response = await Client.GetAsync("api/teams/all");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task WrongPassword_Gets401()
    {
        // A fresh client is used, so no bearer header from the shared client travels with this
        // login attempt.
        var response = await Factory.CreateClient().PostAsJsonAsync("api/auth/login",
            new { userName = ApiFactory.UserName, password = "wrong" });

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task CallWithoutToken_Gets401()
    {
        var response = await Factory.CreateClient().GetAsync("api/teams/all");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }
}
