/*
 * A WPF view model for a dialog that shows the attachments of one incoming message and lets the
 * user import them for a local patient or reject the message. InitializeViewModelCommand must run
 * first. It resets the display state, stores the message, fetches access tokens, loads the first
 * attachment through the CurrentAttachmentIndex setter and asks the mediator for a linked local
 * patient. The import, reject and current-subject commands send further mediator requests and
 * switch ButtonsEnabled off and back on around them. The patient is held in _localPatientInstance
 * and mirrored by PatientContext, and PatientContext decides whether import can run. Navigation
 * events from the view drive the loading, content and error flags.
 */
using AsyncAwaitBestPractices.MVVM;
using CSharpFunctionalExtensions;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UserInterface.Commands;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Properties;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Patient;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Ardalis.GuardClauses;
namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

[SuppressMessage("Usage", "PH_S008:X.TaskResult property should be resolved safely", Justification = "All method invocations have bee correctly awaited.")]
public class DocumentPreviewDialogViewModel : IViewModel, INotifyPropertyChanged
{
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly ApiAccessTokenProvider _accessTokenProvider;
    private readonly IOptions<ServerConfiguration> _serverOptions;
    private readonly MessageBoxWrapper _messageBoxWrapper;
    private readonly IMediator _mediator;
    private readonly UserMessages _userMessages;
    private readonly ILogger<DocumentPreviewDialogViewModel> _logger;

    private AvailableMessage _message;
    /// <summary>
    /// The patient an import targets, or null when none was found. Every write goes through
    /// SetLocalPatientInstance so that PatientContext matches it.
    /// </summary>
    private LocalPatientInstance _localPatientInstance;
    /// <summary>
    /// True when _localPatientInstance came from the active-patient query rather than from the
    /// message's own link. UseCurrentSubjectAsync uses it to decide whether a failed lookup drops
    /// the instance or keeps it.
    /// </summary>
    private bool _isCurrentlySelectedPatient;
    /// <summary>
    /// Set only when the message has attachments. It is the divisor in Move and the total shown in
    /// PlacementLabel.
    /// </summary>
    private int _numberOfAttachments;
    private ThirdPartyIdentifier _thirdPartyIdentifier;
    /// <summary>
    /// SetToken reads Value from this result, which is only meaningful when IsSuccess is true.
    /// </summary>
    private Result<ToolbarUserPrincipal> _userResult;
    private string _importLabelString;
    private string _rejectLabelString;
    private bool _shouldClose;
    private Uri _attachmentContentLocation;
    private bool _hasContent;
    private bool _hasMultipleContent;
    private bool _buttonsEnabled;
    private bool _isImportCompleted;
    private bool _isBackgroundWorkInProgress;
    private DateTimeOffset? _effectiveDateTime;
    private string _senderDisplay;
    private string _summaryDisplay;
    private object _patientContext;
    private string _placementLabel;
    /// <summary>
    /// Starts as an empty list, so bindings see a non-null value before tokens arrive.
    /// </summary>
    private List<ApiAccessToken> _serverAccessTokens = [];
    private string _currentFileName;
    /// <summary>
    /// -1 means no attachment is selected. Resetting to it lets the later assignment of 0 count as
    /// a change, so the setter's HandleLocationChange runs.
    /// </summary>
    private int _currentAttachmentIndex = -1;
    private bool _loading;
    private bool _isError;

    #region bind properties
    public UserMessageViewModel UserMessage { get; } = new();
    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    public IAsyncCommand<AvailableMessage> InitializeViewModelCommand { get; }
    public IAsyncCommand ImportAttachmentCommand { get; }
    public IAsyncCommand RejectAttachmentCommand { get; }
    public IAsyncCommand UseCurrentSubjectCommand { get; }
    public IAsyncCommand CloseWindowCommand { get; }
    public IAsyncCommand MoveForwardsCommand { get; }
    public IAsyncCommand MoveBackwardsCommand { get; }
    public ICommand NavigationChangeCommand { get; }

