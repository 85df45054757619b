/*
 * Unit tests check user-interface rules without a hosted program. One test covers the error
 * responses sent to a widget when an automatic import fails. Another covers when a widget window
 * closes as patient selection changes. A third checks that the document preview dialog can be
 * built with no arguments. The widget window tests each build a view model around one fixed widget
 * and share a UserMessages whose logs go nowhere.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Patient;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ixtarex.Toolbar.Client.UserInterface.Tests;

public class UserInterfaceRulesTests
{
    /// <summary>
    /// NullLogger discards all output, so one instance can be shared by every test here.
    /// </summary>
    private static readonly UserMessages Messages = new(NullLogger<UserMessages>.Instance);

    [Fact]
    public void Every_automatic_import_failure_reason_answers_the_widget_with_its_own_message()
    {
        var request = new ApiConnectionRequest { ConnectionId = "c", RequestId = "r1", Token = "t", EncryptionKey = "k" };

        // Covering every enum value means any reason added later is checked too; the
        // distinct-message count must then equal the number of reasons.
        var responses = Enum.GetValues<AutomatedImportFailureReason>()
            .Select(reason => ApiErrorResponseFactory.CreateAutomaticImportFailureResponse(request, reason))
            .ToList();

        Assert.All(responses, r => Assert.Equal(("r1", "automatic-document-import-error"), (r.RequestId, r.ErrorCode)));
        Assert.Equal(responses.Count, responses.Select(r => r.ErrorMessage).Distinct().Count());
    }

    [Fact]
    public void A_widget_window_showing_a_patient_closes_when_another_patient_or_none_is_selected()
    {
        var patient = Patient("1");

        // A separate instance built from the same ids counts as the same patient, so the window
        // stays open.
        Assert.False(Selected(Maybe.From(patient), Maybe.From(Patient("1"))).ShouldClose);
        Assert.True(Selected(Maybe.From(patient), Maybe.From(Patient("2"))).ShouldClose);
        Assert.True(Selected(Maybe.From(patient), Maybe<LocalPatientInstance>.None).ShouldClose);
        // A window that shows no patient stays open whatever is selected.
        Assert.False(Selected(Maybe<LocalPatientInstance>.None, Maybe.From(Patient("2"))).ShouldClose);
    }

    [Fact]
    public void The_document_preview_can_be_made_without_its_services_as_a_designer_makes_it()
    {
        Assert.IsType<PatientSearchInProgressUserControlViewModel>(new DocumentPreviewDialogViewModel().PatientContext);
    }

    private static LocalPatientInstance Patient(string id) => new(new LocalPatientInstanceId(id, "local"));

    /// <summary>
    /// Opens a window on shown, then applies the selection selected, and returns the view model so
    /// the caller can read ShouldClose.
    /// </summary>
    private static WidgetHostWindowViewModel Selected(Maybe<LocalPatientInstance> shown, Maybe<LocalPatientInstance> selected)
    {
        var widget = new Widget(1, new WidgetId("acme/notes"), new WidgetName("Notes"), new WidgetIcon("Clipboard"),
            new WidgetRequirements(true, true), new WidgetThirdParty("acme"), []);
        var viewModel = new WidgetHostWindowViewModel(widget, new Uri("https://widget.example/"), shown, Messages, new MessageBoxWrapper());
        viewModel.HandlePatientRecordSelected(selected);
        return viewModel;
    }
}
