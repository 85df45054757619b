/*
 * Filters a set of downloaded widgets asynchronously and returns the widgets to keep.
 */
namespace Ixtarex.Toolbar.Client.Services.Widgets;

public interface IFilterDownloadedWidgets
{
    Task<IReadOnlyCollection<Widget>> FilterAsync(IReadOnlyCollection<Widget> widgets, CancellationToken cancellationToken);
}
