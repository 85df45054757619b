/*
 * Edits user options. The constructor copies each option's current value into an Items entry.
 * SaveAsync writes the edited values back into a fresh GetValues dictionary, updates the store,
 * publishes UserOptionsConfigurationUpdatedEvent and sets ShouldClose. Raising IsWorkInProgress
 * re-queries both commands' CanExecute, which disables them while a save runs.
 */
using Ardalis.GuardClauses;
using AsyncAwaitBestPractices.MVVM;
using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;
using System.Collections.ObjectModel;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

public class UserOptionsWindowViewModel : INotifyPropertyChanged
{
  private readonly IUpdateUserOptions _userOptions;
  private readonly IMediator _mediator;

  private bool _shouldClose;
  private bool _isWorkInProgress;

  public UserOptionsWindowViewModel()
  {
    
  }
  
  public UserOptionsWindowViewModel(IUpdateUserOptions userOptions, IMediator mediator)
  {
    _userOptions = Guard.Against.Null(userOptions, nameof(userOptions));
    _mediator = Guard.Against.Null(mediator, nameof(mediator));

    foreach (var (option, value) in userOptions.GetValues())
    {
      // Entries are matched back to their options by option.Key when saving.
      Items.Add(new UserOptionsViewModelItem(option.Key, option.DisplayName, option.IsRequired) { CurrentValue = value });
    }
    
    // Both values equal the field defaults, so the setters return early. That matters because
    // OnPropertyChanged for IsWorkInProgress calls into the commands, which are not created until
    // below.
    ShouldClose = false;
    IsWorkInProgress = false;

    // Both commands can run only while no save is in progress.
    SaveCommand = new AsyncCommand(SaveAsync, _ => !IsWorkInProgress);
    CancelCommand = new AsyncCommand(CancelAsync, _ => !IsWorkInProgress);
  }

  public event PropertyChangedEventHandler? PropertyChanged;

  public IAsyncCommand SaveCommand { get; }

  public IAsyncCommand CancelCommand { get; }

  public bool ShouldClose
  {
    get => _shouldClose;
    private set
    {
      if (_shouldClose == value)
        return;

      _shouldClose = value;
      OnPropertyChanged(nameof(ShouldClose));
    }
  }

  public bool IsWorkInProgress
  {
    get => _isWorkInProgress;
    private set
    {
      if (_isWorkInProgress == value)
        return;

      _isWorkInProgress = value;
      OnPropertyChanged(nameof(IsWorkInProgress));
    }
  }

  public ObservableCollection<UserOptionsViewModelItem> Items { get; } = new();

  protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    // Keeps the buttons' enabled state in step with IsWorkInProgress, since canExecute is read
    // only when this event is raised.
    if (propertyName == nameof(IsWorkInProgress))
    {
      CancelCommand.RaiseCanExecuteChanged();
      SaveCommand.RaiseCanExecuteChanged();
    }
  }

  private async Task SaveAsync()
  {
    IsWorkInProgress = true;

    var updatedValues = _userOptions.GetValues();
    foreach (var modelItem in Items)
    {
      // Single throws if no option key, or more than one, matches the item's Id.
      var userOption = updatedValues.Keys.Single(x => x.Key == modelItem.Id);
      updatedValues[userOption] = modelItem.CurrentValue;
    }

    await _userOptions.UpdateValuesAsync(updatedValues);

    // Listeners are notified only after UpdateValuesAsync completes; if the update throws, neither
    // this event nor ShouldClose is set.
    await _mediator.Publish(new UserOptionsConfigurationUpdatedEvent());
    ShouldClose = true;
  }

  private Task CancelAsync()
  {
    ShouldClose = true;
    return Task.CompletedTask;
  }
}

/// <summary>
/// Record equality compares Id, DisplayText and IsRequired as well as the mutable CurrentValue.
/// </summary>
public record UserOptionsViewModelItem(string Id, string DisplayText, bool IsRequired)
{
  public string? CurrentValue { get; set; }
}
