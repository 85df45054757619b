/*
 * Tests drive pre-approved messaging through a hosted program: opening the dialog from the
 * toolbar, moving through its code and approved-application views, revoking a permission, and
 * downloading instant messages. Each test starts its own host with the clinical system attached
 * and logs in first, because the dialog and the downloads act for a logged-in user. Server-side
 * messages are seeded and then read back through program.ServerState.Seed.Messages, so a test can
 * set up the inputs and then check the statuses the program reported. Results the user would see
 * are read from program.Windows toasts and from the clinical system's patient records.
 */
using System.Text.Json;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Services.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs.PreApprovedMessaging;
using MediatR;
using ToolbarServer;

namespace Ixtarex.Toolbar.Client.UserInterface.Tests;

/// <summary>Pre-approved messaging: the dialog's code and approved applications, revoking, automatic import of instant messages.</summary>
public class PreApprovedMessagingTests
{
    [Fact]
    public async Task The_dialog_shows_a_code_and_the_approved_applications_and_a_revoked_one_leaves_the_list()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        var user = await program.LoginAsync();
        // Running the command publishes a show event, and exactly one such window event proves the
        // dialog was requested once.
        await program.Get<ToolbarWindowViewModel>().ShowPreApprovedMessagesCommand.ExecuteAsync();
        Assert.Single(program.Windows.Of<PreApprovedMessagesShowEvent>());
        var dialog = program.Get<PreApprovedMessagesDialogViewModel>();
        // The dialog opens on the selection view, and its commands replace CurrentUserControl, so
        // each later step reads its view back from the dialog.
        var selection = Assert.IsType<PreApprovedMessageSelectionViewModel>(dialog.CurrentUserControl);

        await selection.ShowCodeGeneratorCommand.ExecuteAsync();
        var code = Assert.IsType<PreApprovedMessageCodeViewModel>(dialog.CurrentUserControl);
        await code.StartCommand.ExecuteAsync();
        // The code is fetched asynchronously, so the test polls until nothing is pending rather
        // than reading an empty code.
        await Wait.UntilAsync(() => !code.IsCodePending);
        // The expected shape is four capital letters, a hyphen and four digits, for example
        // "ABCD-1234".
        Assert.Matches("^[A-Z]{4}-[0-9]{4}$", code.CurrentCode);
        Assert.False(code.CodeLifetime.HasExpired());
        await code.StopCommand.ExecuteAsync();
        // A code whose fetch is still running when the user logs out is not kept for the next tick to show.
        var fetch = code.CreateNewTokenIfNeededAsync();
        await code.Handle(new UserLogoutEvent(user), CancellationToken.None);
        // The fetch is awaited only after the logout has been handled, so its result arrives after
        // the user has gone.
        await fetch;
        code.RotateNextTokenIfRequired();
        // An empty code that is still pending after a rotation shows the late fetch result was
        // dropped.
        Assert.Equal((string.Empty, true), (code.CurrentCode, code.IsCodePending));

        await selection.ShowApprovedThirdPartyApplicationsCommand.ExecuteAsync();
        var applications = Assert.IsType<ApprovedThirdPartyApplicationsListControlViewModel>(dialog.CurrentUserControl);
        await applications.GetApplicationsCommand.ExecuteAsync();
        Assert.Equal(["Acme Monitor", "Globex Portal"], applications.ApprovedThirdPartyApplications.Select(x => x.ApplicationName));
        // Dates line up with the names above, and the second application has no last import, so
        // its date is null.
        Assert.Equal([new DateTime(2026, 5, 3, 8, 0, 0), null], applications.ApprovedThirdPartyApplications.Select(x => x.DateOfLastImport));

