/*
 * A toolbar button that runs a bound Command on click or on Enter and shows a notification marker
 * over its Icon element while ShowNotification is true. The marker is a NotificationAdorner added
 * to the icon's adorner layer once, during initialization. Its Visibility is bound one way to
 * ShowNotification through BooleanToVisibilityConverter, so true shows the marker and false
 * collapses it. The control is its own DataContext, so its XAML binds to its own properties.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls
{
    public partial class ToolbarMessagesButton : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound one way to the adorner's Visibility in OnInitialized, so changing this value shows
        /// or hides the marker.
        /// </summary>
        public static readonly DependencyProperty ShowNotificationProperty =
            DependencyProperty.Register(nameof(ShowNotification), typeof(bool), typeof(ToolbarMessagesButton));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(ToolbarMessagesButton));

        public ToolbarMessagesButton()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }

        [Bindable(true)]
        [Category("Action")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public ICommand? Command
        {
            get { return (ICommand)this.GetValue(CommandProperty); }
            set { this.SetValue(CommandProperty, value); }
        }

        public bool ShowNotification
        {
            get { return (bool)this.GetValue(ShowNotificationProperty); }
            set { this.SetValue(ShowNotificationProperty, value); }
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <inheritdoc />
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Icon is a named element from this control's XAML, and the marker is drawn over it.
            var content = Icon;
            var adorner = new NotificationAdorner(content);
            adorner.SetBinding(
                VisibilityProperty,
                new Binding(nameof(ShowNotification))
                {
                    Source    = this,
                    Mode      = BindingMode.OneWay,
                    Converter = new BooleanToVisibilityConverter()
                });
            // GetAdornerLayer returns null when no AdornerDecorator sits above the icon. In that
            // case no marker is added, and this method never tries again.
            var layer = AdornerLayer.GetAdornerLayer(content);

            layer?.Add(adorner);
        }

        /// <summary>
        /// Command and ShowNotification are dependency properties, which notify bindings on their
        /// own rather than through this event.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            // Runs with a null parameter and does not check CanExecute first.
            this.Command?.Execute(null);
        }

        private void ToolbarMessagesButton_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Enter goes through the same path as a click.
            if (e.Key == Key.Enter)
            {
                this.Button_OnClick(sender, e);
            }
        }
    }
}
