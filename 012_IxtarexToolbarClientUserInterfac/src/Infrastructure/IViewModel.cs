using System.ComponentModel;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

/// <summary>
/// Marks a class as the view model of a view or user control; the view sees its changes through
/// PropertyChanged.
/// </summary>
public interface IViewModel : INotifyPropertyChanged
{
}
