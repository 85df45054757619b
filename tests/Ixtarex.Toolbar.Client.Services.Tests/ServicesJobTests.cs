/*
 * Runs service-level jobs through ToolbarHarness, which joins the client's services to a toolbar
 * server running in-process and a fake clinical system: the widget list after login, widget alerts
 * on a patient change, attachment download for import, and the licence status. Each test starts
 * its own harness. Every test except the licence test logs in first, because those jobs need a
 * logged-in principal.
 */
using MediatR;
using Ixtarex.Toolbar.Client.Integration.Events;
using Ixtarex.Toolbar.Client.Services.Widgets;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.Login;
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
        // The orders are not renumbered to be consecutive after widgets are left out.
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

        // Publishes the event that patient tracking would, with the fake clinical system's patient
        // as the subject.
        await toolbar.Get<IMediator>().Publish(new SubjectContextChangedEvent(FakeClinicalSystem.Patient));

        var alerts = toolbar.Get<IWidgetService>().GetAvailableWidgets().ToDictionary(x => x.Name.Value, x => x.AlertStatus);
        // Notes subscribes to subject-context changes (asserted in the login test above) and gets
        // the alert; News stays at None.
        Assert.Equal(WidgetAlertStatus.Display, alerts["Notes"]);
        Assert.Equal(WidgetAlertStatus.None, alerts["News"]);
    }

    [Fact]
    public async Task A_missing_attachment_fails_the_whole_download()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        var user = await toolbar.LoginAsync();
        // Asks for two attachments. Going by the test name, "a-404" is the one the server does not
        // hold.
        var request = new ImportDocumentRequest(
            new ImportDocumentMetaData(DateTimeOffset.UtcNow, new MessageId("m-1"), new LocalPatientInstanceId("P-77", "Local"),
                new Sender("Acme Ltd", "acme"), new MessageTopic("Discharge summary"), "text"),
            [new AttachmentDetails(new AttachmentId("a-1"), "text/plain", "letter.txt", new Uri("x:/")),
             new AttachmentDetails(new AttachmentId("a-404"), "text/plain", "gone.txt", new Uri("x:/"))],
            []);

        var result = await toolbar.Get<IPrepareDocumentForImport>().ExecuteAsync(user, request, None);

        // One missing attachment is enough to fail the whole result, even though the other one
        // downloads.
        Assert.True(result.IsFailure);
    }

    [Fact]
    public async Task The_licence_status_cannot_be_read_before_this_machine_is_registered()
    {
        await using var toolbar = await ToolbarHarness.StartAsync();
        var login = toolbar.Get<LoginUseCase>();
        // Reads the clinical system's user without registering this machine first.
        var identity = (await login.GetUserAsync(None)).Value;

        Assert.True((await login.QueryLicenseStatusAsync(identity, None)).IsFailure);
    }
}
