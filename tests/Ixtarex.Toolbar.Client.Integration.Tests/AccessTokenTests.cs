/*
 * Checks the bearer token that ApiAccessTokenProvider adds to requests. The services come from
 * AddRegistrationServices, pointed at a LocalServer, with a settings callback that sets nothing.
 * The test reads publicKey, localIdentifier and clientId back from the single registration request
 * the server recorded. It then validates the token's signature against that key, along with its
 * issuer, audience, header, 30-minute lifetime and claims. A second token shows a logged-in user's
 * claims joining it. With no registration no header is added at all. Each instance has its own
 * server and temp user-data folder, removed on Dispose.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using Ixtarex.Tests.Shared;
using Ixtarex.Toolbar.Client;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Registration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

namespace Ixtarex.Toolbar.Client.Integration.Tests;

public sealed class AccessTokenTests : IDisposable
{
    private readonly LocalServer _server = new();
    private readonly DirectoryInfo _userData = Directory.CreateTempSubdirectory();
    private readonly ServiceProvider _services;

    public AccessTokenTests() => _services = new ServiceCollection()
        .AddRegistrationServices(_userData.FullName, _server.BaseUrl)
        .AddLocalSystemContracts(_ => { })
        .BuildServiceProvider();

    private async Task<HttpRequestMessage> EnrichedRequestAsync(ToolbarUserPrincipal user)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "api/v1/ping");
        await _services.GetRequiredService<ApiAccessTokenProvider>().EnrichHttpRequestMessageAsync(user, request, default);
        return request;
    }

    [Fact]
    public async Task The_bearer_token_is_signed_with_the_registered_key_and_names_the_machine()
    {
        await _services.GetRequiredService<IRegistrationService>().RegisterAsync(
            new RegistrationRequest { Key1 = "ABCD", Key2 = "EFGH", OrganisationCode = "A12345" }, default);
        // Single also asserts that registration made exactly one request.
        var posted = JsonDocument.Parse(_server.Requests.Single().Body).RootElement;
        string Posted(string name) => posted.GetProperty(name).GetString()!;
        using var publicKey = RSA.Create();
        // ImportRSAPublicKey reads the PKCS#1 RSAPublicKey form, so the posted key must be in that
        // encoding, base64 encoded.
        publicKey.ImportRSAPublicKey(Convert.FromBase64String(Posted("publicKey")), out _);

        var authorization = (await EnrichedRequestAsync(ToolbarUserPrincipal.Empty)).Headers.Authorization!;

        Assert.Equal("Bearer", authorization.Scheme);
        // ValidateToken throws on a bad signature, issuer, audience or lifetime, so reaching the
        // next line is the assertion.
        new JwtSecurityTokenHandler().ValidateToken(authorization.Parameter, new TokenValidationParameters
        {
            ValidIssuer = "https://dalrirel.io",
            ValidAudience = "https://toolbar.dalrirel.io",
            IssuerSigningKey = new RsaSecurityKey(publicKey),
        }, out var validated);
        var token = (JwtSecurityToken)validated;
        string Claim(string type) => token.Claims.Single(x => x.Type == type).Value;
        // The kid equals the registered localIdentifier, which ties the token to the key sent at
        // registration.
        Assert.Equal((SecurityAlgorithms.RsaSha256, Posted("localIdentifier")), (token.Header.Alg, token.Header.Kid));
        Assert.Equal(TimeSpan.FromMinutes(30), token.ValidTo - token.ValidFrom);
        Assert.Equal(Posted("clientId"), Claim("sub"));
        Assert.Equal(Posted("clientId"), Claim("https://dalrirel.io/client_id"));
        Assert.Equal("A12345", Claim("https://dalrirel.io/org_id"));
        Assert.Equal("OdsOrganisationId", Claim("https://dalrirel.io/org_id_type"));
        Assert.True(Guid.TryParse(Claim("jti"), out _));

        // A logged-in user's own claims travel with the token, each of a repeated type too, and the user's organisation wins.
        var localUser = new LocalSystemUser(new UserName("jbloggs"),
            new Organisation(new OrganisationId("B98765", new OrganisationIdType("OdsOrganisationId")), new OrganisationName("Surgery")));
        localUser.AdditionalClaims.AddRange([new Claim("role", "gp"), new Claim("role", "admin")]);
        var user = new ToolbarUserPrincipal(new LocalSystemUserIdentity(localUser));
        var userToken = new JwtSecurityTokenHandler().ReadJwtToken((await EnrichedRequestAsync(user)).Headers.Authorization!.Parameter);
        // The user's B98765 replaces the A12345 given at registration.
        Assert.Equal("B98765", userToken.Claims.Single(x => x.Type == "https://dalrirel.io/org_id").Value);
        Assert.Equal("jbloggs", userToken.Claims.Single(x => x.Type == "https://dalrirel.io/username").Value);
        // The subject stays the machine's clientId even when a user is logged in.
        Assert.Equal(Posted("clientId"), userToken.Subject);
        // Both role claims arrive, in order; a repeated claim type is not collapsed.
        Assert.Equal(["gp", "admin"], userToken.Claims.Where(x => x.Type == "role").Select(x => x.Value));
    }

    [Fact]
    public async Task An_unregistered_machine_sends_no_authorization_header()
    {
        var request = await EnrichedRequestAsync(ToolbarUserPrincipal.Empty);

        Assert.Null(request.Headers.Authorization);
        // Not only the authorization header: the request gets no headers at all.
        Assert.Empty(request.Headers);
    }

    public void Dispose()
    {
        _services.Dispose();
        _server.Dispose();
        _userData.Delete(true);
    }
}