    public string ImportLabelString
    {
        get => _importLabelString;
        set
        {
            if (_importLabelString == value) return;

            _importLabelString = value;

            OnPropertyChanged(nameof(ImportLabelString));
        }
    }

    public string RejectLabelString
    {
        get => _rejectLabelString;
        set
        {
            if (_rejectLabelString == value) return;

            _rejectLabelString = value;

            OnPropertyChanged(nameof(RejectLabelString));
        }
    }

    public bool ShouldClose
    {
        get => _shouldClose;
        set
        {
            if (_shouldClose == value) return;

            _shouldClose = value;

            OnPropertyChanged(nameof(ShouldClose));
        }
    }

    /// <summary>
    /// Unlike the other setters, this one has no equality check, so it raises PropertyChanged even
    /// when it is given an equal Uri.
    /// </summary>
    public Uri AttachmentContentLocation
    {
        get => _attachmentContentLocation;
        set
        {
            _attachmentContentLocation = value;

            OnPropertyChanged(nameof(AttachmentContentLocation));
        }
    }

    /// <summary>
    /// A plain property that raises no notification. OnInitializeViewModel checks it after the
    /// token fetch and stops there when it is true.
    /// </summary>
    public bool IsClosing { get; set; }

    public bool HasContent
    {
        get => _hasContent;
        set
        {
            if (_hasContent == value) return;

            _hasContent = value;

            OnPropertyChanged(nameof(HasContent));
        }
    }

    public bool HasMultipleContent
    {
        get => _hasMultipleContent;
        set
        {
            if (_hasMultipleContent == value) return;

            _hasMultipleContent = value;

            OnPropertyChanged(nameof(HasMultipleContent));
        }
    }

    public bool ButtonsEnabled
    {
        get => _buttonsEnabled;
        set
        {
            if (_buttonsEnabled == value) return;

            _buttonsEnabled = value;

            OnPropertyChanged(nameof(ButtonsEnabled));
        }
    }

    public bool IsImportCompleted
    {
        get => _isImportCompleted;
        set
        {
            if (_isImportCompleted == value) return;

            _isImportCompleted = value;

            OnPropertyChanged(nameof(IsImportCompleted));
        }
    }

    public bool IsBackgroundWorkInProgress
    {
        get => _isBackgroundWorkInProgress;
        set
        {
            if (_isBackgroundWorkInProgress == value) return;

            _isBackgroundWorkInProgress = value;

            OnPropertyChanged(nameof(IsBackgroundWorkInProgress));
        }
    }

    public DateTimeOffset? EffectiveDateTime
    {
        get => _effectiveDateTime;
        set
        {
            if (_effectiveDateTime == value) return;

            _effectiveDateTime = value;

            OnPropertyChanged(nameof(EffectiveDateTime));
        }
    }

    public string SenderDisplay
    {
        get => _senderDisplay;
        set
        {
            if (_senderDisplay == value) return;

            _senderDisplay = value;

            OnPropertyChanged(nameof(SenderDisplay));
        }
    }

    public string SummaryDisplay
    {
        get => _summaryDisplay;
        set
        {
            if (_summaryDisplay == value) return;

            _summaryDisplay = value;

            OnPropertyChanged(nameof(SummaryDisplay));
        }
    }

    /// <summary>
    /// Compared by reference. Its notification also refreshes the commands' can-execute state,
    /// because the import predicate tests this object's type.
    /// </summary>
    public object PatientContext
    {
        get => _patientContext;
        set
        {
            if (_patientContext == value) return;

            _patientContext = value;

            OnPropertyChanged(nameof(PatientContext));
        }
    }

    public string PlacementLabel
    {
        get => _placementLabel;
        set
        {
            if (_placementLabel == value) return;

            _placementLabel = value;

            OnPropertyChanged(nameof(PlacementLabel));
        }
    }

