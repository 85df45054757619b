/*
 * Backs a window that hosts a widget at its launch URL. The tracking state starts at None or
 * Patient depending on whether a patient was supplied, and ConfirmOptOutCommand can move it to
 * OptedOut after a confirmation dialog. Each state change rebuilds TrackingMessage, which uses the
 * patient's display name when there is a patient. HandlePatientRecordSelected sets ShouldClose
 * when the selected patient no longer matches the window's patient.
 */
using Ardalis.GuardClauses;
using AsyncAwaitBestPractices.MVVM;
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Properties;
using System.Windows;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

public class WidgetHostWindowViewModel : INotifyPropertyChanged
{
  private readonly UserMessages _userMessages;
  private readonly MessageBoxWrapper _messageBoxWrapper;
  /// <summary>
  /// Fixed for the window's lifetime; both the tracking message and the close decision are derived
  /// from it.
  /// </summary>
  private readonly Maybe<LocalPatientInstance> _patientInstance;

  private TrackingState _trackingState;
  private string? _trackingMessage;

  private bool _shouldClose;

  public WidgetHostWindowViewModel(Widget widget, Uri launchUrl, Maybe<LocalPatientInstance> patient,
    UserMessages userMessages, MessageBoxWrapper messageBoxWrapper)
  {
    _userMessages = Guard.Against.Null(userMessages, nameof(userMessages));
    _messageBoxWrapper = Guard.Against.Null(messageBoxWrapper, nameof(messageBoxWrapper));
    LaunchUrl = Guard.Against.Null(launchUrl, nameof(launchUrl));
    Title = BuildTitle(widget);
    
    _patientInstance = patient;
    // The state depends only on whether a patient was supplied: no patient means None,
    // otherwise Patient.
    _trackingState = _patientInstance.HasNoValue ? TrackingState.None : TrackingState.Patient;
    // Written to the fields directly, so construction raises no change notifications.
    _trackingMessage = BuildTrackingMessage(_trackingState, userMessages, _patientInstance);
    ConfirmOptOutCommand = new AsyncCommand(ConfirmOptOutAsync);
  }

  public event PropertyChangedEventHandler? PropertyChanged;

  public IAsyncCommand ConfirmOptOutCommand { get; }
  public string Title { get; }
  public Uri LaunchUrl { get; }

  public TrackingState TrackingState
  {
    get => _trackingState;
    private set
    {
      if (_trackingState == value)
        return;

      _trackingState = value;
      // The message is rebuilt and notified before TrackingState's own notification is raised.
      TrackingMessage = BuildTrackingMessage(value, _userMessages, _patientInstance);
      OnPropertyChanged(nameof(TrackingState));
    }
  }

  public string? TrackingMessage
  {
    get => _trackingMessage;
    private set
    {
      // Messages that differ only in case under the current culture count as equal and raise no
      // notification.
      if (string.Equals(_trackingMessage, value, StringComparison.CurrentCultureIgnoreCase))
        return;

      _trackingMessage = value;
      OnPropertyChanged(nameof(TrackingMessage));
    }
  }

  public bool ShouldClose
  {
    get => _shouldClose;
    private set
    {
      if (value == _shouldClose)
        return;

      _shouldClose = value;
      OnPropertyChanged(nameof(ShouldClose));
    }
  }

  protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }

  private Task ConfirmOptOutAsync()
  {
    // The dialog's answer decides the result; its text comes from the resource strings.
    var response = _messageBoxWrapper.ShowConfirmationDialog(new ShowConfirmationMessageBoxOptions(
      Resources.WidgetHostWindow_OptOut_Title, Resources.WidgetHostWindow_OptOut_Question,
      Resources.WidgetHostWindow_OptOut_ConfirmText,
      Resources.WidgetHostWindow_OptOut_CancelText), null
    );

    // Only a confirmed answer opts out.
    if (response != ConfirmationActionMessageBoxResponse.Confirmed)
      return Task.CompletedTask;

    // From None or Patient this rebuilds the message for OptedOut; if the state is already
    // OptedOut, nothing happens.
    TrackingState = TrackingState.OptedOut;
    return Task.CompletedTask;
  }

  /// <summary>
  /// A window that shows a patient's context closes when another patient, or none, is selected.
  /// </summary>
  public void HandlePatientRecordSelected(Maybe<LocalPatientInstance> subject)
  {
    // A window opened without a patient never closes through this method.
    if (_patientInstance.HasNoValue)
      return;

    // The same patient Id keeps the window open; a different patient, or no selection, closes it.
    if (subject.HasValue && subject.Value.Id == _patientInstance.Value.Id)
      return;

    ShouldClose = true;
  }

  private static string BuildTitle(Widget widget)
  {    
    // The resource string is a format pattern that takes the widget name as its argument.
    return string.Format( Resources.WidgetHostWindow_Title, widget.Name.Value);
  }

  private static string? BuildTrackingMessage(TrackingState state, UserMessages userMessages,
    Maybe<LocalPatientInstance> patientInstance)
  {
    // Without a patient the state's message is used as it is; with one, it is treated as a format
    // pattern, and a null display name becomes an empty string.
    if (patientInstance.HasNoValue)
      return userMessages.GetMessage(state);

    return string.Format(userMessages.GetMessage(state), patientInstance.Value.GetDisplayName() ?? "");
  }
}
