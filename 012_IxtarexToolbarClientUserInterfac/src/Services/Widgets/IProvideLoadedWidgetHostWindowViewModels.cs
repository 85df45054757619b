using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;

/// <summary>
/// Gives the view models of the widget windows that are open.
/// </summary>
public interface IProvideLoadedWidgetHostWindowViewModels
{
    IEnumerable<WidgetHostWindowViewModel> GetWidgetHostWindowViewModels();
}
