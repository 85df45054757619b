/*
 * Collects the view models of all open WidgetHostWindow instances by reading their data contexts
 * on the application's UI thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using Ixtarex.Toolbar.Client.UserInterface.Views;
using Ardalis.GuardClauses;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Widgets
{
    public class DefaultWidgetHostWindowViewModelProvider : IProvideLoadedWidgetHostWindowViewModels
    {
        private readonly Application _application;

        public DefaultWidgetHostWindowViewModelProvider(Application application)
        {
            _application = Guard.Against.Null(application);
        }

        public IEnumerable<WidgetHostWindowViewModel> GetWidgetHostWindowViewModels()
        {
            // Invoke blocks the caller until the UI thread has run the query. ToList materialises
            // the result there, so later enumeration does not touch windows from another thread.
            // Windows whose data context is not a WidgetHostWindowViewModel are dropped.
            return _application.Dispatcher.Invoke(List<WidgetHostWindowViewModel> () =>
            {
                // Cast all WidgetHostWindow instances to their data context as WidgetHostWindowViewModel instances. This is required to respond to changes 
                // to the currently selected patient record.
                return _application
                    .FindAllWindowsByType<WidgetHostWindow>()
                    .Select(x => x.DataContext)
                    .Where(x => x is WidgetHostWindowViewModel)
                    .Cast<WidgetHostWindowViewModel>()
                    .ToList();
            });
        }
    }
}
