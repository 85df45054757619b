using Microsoft.Extensions.DependencyInjection;
using MediatR;
using Ixtarex.Toolbar.Client.Integration.Events;
using Ixtarex.Toolbar.Client.Services.Diagnostics;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.Services.Widgets;
using Ixtarex.Toolbar.Client.UseCases.Diagnostics;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UseCases.Login;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using Sender = Ixtarex.Toolbar.Client.UseCases.ImportDocument.Sender;

namespace Ixtarex.Toolbar.Client.Services.Tests;

public class ServicesJobTests
{
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task Login_fetches_the_widgets_the_organisation_holds_credentials_for()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        await toolbar.LoginAsync();

        var widgets = toolbar.Get<IWidgetService>().GetAvailableWidgets();

        // globex/bookings needs patient data and the organisation holds no credentials for globex.
        Assert.Equal(["Notes", "Forms", "News"], widgets.Select(x => x.Name.Value));
        Assert.Equal([1, 2, 4], widgets.Select(x => x.Order));
        var notes = widgets.First();
        Assert.Equal("acme", notes.ThirdParty.Value);
        Assert.Equal([WidgetSubscriptionEvent.SubjectContextSelected], notes.SubscribedEvents);
        Assert.Equal("image/svg+xml", notes.CustomIcon.ContentType);
    }

    [Fact]
    public async Task A_patient_change_raises_the_alert_of_a_subscribed_widget_that_has_news_of_the_patient()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        await toolbar.LoginAsync();

        await toolbar.Get<IMediator>().Publish(new SubjectContextChangedEvent(FakeClinicalSystem.Patient));

        var alerts = toolbar.Get<IWidgetService>().GetAvailableWidgets().ToDictionary(x => x.Name.Value, x => x.AlertStatus);
        Assert.Equal(WidgetAlertStatus.Display, alerts["Notes"]);
        Assert.Equal(WidgetAlertStatus.None, alerts["News"]);
    }

    [Fact]
    public async Task Selecting_a_widget_opens_its_launch_url_with_the_patient_or_reports_it_blocked()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        await toolbar.LoginAsync();
        var widgets = toolbar.Get<IWidgetService>().GetAvailableWidgets().ToDictionary(x => x.Name.Value);
        var useCase = toolbar.Get<SelectWidgetUseCase>();

        var opened = await useCase.ExecuteAsync(widgets["Notes"], None);
        var blocked = await useCase.ExecuteAsync(widgets["Forms"], None);

        Assert.True(opened.IsSuccess);
        var shown = Assert.Single(toolbar.Display.Shown);
        Assert.Equal("widgets.acme.example", shown.Host);
        Assert.Contains("patient=9434765919", shown.Query);
        Assert.Contains("token=", shown.Query);
        Assert.True(blocked.IsFailure);
        Assert.Equal(SelectWidgetUseCaseFailureReason.WidgetBlockedByOrganisationPreference, blocked.Error.Reason);
    }

    [Fact]
    public async Task Pending_messages_download_to_disk_and_leave_the_list_once_their_status_is_set()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        var user = await toolbar.LoginAsync();
        var server = toolbar.Get<IServerCommunications>();

        var pending = (await server.GetMessagesAsync(user, None)).Value.PendingMessages;
        Assert.Equal(["m-1", "m-2"], pending.Select(x => x.MessageId));
        var message = pending[0];
        var request = new ImportDocumentRequest(
            new ImportDocumentMetaData(message.EffectiveTime, new MessageId(message.MessageId), new LocalPatientInstanceId("P-77", "Local"),
                new Sender(message.Sender.Name!, message.Sender.Id.Value), new MessageTopic(message.Topic), message.Body!.Content!),
            message.Attachments.Select(a => new AttachmentDetails(new AttachmentId(a.Id), a.MimeType, a.FileName, a._links.Self.Href)).ToList(),
            []);
        var prepare = toolbar.Get<IPrepareDocumentForImport>();

        var files = (await prepare.ExecuteAsync(user, request, None)).Value;
        Assert.Equal(["letter.txt", "consultation.txt"], files.Select(x => x.SourceFile.Name));
        Assert.Equal("Dear Doctor, your patient was discharged today.", File.ReadAllText(files.First().SourceFile.FullName));
        Assert.True((await prepare.CleanUpDocumentResourcesAsync(request.MetaData, files, None)).IsSuccess);
        Assert.False(files.First().SourceFile.Directory!.Exists);

        Assert.True((await server.SetMessageStatusAsync(user, new SetMessageStatusRequest(new MessageId("m-1"), MessageStatus.Completed), None)).IsSuccess);
        Assert.True((await server.SetMessageStatusAsync(user, new SetMessageStatusRequest(new MessageId("m-2"), MessageStatus.Rejected, MessageSubStatus.AutoImport, "No patient"), None)).IsSuccess);
        Assert.True((await server.SetMessageStatusAsync(user, new SetMessageStatusRequest(new MessageId("m-9"), MessageStatus.Completed), None)).IsFailure);
        Assert.Empty((await server.GetMessagesAsync(user, None)).Value.PendingMessages);
    }

    [Fact]
    public async Task A_missing_attachment_fails_the_whole_download()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        var user = await toolbar.LoginAsync();
        var request = new ImportDocumentRequest(
            new ImportDocumentMetaData(DateTimeOffset.UtcNow, new MessageId("m-1"), new LocalPatientInstanceId("P-77", "Local"),
                new Sender("Acme Ltd", "acme"), new MessageTopic("Discharge summary"), "text"),
            [new AttachmentDetails(new AttachmentId("a-1"), "text/plain", "letter.txt", new Uri("x:/")),
             new AttachmentDetails(new AttachmentId("a-404"), "text/plain", "gone.txt", new Uri("x:/"))],
            []);

        var result = await toolbar.Get<IPrepareDocumentForImport>().ExecuteAsync(user, request, None);

        Assert.True(result.IsFailure);
    }

    [Fact]
    public async Task Login_is_refused_until_the_user_accepts_the_current_licence_agreement()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        Assert.True((await toolbar.RegisterAsync()).IsSuccess);
        var login = toolbar.Get<LoginUseCase>();
        var identity = (await login.GetUserAsync(None)).Value;

        var status = (await login.QueryLicenseStatusAsync(identity, None)).Value;
        Assert.False(status.IsCurrentLicenseAccepted);
        Assert.False(status.HasAcceptedOldLicenseVersion);
        await Assert.ThrowsAsync<InvalidOperationException>(() => login.LoginAsync(identity, status, None));
        Assert.False(toolbar.Get<ILoggedInUserStore>().TryGetUserPrincipal(out _));

        var accepted = (await login.AcceptLicenseAsync(identity, status, None)).Value;
        Assert.True(accepted.IsCurrentLicenseAccepted);
        Assert.True((await login.QueryLicenseStatusAsync(identity, None)).Value.IsCurrentLicenseAccepted);
        await login.LoginAsync(identity, accepted, None);
        Assert.True(toolbar.Get<ILoggedInUserStore>().TryGetUserPrincipal(out _));
    }

    [Fact]
    public async Task The_licence_status_cannot_be_read_before_this_machine_is_registered()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        var login = toolbar.Get<LoginUseCase>();
        var identity = (await login.GetUserAsync(None)).Value;

        Assert.True((await login.QueryLicenseStatusAsync(identity, None)).IsFailure);
    }

    [Fact]
    public async Task Pre_approved_messaging_gives_a_code_lists_applications_and_revokes_one()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        var user = await toolbar.LoginAsync();
        var query = toolbar.Get<QueryThirdPartyApplicationsUseCase>();
        var revoke = toolbar.Get<RevokePermissionUseCase>();

        var code = (await toolbar.Get<RequestCodeUseCase>().GenerateCodeAsync(user, None)).Value;
        Assert.Matches("^[A-Z]{4}-[0-9]{4}$", code.Code);
        Assert.True(code.ExpiresAt > DateTime.UtcNow);

        var applications = (await query.QueryAsync(user, None)).Value.ToList();
        Assert.Equal(["app-1", "app-2"], applications.Select(x => x.Id));
        Assert.Equal(new DateTime(2026, 5, 3, 8, 0, 0, DateTimeKind.Utc), applications[0].LastUsedTimestamp.Value);
        Assert.True(applications[1].LastUsedTimestamp.HasNoValue);

        Assert.True((await revoke.ExecuteAsync(user, applications[0], None)).IsSuccess);
        Assert.Equal(["app-2"], (await query.QueryAsync(user, None)).Value.Select(x => x.Id));
        Assert.True((await revoke.ExecuteAsync(user, applications[0], None)).IsFailure);
    }

    [Fact]
    public async Task Diagnostics_reach_the_platform_but_its_authenticated_endpoint_only_once_registered()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        var checks = toolbar.Get<IEnumerable<DiagnosticsInstance>>().ToList();
        var ping = checks.OfType<VerifyCanCallBackendPlatformDiagnosticCheck>().Single();
        var authCheck = checks.OfType<VerifyCanCallBackendAuthCheckEndpointDiagnosticCheck>().Single();

        Assert.True((await ping.RunDiagnosticsAsync(None)).IsSuccess);
        Assert.Equal("Failed to call the platform's authenticated endpoint.", (await authCheck.RunDiagnosticsAsync(None)).Error);

        Assert.True((await toolbar.RegisterAsync()).IsSuccess);
        Assert.True((await authCheck.RunDiagnosticsAsync(None)).IsSuccess);
    }
}
