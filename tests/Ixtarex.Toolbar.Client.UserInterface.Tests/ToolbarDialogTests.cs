/*
 * Exercises the toolbar's dialog view models on a host started with a simulated local system and a
 * set of user option definitions. Options declares three options: a required one tied to one
 * system, an optional one tied to the other system with a preset value, and a general one. Saved
 * options are written as key|Base64(value) lines to Configuration/user-settings.config under the
 * host folder. The tests read and write that file directly to check both directions. The
 * local-system test swaps the user data store for an in-memory one to see what the choice
 * persists.
 */
using System.IO.Abstractions;
using System.Text;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Services;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ixtarex.Toolbar.Client.UserInterface.Tests;

/// <summary>User options, the user data store, diagnostics, user details, about and the choice of local system.</summary>
public class ToolbarDialogTests
{
    /// <summary>
    /// Used both as the owners of options in Options and as the names the selection dialog lists.
    /// </summary>
    private const string Tpp = "TPP SystmOne", Altatec = "ALTATEC Web";

    /// <summary>
    /// The indexed keys form the conneQt:UserOptions:Values array in configuration. Entry 1 also
    /// gets a value of 12 under its own key, so the save test can show that another system's option
    /// survives.
    /// </summary>
    private static readonly Dictionary<string, string?> Options = new()
    {
        ["conneQt:UserOptions:Values:0:Key"] = "tpp:ClinicianCode", ["conneQt:UserOptions:Values:0:DisplayName"] = "Clinician code",
        ["conneQt:UserOptions:Values:0:IsRequired"] = "true", ["conneQt:UserOptions:Values:0:LocalSystemConnection"] = Tpp,
        ["conneQt:UserOptions:Values:1:Key"] = "altatec:Room", ["conneQt:UserOptions:Values:1:DisplayName"] = "Room",
        ["conneQt:UserOptions:Values:1:LocalSystemConnection"] = Altatec, ["altatec:Room"] = "12",
        ["conneQt:UserOptions:Values:2:Key"] = "general:Printer", ["conneQt:UserOptions:Values:2:DisplayName"] = "Printer",
    };

