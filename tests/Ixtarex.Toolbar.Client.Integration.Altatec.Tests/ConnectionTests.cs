/*
 * Tests the connection checks that the ALTATEC capability gives the toolbar, each against a fresh
 * AltatecHost. The full check needs a logged-in user and a registered machine. The local check
 * needs the desktop's web process to be running. Supplier support depends on the credentials the
 * desktop holds.
 */
using Microsoft.Extensions.DependencyInjection;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Tests;

public class ConnectionTests
{
    [Fact]
    public async Task The_full_check_opens_a_session_and_fails_on_an_unregistered_machine()
    {
        await using (var host = await AltatecHost.StartAsync())
        {
            var user = await host.LogInAsync();
            Assert.True((await host.Connection.VerifyConnectionAsync(user, new ThirdPartyContext("acme"), CancellationToken.None)).IsSuccess);
            // Disposed before the host is disposed so that the next block runs after another
            // proxy's disposal.
            host.Services.GetRequiredService<DesktopClientProxy>().Dispose();
        }

        // Every proxy shares one entry lock, which the disposal of another leaves usable.
        await using (var host = await AltatecHost.StartAsync())
        {
            Assert.True((await host.Connection.VerifyConnectionAsync(await host.LogInAsync(), new ThirdPartyContext("acme"), CancellationToken.None)).IsSuccess);
        }

        await using (var host = await AltatecHost.StartAsync(register: false))
        {
            // With register: false the machine has no credentials, so even the empty principal
            // gets the unregistered-machine text.
            var result = await host.Connection.VerifyConnectionAsync(ToolbarUserPrincipal.Empty, new ThirdPartyContext("acme"), CancellationToken.None);
            Assert.Equal(Resources.Resources.UnregisteredMachine, result.Error);
        }
    }

    [Fact]
    public async Task The_local_check_wants_the_ALTATEC_Web_process()
    {
        // A process name with a fresh GUID matches no running process, so the parameterless local
        // check must fail on it.
        await using var host = await AltatecHost.StartAsync(register: false,
            settings: new() { ["conneQt:altatec:AltatecWebProcessName"] = $"ALTATECWeb-{Guid.NewGuid():N}" });

        var result = await host.Connection.VerifyConnectionAsync(CancellationToken.None);

        Assert.Equal(Resources.Resources.DiagnosticsErrorAltatecWebProcessNotFound, result.Error);
    }

    [Fact]
    public async Task A_supplier_is_supported_only_with_ALTATEC_credentials()
    {
        await using var host = await AltatecHost.StartAsync();

        // On the same registered host, one third-party context is supported and the other is not.
        Assert.True(await host.Connection.VerifySupportedSystemSupplierAsync(new ThirdPartyContext("acme"), CancellationToken.None));
        Assert.False(await host.Connection.VerifySupportedSystemSupplierAsync(new ThirdPartyContext("globex"), CancellationToken.None));
    }
}
