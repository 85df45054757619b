/*
 * Starts a real program host and checks what startup produces. The container offers a local system
 * connection for both integrations. A registration check on a fresh host raises a registration
 * request. With Kestrel enabled, the host answers HTTP on the single address it bound.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.Integration.Altatec;
using Ixtarex.Toolbar.Client.Integration.Tpp;
using Ixtarex.Toolbar.Client.UserInterface.Events;

namespace Ixtarex.Toolbar.Client.UserInterface.Tests;

public class StartupTests
{
    [Fact]
    public async Task The_host_starts_with_the_local_systems_found_and_asks_an_unregistered_machine_to_register()
    {
        await using var program = await ProgramHost.StartAsync(start: true);

        var connections = program.Get<IEnumerable<ILocalSystemConnection>>().Select(x => x.GetType()).ToList();
        Assert.Contains(typeof(AltatecLocalSystemConnection), connections);
        Assert.Contains(typeof(TppLocalSystemConnection), connections);

        // With no switches passed, an unregistered host must raise exactly one
        // RegistrationRequiredEvent, which the test window service records.
        await AppStartup.CheckRegistration(program.Services, [], CancellationToken.None);
        Assert.Single(program.Windows.Of<RegistrationRequiredEvent>());
    }

    [Fact]
    public async Task With_kestrel_enabled_the_program_answers_on_its_test_endpoint()
    {
        await using var program = await ProgramHost.StartAsync(start: true, settings: new Dictionary<string, string?> { ["conneQt:enableKestrel"] = "true" });
        // Single() relies on the host binding exactly one address; the /test path is appended to
        // it directly.
        var address = program.Get<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.Single();

        using var http = new HttpClient();
        Assert.Contains("is listening for requests", await http.GetStringAsync(address + "/test"));
    }
}
