/*
 * Checks the header token that the identity-agent services create for API calls. A container
 * holding only logging, in-memory configuration and AddIdentityAgent resolves
 * ICreateApiAccessTokens. With a fixed session id set, the token is that id under the x-ssb-token
 * key; without one, there is no token.
 */
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtarex.Toolbar.Client.Services.IdentityAgent.Tests;

public class SpineSessionIdTests
{
    [Theory]
    [InlineData("555254240100", "x-ssb-token: 555254240100")]
    // Without a fixed id the NHS Identity Agent is asked; it is not installed here, so there is no token.
    [InlineData(null, null)]
    public async Task The_session_id_token_is_the_fixed_setting_or_none(string? fixedSessionId, string? header)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["conneQt:identityAgent:FixedSpineSessionId"] = fixedSessionId,
        }).Build();
        using var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IConfiguration>(configuration)
            .AddIdentityAgent()
            .BuildServiceProvider();

        // The empty principal shows that, here, the token depends only on configuration.
        var token = await services.GetRequiredService<ICreateApiAccessTokens>().CreateAccessTokenAsync(ToolbarUserPrincipal.Empty, default);

        // Formats a present token as "key: value", so both cases compare against one expected
        // string, with null meaning no token.
        Assert.Equal(header, token.HasValue ? $"{token.Value.Key.Value}: {token.Value.Value.Value}" : null);
    }
}
