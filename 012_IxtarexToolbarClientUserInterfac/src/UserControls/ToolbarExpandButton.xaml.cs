/*
 * A button control with a bindable Command that runs on click or when Enter is released. Because
 * the control is its own DataContext, its XAML binds to Command directly, and bindings set on it
 * from outside resolve against the control unless they name another source.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls
{
    public partial class ToolbarExpandButton : UserControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(ToolbarExpandButton));

        public ToolbarExpandButton()
        {
            InitializeComponent();

            this.DataContext = this;
        }

        [Bindable(true)]
        [Category("Action")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public ICommand? Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            // Runs with a null parameter; CanExecute is not checked first.
            this.Command?.Execute(null);
        }

        private void Button_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Enter is handled the same way as a click.
            if (e.Key == Key.Enter)
            {
                this.Button_OnClick(sender, e);
            }
        }
    }
}
