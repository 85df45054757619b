/*
 * Tests how the toolbar finds the logged-on desktop user over the TransactionIM named pipe: the
 * identity built from the desktop data and the failures when the pipe is missing. It also covers a
 * subscription refused for a different user, and the refusals when the supplier is unknown to the
 * desktop or the machine is unregistered. One test drives the PipeClient against a raw pipe to
 * show that a response split over two writes is read whole.
 */
using System.IO.Pipes;
using System.Text;
using ALTATEC.Integration.NamedPipes.Client;
using ALTATEC.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Cryptography;
using Altatec.TransactionIM.Client.Common.Responses;
using EM_PACC;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.Integration.Altatec.Resources;
using Ixtarex.Toolbar.Client.Events;
using TransactionIM;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Tests;

public class CurrentUserTests
{
    [Fact]
    public async Task The_logged_on_ALTATEC_user_and_practice_identify_the_toolbar_user()
    {
        await using var host = await AltatecHost.StartAsync();

        var user = await host.Connection.GetLocalSystemUserAsync(CancellationToken.None);

        Assert.True(user.IsSuccess, user.Error);
        var identity = user.Value.Value;
        // The expected values come from the desktop.xml that each host copies into its own folder.
        Assert.Equal("2101", identity.UserName.Value);
        Assert.Equal("Alice", identity.FirstName.Value.Value);
        Assert.Equal("A81001", identity.Organisation.Identifier.Value);
        Assert.Equal("Riverside Surgery", identity.Organisation.Name.Value);
    }

    [Fact]
    public async Task Without_the_TransactionIM_pipe_the_user_lookup_fails()
    {
        await using var host = await AltatecHost.StartAsync(pipe: false);

        var user = await host.Connection.GetLocalSystemUserAsync(CancellationToken.None);

        // The error text includes the pipe name, so it is formatted with this host's unique name.
        Assert.Equal(string.Format(Resources.Resources.AltatecTransactionApiUnavailableMessage, host.PipeName), user.Error);
    }

    [Fact]
    public async Task A_refused_subscription_ends_the_session_at_once_rather_than_at_the_timeout()
    {
        await using var host = await AltatecHost.StartAsync(pipe: false);
        // The pipe is served over a copy of desktop.xml whose DBID is changed from 2101 to 2102,
        // so the desktop's user differs from the one that is looked up.
        var otherUser = Path.GetTempFileName();
        File.WriteAllText(otherUser, File.ReadAllText("desktop.xml").Replace("<DBID>2101</DBID>", "<DBID>2102</DBID>"));
        await using var pipe = new TransactionImServer(host.PipeName, AltatecDesktop.Load(otherUser));

        var user = host.Connection.GetLocalSystemUserAsync(CancellationToken.None);

        // Waiting at most 3 s, under the host's timeout, shows that the session-ended event comes
        // from the refusal and not from the timeout.
        Assert.NotNull(host.Recorded.Next<LocalSystemUserSessionEnded>(3000)); // the pipe timeout is 5 s
        Assert.True((await user).IsSuccess);
    }

    [Fact]
    public async Task A_pipe_message_that_arrives_in_two_reads_is_read_whole()
    {
        var name = $"altatec-tests-{Guid.NewGuid():N}";
        // A raw server with a single instance in byte mode lets the test choose how the response
        // bytes are split.
        await using var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        using var client = new PipeClient(NullLogger<PipeClient>.Instance, $@"\\.\pipe\{name}", TimeSpan.FromSeconds(5));

        // Not awaited, so the client is connecting while the server waits for it.
        var key = client.RequestKeyAsync(CancellationToken.None);
        await server.WaitForConnectionAsync();
        var response = Encoding.UTF8.GetBytes(XmlHelper.ToXml<TransactionIMBaseResponse>(TransactionIMKeyResponse.GetSuccessResponse(AsymmetricCipher.PublicKey, Guid.NewGuid())));
        // The first 100 bytes go out and then, 300 ms later, the rest; the key is non-null only if
        // the client keeps reading until the XML response is complete.
        await server.WriteAsync(response.AsMemory(0, 100));
        await Task.Delay(300);
        await server.WriteAsync(response.AsMemory(100));

        Assert.NotNull(await key);
    }

    [Fact]
    public async Task A_supplier_unknown_to_ALTATEC_is_refused_and_an_unregistered_machine_asks_nothing()
    {
        var desktopFile = Path.GetTempFileName();
        // Replacing this identifier in the desktop data leaves the desktop without the supplier's
        // credentials, which gives the unauthorised-access text.
        File.WriteAllText(desktopFile, File.ReadAllText("desktop.xml").Replace("dalrirel-altatec-uid", "someone-else"));
        await using (var host = await AltatecHost.StartAsync(desktopFile: desktopFile))
        {
            var user = await host.Connection.GetLocalSystemUserAsync(CancellationToken.None);
            Assert.Equal(Resources.Resources.AltatecPartnerApiUnauthorisedAccess, user.Error);
        }

        await using (var host = await AltatecHost.StartAsync(register: false))
        {
            // Without registration, the lookup's error is the unregistered-machine text.
            var user = await host.Connection.GetLocalSystemUserAsync(CancellationToken.None);
            Assert.Equal(Resources.Resources.UnregisteredMachine, user.Error);
        }
    }
}
