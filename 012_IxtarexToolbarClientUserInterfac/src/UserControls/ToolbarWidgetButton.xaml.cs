/*
 * A toolbar button whose DataContext is expected to be a WidgetViewModel. A click, or releasing
 * Enter, runs the view model's WidgetSelectedCommand if that command allows it. Whenever the
 * DataContext changes, a NotificationAdorner is added over the Icon element, with its Visibility
 * bound to the new context's IsAlertRequired through BooleanVisibilityConverter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls
{
    public partial class ToolbarWidgetButton : UserControl
    {
        public ToolbarWidgetButton()
        {
            InitializeComponent();

            DataContextChanged += (sender, args) =>
                                  {
                                      var content = Icon;
                                      var adorner = new NotificationAdorner(content);

                                      // The binding names args.NewValue as its source directly, so
                                      // the marker follows the context just assigned.
                                      adorner.SetBinding(
                                          VisibilityProperty,
                                          new Binding("IsAlertRequired")
                                          {
                                              Source    = args.NewValue,
                                              Mode      = BindingMode.OneWay,
                                              Converter = new BooleanVisibilityConverter()
                                          });
                                      var layer = AdornerLayer.GetAdornerLayer(content);
                                      // Nothing is added when the icon has no adorner layer above
                                      // it yet.
                                      layer?.Add(adorner);
                                  };
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext;

            // WPF sets DataContext to DisconnectedSource when an item container is detached from
            // its data, so there is no view model to act on.
            if (ReferenceEquals(dataContext, BindingOperations.DisconnectedSource))
            {
                return;
            }

            // A DataContext of any other type makes this cast throw.
            var viewModel = (WidgetViewModel)dataContext;

            // Checks CanExecute first, so a disabled command is skipped without error.
            if (viewModel.WidgetSelectedCommand.CanExecute(null))
            {
                viewModel.WidgetSelectedCommand.Execute(null);
            }
        }

        private void Button_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Button_OnClick(sender, e);
            }
        }
    }
}
