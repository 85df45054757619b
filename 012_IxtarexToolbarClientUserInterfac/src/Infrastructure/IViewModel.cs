namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

/// <summary>
/// Marks a class as the view model of a view or user control.
/// </summary>
public interface IViewModel
{
}