        var revoke = program.Get<RevokePermissionUseCase>();
        var acme = applications.ApprovedThirdPartyApplications[0].DomainModel;
        Assert.True((await revoke.ExecuteAsync(user, acme, CancellationToken.None)).IsSuccess);
        // Revoking the same application a second time returns a failure, not a repeated success.
        Assert.True((await revoke.ExecuteAsync(user, acme, CancellationToken.None)).IsFailure);
        await applications.GetApplicationsCommand.ExecuteAsync();
        Assert.Equal(["Globex Portal"], applications.ApprovedThirdPartyApplications.Select(x => x.ApplicationName));
        // A null ErrorMessage shows that the refetch after the revoke itself succeeded.
        Assert.Null(applications.ErrorMessage);
    }

    [Fact]
    public async Task Instant_messages_are_imported_in_the_background_and_the_user_is_told()
    {
        // The start flag runs the program's background work, and an update frequency of 0.2
        // seconds lets a download happen well within the wait.
        await using var program = await ProgramHost.StartAsync(systmOne: true, start: true,
            settings: new Dictionary<string, string?> { ["conneQt:InstantMessaging:UpdateFrequency"] = "00:00:00.2" });
        await program.LoginAsync();

        await Wait.UntilAsync(() => program.Windows.Toasts.Count > 0);

        var toast = Assert.Single(program.Windows.Toasts);
        Assert.Equal("Document received", toast.Title.Value);
        // The open record is left for the user to finish, so the toast carries SystmOne's instruction.
        Assert.True(toast.UserActionRequiredMessage.HasValue);
        // After the automatic import, the seeded message im-1 has been marked COMPLETED on the
        // server.
        Assert.Equal("COMPLETED", program.ServerState.Seed.Messages.Single(x => x.MessageId == "im-1").Status);
        var filed = program.SystmOne!.Data.Find("NHSNumber", "9434765919")!.Record.Single().Element("Encounter")!;
        Assert.Equal("163020007", (string?)filed.Element("CodedEntry")!.Attribute("code"));
    }

    [Fact]
    public async Task Instant_messages_that_cannot_be_imported_are_rejected_or_kept_and_the_user_is_told()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        await program.LoginAsync();
        var messages = program.ServerState.Seed.Messages;
        // Marking im-1 completed keeps it out of this download, so only the two added messages can
        // raise toasts.
        messages.Single(x => x.MessageId == "im-1").Status = "COMPLETED";
        messages.Add(Instant("im-unknown-patient", "acme", "9999999999"));
        messages.Add(Instant("im-no-credentials", "globex", "9434765919"));

        // Publishing the command runs a single download directly, without waiting for a timer.
        await program.Get<IMediator>().Publish(new DownloadLatestInstantMessagesCommand());

        Assert.Equal(["Import Failure", "Import Failure"], program.Windows.Toasts.Select(x => x.Title.Value));
        var unknown = messages.Single(x => x.MessageId == "im-unknown-patient");
        // A patient who cannot be found is reported back as REJECTED, with the AutoImport
        // sub-status and the failure reason's name as the comment.
        Assert.Equal(("REJECTED", "AutoImport", nameof(AutomatedImportFailureReason.PatientNotFound)), (unknown.Status, unknown.SubStatus, unknown.Comment));
        // No credentials: nothing is sent to the server, the message waits for the next download.
        Assert.Equal("PENDING", messages.Single(x => x.MessageId == "im-no-credentials").Status);
        // The patient's empty record shows that the message without credentials was not filed.
        Assert.Empty(program.SystmOne!.Data.Find("NHSNumber", "9434765919")!.Record);
    }

    /// <summary>
    /// Builds an instant message for organisation A81001 with one coded reading; for example,
    /// Instant("x", "acme", "9999999999") sends from client id "acme" about NHS number 9999999999.
    /// </summary>
    private static MessageSeed Instant(string id, string sender, string nhsNumber) => new()
    {
        MessageId = id, OrganisationId = "A81001", Instant = true, EffectiveTime = DateTimeOffset.UtcNow, Topic = "Reading",
        Sender = Json($$"""{ "id": { "value": "{{sender}}", "type": "ClientId" }, "name": "{{sender}}" }"""),
        Subject = Json($$"""{ "id": { "value": "{{nhsNumber}}", "type": "VerifiedNhsNumber" } }"""),
        CodedDataItems = Json("""[ { "code": "163020007", "value": 131, "units": "mmHg" } ]"""),
    };

    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement;
}
