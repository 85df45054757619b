// Stand-in for Notification.Wpf's NotificationManager / INotificationManager / NotificationType (package
// Notification.Wpf): a toast is a small borderless window at the bottom right of the work area, shown through
// the given dispatcher and closed when its time runs out (or by its close button when it has one).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notification.Wpf;

public enum NotificationType
{
    Information,
    Warning,
    Error,
}

public interface INotificationManager
{
    void Show(string title, string message, NotificationType type = NotificationType.Information, string areaName = "",
        TimeSpan? expirationTime = null, bool ShowXbtn = true, ImageSource? icon = null);
}

public class NotificationManager : INotificationManager
{
    private static readonly TimeSpan DefaultExpiration = TimeSpan.FromSeconds(5);
    private readonly Dispatcher _dispatcher;

    public NotificationManager(Dispatcher? dispatcher = null) =>
        _dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

    public void Show(string title, string message, NotificationType type = NotificationType.Information, string areaName = "",
        TimeSpan? expirationTime = null, bool ShowXbtn = true, ImageSource? icon = null)
    {
        // areaName is ignored here, and each toast is its own window at the bottom right of the
        // work area. Notification.Wpf instead places the toast in the NotificationArea that has
        // that name.
        _dispatcher.BeginInvoke(() => ShowToast(title, message, type, expirationTime ?? DefaultExpiration, ShowXbtn, icon));
    }

    private static void ShowToast(string title, string message, NotificationType type, TimeSpan expiration, bool closeButton, ImageSource? icon)
    {
        var text = new StackPanel { Margin = new Thickness(8) };
        text.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold });
        text.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 320 });

        var content = new DockPanel();
        var toast = new Window
        {
            WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, Topmost = true,
            SizeToContent = SizeToContent.WidthAndHeight, ShowActivated = false, Content = content,
            BorderThickness = new Thickness(2), BorderBrush = type switch
            {
                NotificationType.Error => Brushes.Firebrick,
                NotificationType.Warning => Brushes.DarkOrange,
                _ => Brushes.SteelBlue,
            },
        };
        if (closeButton)
        {
            var close = new Button { Content = "×", VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(4) };
            close.Click += (_, _) => toast.Close();
            DockPanel.SetDock(close, Dock.Right);
            content.Children.Add(close);
        }
        if (icon is not null)
            content.Children.Add(new Image { Source = icon, Width = 32, Height = 32, Margin = new Thickness(8) });
        content.Children.Add(text);

        toast.Loaded += (_, _) =>
        {
            toast.Left = SystemParameters.WorkArea.Right - toast.ActualWidth - 8;
            toast.Top = SystemParameters.WorkArea.Bottom - toast.ActualHeight - 8;
        };
        var timer = new DispatcherTimer { Interval = expiration };
        timer.Tick += (_, _) => { timer.Stop(); toast.Close(); };
        toast.Show();
        timer.Start();
    }
}