    /// <summary>
    /// SetToken replaces this list. The comparison is by reference, so a new list always notifies.
    /// </summary>
    public List<ApiAccessToken> ServerAccessTokens
    {
        get => _serverAccessTokens;
        set
        {
            if (_serverAccessTokens == value) return;

            _serverAccessTokens = value;

            OnPropertyChanged(nameof(ServerAccessTokens));
        }
    }

    public string PreviewedFileName
    {
        get => _currentFileName;
        set
        {
            if (_currentFileName == value) return;

            _currentFileName = value;

            OnPropertyChanged(nameof(PreviewedFileName));
        }
    }

    /// <summary>
    /// The setter raises no PropertyChanged for the index itself. Instead it calls
    /// HandleLocationChange, which needs _message to be set and the index to lie between 0 and
    /// _numberOfAttachments - 1.
    /// </summary>
    public int CurrentAttachmentIndex
    {
        get => _currentAttachmentIndex;
        set
        {
            if (_currentAttachmentIndex == value) return;

            _currentAttachmentIndex = value;

            HandleLocationChange();
        }
    }

    public bool IsLoading
    {
        get => _loading;
        set
        {
            if (_loading == value) return;

            _loading = value;

            OnPropertyChanged(nameof(IsLoading));
        }
    }

    public bool IsError
    {
        get => _isError;
        set
        {
            if (_isError == value) return;

            _isError = value;

            OnPropertyChanged(nameof(IsError));
        }
    }


    /// <summary>
    /// Sets only PatientContext. No service or command is created, so the async operations cannot
    /// run on an instance built this way.
    /// </summary>
    public DocumentPreviewDialogViewModel()
    {
        PatientContext = new PatientSearchInProgressUserControlViewModel();
    }

