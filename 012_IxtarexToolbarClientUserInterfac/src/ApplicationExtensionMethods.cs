/*
 * Looks up open windows of the application by type, using Application.Windows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Ixtarex.Toolbar.Client.UserInterface;

internal static class ApplicationExtensionMethods
{
    /// <summary>
    /// Returns the first open window of type T, or null when none is open, typed as Window.
    /// </summary>
    internal static Window FindWindowByType<T> (this Application application) where T : Window
    {
        return application.Windows.OfType<T>().FirstOrDefault();
    }

    internal static IEnumerable<T> FindAllWindowsByType<T>(this Application application) where T : Window => application.Windows.OfType<T>();
}
