/*
 * Drives the toolbar's pending-message flow through ProgramHost with the desktop system's data
 * loaded. A background job downloads messages for the logged-in user, and the toolbar badge and
 * the list show them. The preview resolves the message's patient and steps through its
 * attachments. Accepting a message files it into the open patient's record and completes it on the
 * server, while rejecting one sends the reason the user gave. Helpers build bare messages, read
 * the server's message state, and replace the download handler or the reject dialog; Wait polls
 * until a condition holds.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UserInterface.Commands;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Properties;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Patient;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Ixtarex.Toolbar.Client.UserInterface.Tests;

/// <summary>Pending messages: background download, toolbar badge and list, preview, accept into the open record, reject (TPP's SystmOne).</summary>
public class MessageJobTests
{
    /// <summary>
    /// NHS number of the patient whose record is open in the desktop data; Bare uses it by default
    /// for a message's subject.
    /// </summary>
    private const string OpenNhsNumber = "9434765919";

    [Fact]
    public async Task Background_download_lists_the_messages_of_known_senders_and_previews_one_with_its_patient()
    {
        // Added as an extra DownloadLatestMessagesCommand handler, so it is run with the real one
        // and counts each background download.
        var failsOnce = new FailsOnce();
        // An update frequency of 0.2 s makes the background download repeat often enough for the
        // waits below to finish quickly.
        await using var program = await ProgramHost.StartAsync(systmOne: true, start: true,
            settings: new Dictionary<string, string?> { ["conneQt:messages:UpdateFrequency"] = "00:00:00.2" },
            configure: s => s.AddSingleton<INotificationHandler<DownloadLatestMessagesCommand>>(failsOnce));
        await program.LoginAsync();
        var list = program.Get<DocumentListDialogViewModel>();

        // Only one message reaches the list; m-2 is rejected on the server instead of being
        // listed.
        await Wait.UntilAsync(() => list.DownloadedMessages.Count == 1);
        // A download that throws once does not end the background download.
        await Wait.UntilAsync(() => failsOnce.Calls > 1);
        // DisplayMessagesNotification is the badge, and ShowMessagesCommand must raise exactly one
        // MessageListRequestedEvent to the windows.
        var toolbar = program.Get<ToolbarWindowViewModel>();
        Assert.True(toolbar.DisplayMessagesNotification);
        await toolbar.ShowMessagesCommand.ExecuteAsync();
        Assert.Single(program.Windows.Of<MessageListRequestedEvent>());

        // globex holds no credentials for TPP: its message is rejected on the server, silently.
        var row = Assert.Single(list.DownloadedMessages);
        Assert.Equal(("Acme Ltd", OpenNhsNumber, "Discharged home after a short stay."), (row.SenderOrganisationName, row.ExternalPatientIdentifier.Value, row.Summary));
        // The server-side rejection happens during the background download, so its status is
        // polled instead of being read once.
        await Wait.UntilAsync(() => Message(program, "m-2").Status == "REJECTED");
        Assert.Equal("No credentials are available for this sender for the current PAS system.", Message(program, "m-2").Comment);

        // Selecting a row publishes MessageSelectedForPreviewEvent; the preview is then
        // initialised with the message that event carries, as a window would do.
        await list.OnMessageSelectedAsync(row, CancellationToken.None);
        var selected = Assert.Single(program.Windows.Of<MessageSelectedForPreviewEvent>()).Message;
        var preview = program.Get<DocumentPreviewDialogViewModel>();
        await preview.InitializeViewModelCommand.ExecuteAsync(selected);

        var patient = Assert.IsType<PatientPreviewUserControlViewModel>(preview.PatientContext);
        // The preview resolves the message's NHS number to a desktop patient and formats the name
        // as the surname in capitals, the first name, then the title in brackets.
        Assert.Equal((OpenNhsNumber, "DOE, Jane (Mrs)"), (patient.LocalSystemPatientIdentifier!.Value, patient.FullName));
        // The first attachment shown is a-1, and its location is the attachment path under this
        // host's server URL.
        Assert.Equal(new Uri(program.Server.Urls.First() + "/api/v1/messages/m-1/attachments/a-1"), preview.AttachmentContentLocation);
        Assert.Equal(("letter.txt", true, true), (preview.PreviewedFileName, preview.HasMultipleContent, preview.ImportAttachmentCommand.CanExecute(null)));
        Assert.NotEmpty(preview.ServerAccessTokens);
        // With two attachments, moving backwards from a-1 shows a-2 and moving forwards returns to
        // a-1.
        await preview.MoveBackwardsCommand.ExecuteAsync();
        Assert.Equal(("consultation.txt", "/api/v1/messages/m-1/attachments/a-2"), (preview.PreviewedFileName, preview.AttachmentContentLocation.AbsolutePath));
        await preview.MoveForwardsCommand.ExecuteAsync();
        Assert.Equal("letter.txt", preview.PreviewedFileName);

        // The same preview, given another message, shows that message's first attachment.
        var other = new Attachment { Id = "a-9", MimeType = "text/plain", FileName = "other.txt", _links = new Links { Self = new Link { Href = new Uri("https://x.example/a-9") } } };
        await preview.InitializeViewModelCommand.ExecuteAsync(Bare("m-9", OpenNhsNumber, other));
        // Here the location is the attachment's own self link, not a path under the server URL as
        // it was for m-1.
        Assert.Equal(("other.txt", new Uri("https://x.example/a-9")), (preview.PreviewedFileName, preview.AttachmentContentLocation));
    }

    [Fact]
    public async Task Accepting_files_the_message_into_the_open_patients_record_and_completes_it_on_the_server()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        await program.LoginAsync();
        var mediator = program.Get<IMediator>();
        // The download is published directly, so the message is in the MessageStore before it is
        // accepted.
        await mediator.Publish(new DownloadLatestMessagesCommand());

        // The open patient's local id is read from the desktop and passed to the accept command as
        // the filing target.
        var open = await mediator.Send(new GetActiveLocalPatientCommand(new ThirdPartyIdentifier("acme")));
        var message = program.Get<MessageStore>().GetById(new MessageId("m-1")).Value;
        var response = await mediator.Send(new AcceptImportMessageCommand(message, open.Value.Value.Id));

        // SystmOne files into the open record and leaves it open for the user to finish.
        Assert.Equal(ImportDocumentStatus.UserActionRequired, response.Outcome.Status);
        // The filed record is read back from the desktop data; Single requires exactly one entry,
        // and that entry holds an Encounter.
        var encounter = program.SystmOne!.Data.Find("NHSNumber", OpenNhsNumber)!.Record.Single().Element("Encounter")!;
        Assert.Equal("true", (string?)encounter.Attribute("leaveRecordOpen"));
        // The encounter must hold two Document or Note elements in total and one CodedEntry.
        Assert.Equal(("Discharge summary", 2, 1), ((string?)encounter.Attribute("topic"),
            encounter.Elements("Document").Count() + encounter.Elements("Note").Count(), encounter.Elements("CodedEntry").Count()));
        // The files that the Document paths name must no longer exist after filing.
        Assert.All(encounter.Elements("Document"), x => Assert.False(File.Exists((string?)x.Attribute("path"))));
        Assert.Equal("COMPLETED", Message(program, "m-1").Status);
        // Completing the message also removes it from the list.
        Assert.DoesNotContain(program.Get<DocumentListDialogViewModel>().DownloadedMessages, m => m.Message.Id == message.Id);
    }

    [Fact]
    public async Task Rejecting_from_the_preview_sends_the_reason_closes_it_and_refreshes_the_list()
    {
        // The dialog answers with this reason; a null reason would make the dialog report that it
        // was not confirmed.
        var box = new AnsweringMessageBox { RejectReason = "Wrong patient" };
        // Replace swaps the registered MessageBoxWrapper for this instance, so the rejection
        // dialog is answered without a window.
        await using var program = await ProgramHost.StartAsync(systmOne: true, configure: s => s.Replace(ServiceDescriptor.Singleton<MessageBoxWrapper>(box)));
        await program.LoginAsync();
        await program.Get<IMediator>().Publish(new DownloadLatestMessagesCommand());
        var preview = program.Get<DocumentPreviewDialogViewModel>();
        await preview.InitializeViewModelCommand.ExecuteAsync(program.Get<MessageStore>().GetById(new MessageId("m-1")).Value);

        await preview.RejectAttachmentCommand.ExecuteAsync();

        // ShouldClose is set once the server has taken the rejection.
        Assert.True(preview.ShouldClose);
        Assert.Equal(("REJECTED", "Wrong patient"), (Message(program, "m-1").Status, Message(program, "m-1").Comment));
        // The list is refreshed after the rejection, which leaves it empty here.
        Assert.Empty(program.Get<DocumentListDialogViewModel>().DownloadedMessages);
    }

    [Fact]
    public async Task Accepting_a_message_without_attachments_or_rejecting_one_the_server_refuses_fails_with_the_programs_text()
    {
        var box = new AnsweringMessageBox { RejectReason = "Not ours" };
        await using var program = await ProgramHost.StartAsync(systmOne: true, configure: s => s.Replace(ServiceDescriptor.Singleton<MessageBoxWrapper>(box)));
        await program.LoginAsync();
        // Bare("m-1") has no attachments, so the accept fails with the attachment-not-found text
        // and nothing is filed.
        var accepted = await program.Get<IMediator>().Send(new AcceptImportMessageCommand(Bare("m-1"), new LocalPatientInstanceId(OpenNhsNumber, "NhsNumber")));
        Assert.Equal((ImportDocumentStatus.Failure, Resources.AcceptMessageImportErrorReason_AttachmentNotFound), (accepted.Outcome.Status, accepted.Outcome.UserFacingMessage));
        Assert.Empty(program.SystmOne!.Data.Find("NHSNumber", OpenNhsNumber)!.Record);

        var preview = program.Get<DocumentPreviewDialogViewModel>();
        // The server refuses the rejection of m-404, so the preview stays open and shows the
        // unknown-error text.
        await preview.InitializeViewModelCommand.ExecuteAsync(Bare("m-404"));
        await preview.RejectAttachmentCommand.ExecuteAsync();
        Assert.False(preview.ShouldClose);
        Assert.Equal(Resources.RejectMessageImportErrorReason_Unknown, preview.UserMessage.Message);
    }

    [Fact]
    public async Task Logging_out_empties_the_message_list()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        await program.LoginAsync();
        var mediator = program.Get<IMediator>();
        await mediator.Publish(new DownloadLatestMessagesCommand());
        Assert.Single(program.Get<DocumentListDialogViewModel>().DownloadedMessages);

        // Logging out clears both the view model's list and the MessageStore.
        await program.Get<LoggedInUserStore>().LogoutAsync(CancellationToken.None);

        Assert.Empty(program.Get<DocumentListDialogViewModel>().DownloadedMessages);
        Assert.Equal(0, program.Get<MessageStore>().GetCount());
    }

    [Fact]
    public async Task A_preview_whose_patient_is_not_found_can_use_the_open_patient_instead()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        await program.LoginAsync();
        var preview = program.Get<DocumentPreviewDialogViewModel>();
        var attachment = new Attachment { Id = "a-1", MimeType = "text/plain", FileName = "a.txt", _links = new Links { Self = new Link { Href = new Uri("https://x.example/a") } } };

        // An NHS number that no desktop patient has gives the not-found control, and import stays
        // disabled until a patient is chosen.
        await preview.InitializeViewModelCommand.ExecuteAsync(Bare("m-9", "9999999999", attachment));
        Assert.IsType<PatientNotFoundUserControlViewModel>(preview.PatientContext);
        Assert.False(preview.ImportAttachmentCommand.CanExecute(null));

        // UseCurrentSubject puts the desktop's open patient in place of the one the message names,
        // which enables import.
        await preview.UseCurrentSubjectCommand.ExecuteAsync();
        Assert.Equal(OpenNhsNumber, Assert.IsType<PatientPreviewUserControlViewModel>(preview.PatientContext).LocalSystemPatientIdentifier!.Value);
        Assert.True(preview.ImportAttachmentCommand.CanExecute(null));

        // Once nothing is open and the cached answer has expired, using the current subject falls
        // back to not-found with the no-value text.
        program.SystmOne!.Data.OpenPatient = null;
        await Task.Delay(300); // past the TPP cache lifetime (0.1 s in ProgramHost)
        await preview.UseCurrentSubjectCommand.ExecuteAsync();
        Assert.IsType<PatientNotFoundUserControlViewModel>(preview.PatientContext);
        Assert.Equal(Resources.DocumentPreview_UseCurrentPatient_NoValue, preview.UserMessage.Message);
    }

    /// <summary>
    /// Builds a pending message with a ClientId sender and a VerifiedNhsNumber subject; with no
    /// attachments given, its Attachments array is empty.
    /// </summary>
    private static AvailableMessage Bare(string id, string nhsNumber = OpenNhsNumber, params Attachment[] attachments) => new(new PendingMessage
    {
        MessageId = id, Topic = "Note", Sender = new Client.Services.Server.Sender { Id = new Id { Value = "acme", Type = "ClientId" } },
        Subject = new Subject { Id = new Id { Value = nhsNumber, Type = "VerifiedNhsNumber" } }, Attachments = attachments,
    });

    /// <summary>
    /// Reads the message as the server holds it; the server updates its Status and Comment when the
    /// message is completed or rejected.
    /// </summary>
    private static ToolbarServer.MessageSeed Message(ProgramHost program, string id) =>
        program.ServerState.Seed.Messages.Single(x => x.MessageId == id);

    /// <summary>A download handler that throws on its first run, as on a transient fault.</summary>
    private sealed class FailsOnce : INotificationHandler<DownloadLatestMessagesCommand>
    {
        /// <summary>
        /// A public field, so that Interlocked can increment it by reference even when downloads
        /// run concurrently.
        /// </summary>
        public int Calls;

        /// <summary>
        /// Only the first call throws; every later call completes at once.
        /// </summary>
        public Task Handle(DownloadLatestMessagesCommand notification, CancellationToken cancellationToken) =>
            Interlocked.Increment(ref Calls) == 1 ? throw new HttpRequestException("The server could not be reached") : Task.CompletedTask;
    }

    /// <summary>The rejection dialog, answered as the user would (its signature names no WPF type).</summary>
    private sealed class AnsweringMessageBox : MessageBoxWrapper
    {
        public string? RejectReason { get; set; }

        /// <summary>
        /// Success is true only when a reason is set, and the reason is returned as given or as
        /// None.
        /// </summary>
        public override (bool Success, Maybe<string> Reason) ShowRejectAttachmentsDialog(LocalPatientInstance subject, bool hasMultipleAttachments, string defaultReason) =>
            (RejectReason is not null, RejectReason ?? Maybe<string>.None);
    }
}

/// <summary>
/// Checks the condition every 50 ms; when the 30 s token is cancelled, Task.Delay throws
/// TaskCanceledException and the test fails.
/// </summary>
public static class Wait
{
    /// <summary>Polls until the condition holds, failing after 30 s.</summary>
    public static async Task UntilAsync(Func<bool> condition)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        while (!condition())
        {
            await Task.Delay(50, timeout.Token);
        }
    }
}
