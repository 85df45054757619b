/*
 * Holds an optional message and its type for binding. Set and Clear always change both values
 * together and then notify Message, Type and the derived IsClear.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

public class UserMessageViewModel : INotifyPropertyChanged
{
  public event PropertyChangedEventHandler? PropertyChanged;

  public string? Message { get; private set; }

  public UserMessageType? Type { get; private set; }

  /// <summary>
  /// Clear only when the text is null or whitespace and no type is set, so Set with blank text
  /// still counts as not clear.
  /// </summary>
  public bool IsClear => string.IsNullOrWhiteSpace(Message) && !Type.HasValue;

  public void Clear()
  {
    Message = null;
    Type = null;
    
    // IsClear has no backing field, so it is notified explicitly together with the two values it
    // depends on.
    RaisePropertyChangedEvents();
  }

  public void Set(string message, UserMessageType type)
  {
    Message = message;
    Type = type;
    
    RaisePropertyChangedEvents();
  }

  protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }

  private void RaisePropertyChangedEvents()
  {
    OnPropertyChanged(nameof(Message));
    OnPropertyChanged(nameof(Type));
    OnPropertyChanged(nameof(IsClear));
  }
}