    [Fact]
    public async Task Saving_the_user_options_writes_the_delimited_file_and_lets_the_user_log_in()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true, settings: Options);
        var login = program.Get<LogInUserControlViewModel>();
        // At start the required option 0 has no value, so login reports it missing and offers the
        // options configuration.
        Assert.True(login.IsUserOptionsMissingMandatoryValues && login.IsUserOptionsConfigurationVisible);
        var options = program.Get<UserOptionsWindowViewModel>();
        // Only options for the current system and those with no system are listed, so entry 1 is
        // absent.
        Assert.Equal(["tpp:ClinicianCode", "general:Printer"], options.Items.Select(x => x.Id));

        // Surrounding spaces are trimmed on save, as the later check for C123 shows.
        options.Items[0].CurrentValue = " C123 ";
        await options.SaveCommand.ExecuteAsync();

        Assert.True(options.ShouldClose);
        Assert.False(login.IsUserOptionsMissingMandatoryValues);
        Assert.True(login.LoginCommand.CanExecute(null));
        // The saved value is readable through IConfiguration straight after the save.
        Assert.Equal("C123", program.Get<IConfiguration>()["tpp:ClinicianCode"]);
        // The blank printer is left out; the other system's option is kept.
        Assert.Equal(["tpp:ClinicianCode|" + Base64("C123"), "altatec:Room|" + Base64("12")], File.ReadAllLines(OptionsFile(program)));
    }

    [Fact]
    public async Task The_user_options_file_loads_only_key_and_value_lines_and_a_cleared_value_is_missing_again()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true, settings: Options);
        // Only lines with exactly one separator load. The line without one, the line with two, and
        // the blank line are skipped, so key a never reaches configuration. The reload that
        // follows picks up this file written outside the program.
        File.WriteAllLines(OptionsFile(program), ["tpp:ClinicianCode|" + Base64("C9"), "no separator", "a|b|c", "", "general:Printer|" + Base64("P1")]);
        ((IConfigurationRoot)program.Get<IConfiguration>()).Reload();

        var options = program.Get<UserOptionsWindowViewModel>();
        Assert.Equal(["C9", "P1"], options.Items.Select(x => x.CurrentValue));
        Assert.Null(program.Get<IConfiguration>()["a"]);

        // A whitespace-only value counts as cleared: the required option becomes missing again and
        // its line is dropped from the file.
        options.Items[0].CurrentValue = "  ";
        await options.SaveCommand.ExecuteAsync();
        Assert.True(program.Get<LogInUserControlViewModel>().IsUserOptionsMissingMandatoryValues);
        Assert.DoesNotContain(File.ReadAllLines(OptionsFile(program)), x => x.StartsWith("tpp:"));
    }

    [Fact]
    public void The_user_data_store_keeps_values_in_its_file_until_they_are_removed()
    {
        // The store uses the real file system, so a unique key keeps this test apart from values
        // already there.
        var key = "test-" + Guid.NewGuid();
        // Each call builds a new instance, so every check uses an instance other than the one that
        // wrote.
        IUserDataStore Store() => new LocalJsonFileUserStoredData(new FileSystem(), NullLogger<LocalJsonFileUserStoredData>.Instance);

        Store().SetValue(key, "kept");
        Assert.True(Store().TryGetValue(key, out var value));
        Assert.Equal("kept", value);

        ((LocalJsonFileUserStoredData)Store()).SetValue(key, null);
        // Passing null through the concrete type, whose interface SetValue takes a non-null
        // string, removes the key.
        Assert.False(Store().TryGetValue(key, out _));
    }

    [Fact]
    public async Task Choosing_another_local_system_stores_it_and_the_labels_and_options_follow()
    {
        // The in-memory store lets the test read back what the selection persists without touching
        // a real user file.
        var store = new MemoryStore();
        await using var program = await ProgramHost.StartAsync(systmOne: true, settings: Options,
            configure: s => s.Replace(ServiceDescriptor.Singleton<IUserDataStore>(store)));
        await program.Get<ToolbarWindowViewModel>().ShowAboutCommand.ExecuteAsync();
        Assert.Single(program.Windows.Of<AboutToolbarShowEvent>());
        Assert.Equal(Tpp, program.Get<AboutDialogViewModel>().PasImplementation);
        var main = program.Get<MainWindowViewModel>();
        Assert.True(main.SupportsChangingLocalSystemConnection);
        await main.LaunchLocalSystemSelectionCommand.ExecuteAsync();
        Assert.Single(program.Windows.Of<LocalSystemSelectionRequestedEvent>());
        var dialog = program.Get<SelectLocalSystemProviderDialogViewModel>();
        // The dialog lists both systems and preselects the one in use.
        Assert.Equal([Altatec, Tpp], dialog.LocalSystemNames);
        Assert.Equal(Tpp, dialog.CurrentLocalSystemName);

        dialog.CurrentLocalSystemName = Altatec;
        await dialog.OkCommand.ExecuteAsync();

        Assert.True(dialog.ShouldClose);
        Assert.Equal(Altatec, program.Get<ISupportChangingSelectedLocalSystemConnection>().GetLocalSystemConnectionName());
        // The choice is persisted under the LocalSystemConnectionName key of the user data store.
        Assert.Equal(Altatec, store.Values["LocalSystemConnectionName"]);
        // The version label, the about dialog and the option requirements all follow the new
        // choice without a restart.
        Assert.Contains(Altatec, program.Get<ApplicationVersionLabelViewModel>().VersionText);
        var about = program.Get<AboutDialogViewModel>();
        Assert.Equal(Altatec, about.PasImplementation);
        Assert.False(string.IsNullOrWhiteSpace(about.ProductVersion));
        // The required option belongs to TPP, so nothing is missing for ALTATEC.
        Assert.False(program.Get<LogInUserControlViewModel>().IsUserOptionsMissingMandatoryValues);
    }

    [Fact]
    public async Task Diagnostics_run_the_checks_that_registration_allows_and_report_each_result()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        await program.Get<MainWindowViewModel>().LaunchDiagnosticsCommand.ExecuteAsync();
        Assert.Single(program.Windows.Of<DiagnosticsRequestedEvent>());
        var unregistered = program.Get<DiagnosticsViewModel>();
        // While unregistered, only one check runs, and it passes.
        await unregistered.StartDiagnosticsCommand.ExecuteAsync();
        var platform = Assert.Single(unregistered.DiagnosticSteps);
        Assert.True(platform.IsSuccessful);

        Assert.True((await program.RegisterAsync()).IsSuccess);
        var diagnostics = program.Get<DiagnosticsViewModel>();
        // A new view model is initialized after registering so it shows the client ID. The
        // simulated local system is then disposed, so the PAS check is the one that fails.
        await diagnostics.InitializeAsync(CancellationToken.None);
        await program.SystmOne!.DisposeAsync();
        await diagnostics.StartDiagnosticsCommand.ExecuteAsync();

        Assert.StartsWith("Client ID: ", diagnostics.ClientIdLabel);
        // With registration, four checks run, and every one except the PAS check reports
        // completion.
        Assert.Equal(4, diagnostics.DiagnosticSteps.Count);
        var pas = Assert.Single(diagnostics.DiagnosticSteps, x => x.IsFailure);
        Assert.Equal("Can communicate with local PAS?", pas.Name);
        Assert.StartsWith("Port used to communicate with Toolbar was not found", pas.Message);
        Assert.All(diagnostics.DiagnosticSteps.Where(x => x != pas), x => Assert.Equal("Completed successfully.", x.Message));
        Assert.False(diagnostics.DiagnosticsInProgress);
    }

    [Fact]
    public async Task User_details_show_the_logged_in_user_and_clear_at_logout()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        await program.LoginAsync();
        var toolbar = program.Get<ToolbarWindowViewModel>();
        await toolbar.UserDetailsCommand.ExecuteAsync();
        Assert.Single(program.Windows.Of<UserDetailsRequestedEvent>());
        var details = program.Get<UserDetailsDialogViewModel>();

        // All three fields come from the user the host logged in.
        Assert.Equal(("asmith", "SMITH, Alex", "Riverside Surgery"), (details.UserName, details.FullName, details.Organisation));

        await toolbar.LogoutCommand.ExecuteAsync();
        // Logout clears all three fields on the same view model instance, so an open dialog
        // updates without being reopened.
        Assert.Equal((null, null, null), (details.UserName, details.FullName, details.Organisation));
    }

    /// <summary>
    /// The same path the options save writes to, relative to the host's folder.
    /// </summary>
    private static string OptionsFile(ProgramHost program) => Path.Combine(program.Folder, "Configuration", "user-settings.config");

    /// <summary>
    /// Values are stored as Base64 of their UTF-8 bytes, so the tests build expected lines the same
    /// way.
    /// </summary>
    private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    /// <summary>
    /// A minimal IUserDataStore over a dictionary. SetValue overwrites an existing key, and nothing
    /// is persisted beyond the instance.
    /// </summary>
    private sealed class MemoryStore : IUserDataStore
    {
        public Dictionary<string, string> Values { get; } = [];

        public bool TryGetValue(string key, out string? value) => Values.TryGetValue(key, out value);

        public void SetValue(string key, string value) => Values[key] = value;
    }
}