    public DocumentPreviewDialogViewModel(IMediator mediator,
                                          UserMessages userMessages,
                                          MessageBoxWrapper messageBoxWrapper,
                                          ILoggedInUserStore userPrincipalProvider,
                                          ApiAccessTokenProvider accessTokenProvider,
                                          IOptions<ServerConfiguration> serverOptions,
                                          ILogger<DocumentPreviewDialogViewModel> logger)
    {
        _mediator = Guard.Against.Null(mediator);
        _userMessages = Guard.Against.Null(userMessages);
        _messageBoxWrapper = Guard.Against.Null(messageBoxWrapper);
        _userPrincipalProvider = Guard.Against.Null(userPrincipalProvider);
        _accessTokenProvider = Guard.Against.Null(accessTokenProvider);
        _serverOptions = Guard.Against.Null(serverOptions);
        // Every dependency except the logger is guarded against null. A missing logger is replaced
        // by a NullLogger, so the logging calls never need a null check.
        _logger = logger ?? new NullLogger<DocumentPreviewDialogViewModel>();


        NavigationChangeCommand = new RelayCommand<NavigationEvent>(HandleNavigationChange);
        InitializeViewModelCommand = new AsyncCommand<AvailableMessage>(OnInitializeViewModel);
        // Import needs a PatientPreviewUserControlViewModel context. SetLocalPatientInstance
        // creates that type only for a non-null patient, so import becomes available only once a
        // patient is known.
        ImportAttachmentCommand = new AsyncCommand(ImportAttachmentsAsync, _ => ButtonsEnabled && PatientContext is PatientPreviewUserControlViewModel);
        RejectAttachmentCommand = new AsyncCommand(RejectMessageAsync, _ => ButtonsEnabled);
        UseCurrentSubjectCommand = new AsyncCommand(UseCurrentSubjectAsync, _ => ButtonsEnabled);
        // The move commands have no can-execute predicate. They rely on the view showing
        // navigation only when HasMultipleContent is true.
        MoveForwardsCommand = new AsyncCommand(MoveForwardsAsync);
        MoveBackwardsCommand = new AsyncCommand(MoveBackwardsAsync);
        // Closing is offered only after an import has completed. Setting ShouldClose raises its
        // change notification.
        CloseWindowCommand = new AsyncCommand(
            async () => ShouldClose = true,
            _ => IsImportCompleted);

        // The search-in-progress state stays until the patient lookup in OnInitializeViewModel
        // replaces it.
        PatientContext = new PatientSearchInProgressUserControlViewModel();
    }

    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // These three properties are the only ones read by the can-execute predicates, so only
        // their changes re-query the commands.
        if (propertyName is nameof(ButtonsEnabled) or nameof(PatientContext) or nameof(IsImportCompleted))
        {
            // The parameterless constructor leaves the commands null.
            ImportAttachmentCommand?.RaiseCanExecuteChanged();
            RejectAttachmentCommand?.RaiseCanExecuteChanged();
            UseCurrentSubjectCommand?.RaiseCanExecuteChanged();
            CloseWindowCommand?.RaiseCanExecuteChanged();
        }
    }

    private async Task OnInitializeViewModel(AvailableMessage availableMessage)
    {
        // A null message is ignored and leaves the previous state untouched.
        if (availableMessage is null)
        {
            return;
        }

        // Set some properties to welcome state, so we can 'reset' the viewModels state when a new message is set, instead of creating a new instance
        AttachmentContentLocation = new Uri("about:blank");
        HasContent = false;
        HasMultipleContent = false;
        ButtonsEnabled = false;
        // This writes the field rather than the property, so no attachment is loaded for index -1.
        _currentAttachmentIndex = -1;


        // Initiate the ViewModel
        _message = availableMessage;
        EffectiveDateTime = availableMessage.EffectiveDateTime;
        SenderDisplay = availableMessage.SenderName;
        // SummaryText is optional, and an absent summary is shown as an empty string.
        SummaryDisplay = availableMessage.SummaryText.HasValue ? availableMessage.SummaryText.Value : string.Empty;
       
        _isCurrentlySelectedPatient = false;
        // The sender identifier is kept for UseCurrentSubjectAsync, which queries the active local
        // patient with it.
        _thirdPartyIdentifier = new ThirdPartyIdentifier(availableMessage?.SenderId);
        _userResult = _userPrincipalProvider.GetUserPrincipal();

        // Tokens are fetched only when a principal was found. Otherwise ServerAccessTokens keeps
        // its previous list.
        if (_userResult.IsSuccess)
        {
            await SetToken();
        }

        // If the dialog is closing we shouldn't take any actions
        if (IsClosing)
        {
            return;
        }

        // With no attachments the index stays -1 and HasContent and ButtonsEnabled stay false.
        // Reject and current-subject then stay disabled, and the labels below use whatever
        // _numberOfAttachments already held.
        if (availableMessage.Attachments.Any())
        {
            _numberOfAttachments = availableMessage.Attachments.Count;

            // Assigning 0 here triggers HandleLocationChange and loads the first attachment; it
            // relies on _numberOfAttachments being set on the line before, and on the index being
            // reset above, so a second message loads its own first attachment too.
            CurrentAttachmentIndex = 0;
            HasContent = true;

            ButtonsEnabled = true;
            // Loading stays on until HandleNavigationChange receives a success or error event from
            // the view.
            IsLoading = true;

            // For example, 3 attachments give true and show the navigation, while 1 attachment
            // gives false.
            HasMultipleContent = _numberOfAttachments > 1;
        }

        // The labels name the message's patient and either the number of documents or the
        // message's topic.
        var patient = availableMessage.Subject.GetValueOrDefault()?.Value;
        // With 3 attachments the reject label is formatted with the count 3. With one attachment
        // it is formatted with the message topic instead.
        RejectLabelString = HasMultipleContent ? string.Format(DocumentPreviewDialogResources.RejectMultipleAttachments, _numberOfAttachments) : string.Format(DocumentPreviewDialogResources.RejectSingleAttachment, availableMessage.Topic.Value);
        ImportLabelString = HasMultipleContent ? string.Format(DocumentPreviewDialogResources.ImportMultipleAttachments, patient, _numberOfAttachments) : string.Format(DocumentPreviewDialogResources.ImportSingleAttachment, patient, availableMessage.Topic.Value);

        var findPatientCommand = new FindLocalPatientLinkedToMessageCommand(availableMessage);
        var findPatientCommandResult = await _mediator.Send(findPatientCommand);

        // A successful lookup may still carry no patient, in which case GetValueOrDefault yields
        // null and the not-found view is shown. A failed lookup also shows not-found and adds an
        // error message.
        if (findPatientCommandResult.Result.IsSuccess)
        {
            SetLocalPatientInstance(findPatientCommandResult.Value.GetValueOrDefault());
        }
        else
        {
            SetLocalPatientInstance(null);
            UserMessage.Set(Resources.DocumentPreview_GetPatientById_QueryError, UserMessageType.Error);
        }
    }

    private async Task SetToken()
    {
        // Tokens are requested without cancellation for the principal stored by
        // OnInitializeViewModel. The whole list is then replaced, which notifies bindings.
        var userTokens = await _accessTokenProvider.GetAccessTokensAsync(_userResult.Value, CancellationToken.None);
        ServerAccessTokens = userTokens;
    }

    private async Task ImportAttachmentsAsync()
    {
        ButtonsEnabled = false;
        // The finally block restores ButtonsEnabled from this flag. MarkImportCompleted clears it,
        // so after a completed import only the close command stays usable.
        var enableButtonsAfterOperation = true;

        try
        {
            var userConfirmedAction = _messageBoxWrapper.ShowImportDocumentDialog(_localPatientInstance, HasMultipleContent);

            // If the user cancels the confirmation, the method returns and the finally block
            // re-enables the buttons.
            if (!userConfirmedAction)
            {
                return;
            }

            UserMessage.Clear();
            IsBackgroundWorkInProgress = true;

            var importCommandResult = await SendImportCommandAsync();

            // A failure leaves the buttons enabled so the user can try again. UserActionRequired
            // counts as completed but also shows a message box. An unknown status throws after the
            // finally block has reset the flags.
            switch (importCommandResult.Outcome.Status)
            {
                case ImportDocumentStatus.Failure:
                    ShowImportFailure(importCommandResult.Outcome.UserFacingMessage);
                    return;
                case ImportDocumentStatus.UserActionRequired:
                    MarkImportCompleted();
                    ShowImportActionMessage(importCommandResult.Outcome.UserFacingMessage);
                    return;
                case ImportDocumentStatus.Success:
                    MarkImportCompleted();
                    return;
                default:
                    throw new InvalidOperationException(
                        $"Unsupported {nameof(ImportDocumentStatus)} value {importCommandResult.Outcome.Status}");
            }
        }
        finally
        {
            ButtonsEnabled = enableButtonsAfterOperation;
            IsBackgroundWorkInProgress = false;
        }

        async Task<AcceptImportMessageCommandResponse> SendImportCommandAsync()
        {
            // Reads _localPatientInstance.Id. This relies on the import command's predicate, which
            // allows import only while a patient preview, and therefore a non-null instance, is
            // shown.
            var importCommand = new AcceptImportMessageCommand(_message, _localPatientInstance.Id);
            return await _mediator.Send(importCommand);
        }

        void ShowImportFailure(string userFacingMessage)
        {
            // The fixed error text is always shown, and the server's text follows on a new line
            // only when it is not blank.
            var errorText = Resources.AcceptMessageImportErrorReason_LocalSystemIntegrationError;
            if (!string.IsNullOrWhiteSpace(userFacingMessage))
            {
                errorText += Environment.NewLine;
                errorText += userFacingMessage;
            }

            UserMessage.Set(errorText, UserMessageType.Error);
        }

        void MarkImportCompleted()
        {
            // Setting IsImportCompleted notifies OnPropertyChanged, which re-queries
            // CloseWindowCommand and so enables closing.
            UserMessage.Set(Resources.DocumentPreview_Import_SuccessMessage, UserMessageType.Success);
            enableButtonsAfterOperation = false;
            IsImportCompleted = true;
        }

        void ShowImportActionMessage(string displayText)
        {
            // Blank text produces no message box, but the import still counts as completed.
            if (string.IsNullOrWhiteSpace(displayText))
            {
                return;
            }

            _messageBoxWrapper.ShowMessageBox(
                new ShowMessageBoxOptions(
                    displayText,
                    Resources.DocumentPreview_Import_ActionDialogTitle));
        }
    }

    private async Task MoveBackwardsAsync()
    {
        // The access tokens are fetched again before each step. The step itself moves by one
        // position and wraps around at either end.
        await SetToken();
        Move(-1);
    }

    private async Task MoveForwardsAsync()
    {
        await SetToken();
        Move(1);
    }

    private async Task RejectMessageAsync()
    {
        ButtonsEnabled = false;

        try
        {
            // The dialog returns whether the user confirmed and the reason they gave. It receives
            // the current user message as input.
            var (userResultedInRejectingMessages, reason) = _messageBoxWrapper
                .ShowRejectAttachmentsDialog(_localPatientInstance,
                                             HasMultipleContent,
                                             UserMessage.Message);

            if (userResultedInRejectingMessages)
            {
                UserMessage.Clear();
                IsBackgroundWorkInProgress = true;

                var rejectMessageCommand = new RejectImportMessageCommand(_message.Id, reason);
                var commandResult = await _mediator.Send(rejectMessageCommand); // intentionally not passing cancellation token

                // On error the dialog stays open with the mapped message shown. Only a successful
                // rejection sets ShouldClose.
                if (commandResult.Error.HasValue)
                {
                    var message = _userMessages.GetMessage(commandResult.Error.Value);
                    UserMessage.Set(message, UserMessageType.Error);
                    return;
                }

                ShouldClose = true;
            }
        }
        finally
        {
            // Unlike import, reject re-enables the buttons whatever the outcome.
            ButtonsEnabled = true;
            IsBackgroundWorkInProgress = false;
        }
    }

    private async Task UseCurrentSubjectAsync()
    {
        try
        {
            UserMessage.Clear();

            ButtonsEnabled = false;

            // The search-in-progress view replaces the patient display while the query runs. Every
            // branch below therefore sets a new context.
            PatientContext = new PatientSearchInProgressUserControlViewModel();
            var getActiveLocalPatientCommand = new GetActiveLocalPatientCommand(_thirdPartyIdentifier);
            var queryResult = await _mediator.Send(getActiveLocalPatientCommand);

            if (!queryResult.IsSuccess)
            {
                // A patient that came from an earlier active-patient read is dropped and the view
                // shows not-found. A message-linked patient is kept. For example, if the flag is
                // true and the query fails, the context becomes the not-found view.
                SetLocalPatientInstance(_isCurrentlySelectedPatient ? null : _localPatientInstance);
                _isCurrentlySelectedPatient = false;

                UserMessage.Set(Resources.DocumentPreview_UseCurrentPatient_QueryError, UserMessageType.Error);
                return;
            }

            if (queryResult.Value.HasValue)
            {
                _isCurrentlySelectedPatient = true;

                SetLocalPatientInstance(queryResult.Value.Value);
                UserMessage.Set(string.Format(Resources.DocumentPreview_UseCurrentPatient_SuccessfulRead, queryResult.Value.Value.GetDisplayName()), UserMessageType.Success);

                return;
            }

            // After the HasValue branch this is the only remaining case. It resets the patient in
            // the same way as a failed query, but with a warning instead of an error.
            if (queryResult.Value.HasNoValue)
            {
                SetLocalPatientInstance(_isCurrentlySelectedPatient ? null : _localPatientInstance);

                _isCurrentlySelectedPatient = false;

                UserMessage.Set(Resources.DocumentPreview_UseCurrentPatient_NoValue, UserMessageType.Warning);
            }
        }
        finally
        {
            ButtonsEnabled = true;
        }
    }

    private void SetLocalPatientInstance(LocalPatientInstance value)
    {
        _localPatientInstance = value;

        // PatientContext is recreated even for the same patient. Because it is compared by
        // reference, this always notifies and re-queries the commands.
        PatientContext = _localPatientInstance is not null
            ? new PatientPreviewUserControlViewModel(_localPatientInstance)
            : new PatientNotFoundUserControlViewModel();
    }

    private Uri BuildAttachmentPreviewUrl(AvailableAttachment attachment)
    {
        // An absolute download location is used unchanged.
        if (attachment.DownloadLocation.IsAbsoluteUri) return attachment.DownloadLocation;

        // A relative location keeps the scheme, host, port and query of BaseUrl. The whole path of
        // BaseUrl is replaced by the relative string, so any path that BaseUrl carried is dropped.
        var absoluteUri = new UriBuilder(_serverOptions.Value.BaseUrl)
        {
            Path = attachment.DownloadLocation.OriginalString,
        }.Uri;

        return absoluteUri;
    }

    private void ChangeCurrentAttachment(AvailableAttachment currentAttachment)
    {
        AttachmentContentLocation = BuildAttachmentPreviewUrl(currentAttachment);
    }

    private void Move(int direction)
    {
        // Adding the count keeps the left operand non-negative, because C# % can return a negative
        // value. With 3 attachments, index 0 going back gives (0 - 1 + 3) % 3 = 2, and index 2
        // going forward gives (2 + 1 + 3) % 3 = 0.
        CurrentAttachmentIndex = (CurrentAttachmentIndex + direction + _numberOfAttachments) % _numberOfAttachments;
        HandleLocationChange();
    }

    private void HandleLocationChange()
    {
        // Index 1 of 3 gives "2 <label> 3", because the display counts from one.
        PlacementLabel = $"{CurrentAttachmentIndex + 1} {DocumentPreviewDialogResources.PlacementLabel} {_numberOfAttachments}";
        // The attachments are indexed in their enumeration order. The same position supplies both
        // the file name and the preview URL.
        PreviewedFileName = _message.Attachments.ToList()[CurrentAttachmentIndex].FileName;

        ChangeCurrentAttachment(_message.Attachments.ToList()[CurrentAttachmentIndex]);
    }

    // There can be multiple events in a navigation, which will lead to a situation that we first start loading ( which works as expected )
    // A few ms later, an event with the Success event occurs. Resulting in flashing of weird controls.
    // Using this custom event, and manually supervising which events occur , we can determine much more precisely what state to set
    private void HandleNavigationChange(NavigationEvent evt)
    {
        // Each of the three statuses sets all three flags, so exactly one state shows. Any other
        // status changes nothing but is still logged.
        switch (evt.Status)
        {
            case LoadingStatus.Loading:
                IsLoading = true;
                HasContent = false;
                IsError = false;

                break;
            case LoadingStatus.Error:
                IsLoading = false;
                HasContent = false;
                IsError = true;

                break;
            case LoadingStatus.Success:
                IsLoading = false;
                HasContent = true;
                IsError = false;

                break;
        }

        // The event's message string is used as the log template, and its arguments fill the
        // template.
        _logger.LogInformation(evt.MessageToNavigationEvent.MessageString, evt.MessageToNavigationEvent.Args);
    }
}

/// <summary>
/// Pairs a log message template with its arguments. Because the arguments are params, callers can
/// pass them inline.
/// </summary>
public record NavigationEventMessage(string MessageString, params object[] Args);
