/*
 * Follows a login through the view models against a program host with the desktop server. It
 * registers, runs the login command, and checks that login stops at the licence agreement: no
 * error, no stored principal, one recorded licence event, and a direct login with that licence
 * throws. It then accepts through the EULA view model and checks that the principal is stored and
 * the login event recorded.
 */
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.UseCases.Login;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.Tests;

public class LoginTests
{
    [Fact]
    public async Task Login_waits_for_the_licence_agreement_and_completes_once_it_is_accepted()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        Assert.True((await program.RegisterAsync()).IsSuccess);
        var store = program.Get<ILoggedInUserStore>();

        await program.Get<LogInUserControlViewModel>().LoginCommand.ExecuteAsync();

        Assert.Null(program.Get<LogInUserControlViewModel>().ErrorMessage);
        Assert.False(store.TryGetUserPrincipal(out _));
        var required = Assert.Single(program.Windows.Of<LicenseAgreementRequiredEvent>());
        var eula = program.Get<EulaWindowViewModel>();
        Assert.Equal(required.License.CurrentLicense.ContentLocation, eula.LicenseSource);
        // The licence is not yet accepted, so calling LoginUseCase directly must throw.
        await Assert.ThrowsAsync<InvalidOperationException>(() => program.Get<LoginUseCase>().LoginAsync(required.Identity, required.License, CancellationToken.None));

        await eula.AcceptCommand.ExecuteAsync();

        Assert.False(eula.ShouldDisplayError);
        Assert.True(store.TryGetUserPrincipal(out var user));
        Assert.Equal(user, Assert.Single(program.Windows.Of<UserLoginEvent>()).User);
    }
}
