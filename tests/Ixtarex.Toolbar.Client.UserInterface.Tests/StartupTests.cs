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

        await AppStartup.CheckRegistration(program.Services, [], CancellationToken.None);
        Assert.Single(program.Windows.Of<RegistrationRequiredEvent>());
    }
}
