/*
 * Checks two toolbar flows end to end on a started host. Widget selection runs with transfer
 * confirmation required. Its failure handler records reasons instead of showing a message box, so
 * the declined and blocked cases can be asserted. The update flow pins the current version and
 * replaces the package runner with one that only records paths. An offered update is therefore
 * downloaded and validated without running an installer.
 */
using System.Net.Http;
using Ixtarex.Msi.Update.Client;
using Ixtarex.Toolbar.Client.Services.Versioning;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using Ixtarex.Toolbar.Client.UserInterface.Services;
using Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Ixtarex.Toolbar.Client.UserInterface.Tests;

public class ToolbarTests
{
    [Fact]
    public async Task Selecting_a_toolbar_widget_opens_it_with_the_open_patient_once_the_user_confirms_the_transfer_or_reports_it_blocked()
    {
        var failures = new List<SelectWidgetUseCaseFailureReason>();
        await using var program = await ProgramHost.StartAsync(systmOne: true,
            settings: new Dictionary<string, string?> { ["conneQt:widgets:RequireSubjectDataTransferConfirmation"] = "true" },
            configure: s => s.Replace(ServiceDescriptor.Singleton<SelectWidgetUseCaseFailureReasonHandler>(new RecordFailure(failures))));
        await program.LoginAsync();
        var toolbar = program.Get<ToolbarWindowViewModel>();
        var notes = toolbar.Widgets.Single(x => x.Name == "Notes");

        // Declining the data transfer question opens no widget and records
        // UserDeclinedDataTransfer.
        program.Windows.ConfirmDataTransfer = false;
        await toolbar.WidgetSelectedCommand.ExecuteAsync(notes);
        Assert.Empty(program.Windows.Widgets);

        program.Windows.ConfirmDataTransfer = true;
        await toolbar.WidgetSelectedCommand.ExecuteAsync(notes);
        // The count includes the declined question from the first attempt, so the second selection
        // asked once more.
        Assert.Equal(2, program.Windows.DataTransferQuestions.Count);
        var (widget, launchUri, patient) = Assert.Single(program.Windows.Widgets);
        Assert.Equal("acme/notes", widget.Id.Value);
        Assert.True(patient.HasValue);
        // The launch URI carries the open patient and a token in its query.
        Assert.Equal("widgets.acme.example", launchUri.Host);
        Assert.Contains("patient=9434765919", launchUri.Query);
        Assert.Contains("token=", launchUri.Query);

        // Forms is blocked by organisation preference, so it is recorded as blocked and no second
        // widget window opens.
        await toolbar.WidgetSelectedCommand.ExecuteAsync(toolbar.Widgets.Single(x => x.Name == "Forms"));
        Assert.Equal([SelectWidgetUseCaseFailureReason.UserDeclinedDataTransfer, SelectWidgetUseCaseFailureReason.WidgetBlockedByOrganisationPreference], failures);
        Assert.Single(program.Windows.Widgets);
    }

    [Fact]
    public async Task An_update_offered_by_the_server_is_downloaded_checked_and_run_and_a_tampered_one_is_refused()
    {
        var run = new List<string>();
        await using var program = await ProgramHost.StartAsync(configure: services =>
        {
            services.Replace(ServiceDescriptor.Singleton<IVersionInformationService>(new FixedVersion("1.0.0.0+build")));
            services.Replace(ServiceDescriptor.Singleton<IPackageRunner>(new RecordRun(run)));
        });
        var updates = program.Get<ClientUpdateService>();
        using var http = new HttpClient();

        var update = await updates.CheckForUpdateAsync(CancellationToken.None);
        Assert.Equal("2.0.0.0", update?.Version);
        // The caller supplies the download. The callback copies the package from its Location into
        // the stream InstallAsync hands it, and InstallAsync returns true once the package is
        // accepted and run.
        Assert.True(await updates.InstallAsync(update!, async stream => await (await http.GetStreamAsync(update!.Location)).CopyToAsync(stream)));
        Assert.Equal([Path.GetFileName(update!.Location.LocalPath)], run.Select(Path.GetFileName));

        // Bytes that don't match the offered package fail with PackageValidationException, and the
        // runner is not called a second time.
        await Assert.ThrowsAsync<PackageValidationException>(() => updates.InstallAsync(update, stream => stream.WriteAsync("tampered"u8.ToArray()).AsTask()));
        Assert.Single(run);
    }

    private sealed record FixedVersion(string Version) : IVersionInformationService
    {
        public ApplicationVersion GetVersion() => new(Version, null);
    }

    /// <summary>
    /// Passes a MessageBoxWrapper to the base constructor, but the override only records the
    /// reason, so no box is shown.
    /// </summary>
    private sealed class RecordFailure(List<SelectWidgetUseCaseFailureReason> failures) : SelectWidgetUseCaseFailureReasonHandler(new MessageBoxWrapper())
    {
        public override void HandleFailureReason(SelectWidgetUseCaseError error) => failures.Add(error.Reason);
    }

    private sealed class RecordRun(List<string> run) : IPackageRunner
    {
        /// <summary>
        /// Records the full path and reports success as if the package ran.
        /// </summary>
        public bool Run(System.IO.Abstractions.IFileInfo target)
        {
            run.Add(target.FullName);
            return true;
        }
    }
}
