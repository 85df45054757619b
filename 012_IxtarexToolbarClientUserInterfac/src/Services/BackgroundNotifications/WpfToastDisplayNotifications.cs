/*
 * Shows user notifications as WPF toast popups through a notification manager bound to the
 * application's dispatcher. DisplayNotificationAsync takes the body text, appends the
 * action-required message when one is present, chooses the normal or the longer display duration
 * from settings, and maps the level to a toast type. The icon is built once per instance from an
 * embedded icon resource and reused for every toast.
 */
using Ardalis.GuardClauses;

using Microsoft.Extensions.Options;

using Notification.Wpf;

using Ixtarex.Toolbar.Client.UserInterface.Properties;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.BackgroundNotifications;

public class WpfToastDisplayNotifications : IDisplayNotificationsToUsers
{
    private readonly IOptions<WpfToastDisplayNotificationsSettings> _settings;
    private readonly INotificationManager                           _toastManager;
    /// <summary>
    /// Frozen in IconToImageSource, so the one image can be used from threads other than the one
    /// that created it.
    /// </summary>
    private readonly ImageSource                                    _notificationIcon = IconToImageSource();

    public WpfToastDisplayNotifications(Application application, IOptions<WpfToastDisplayNotificationsSettings> settings)
    {
        _settings     = Guard.Against.Null(settings);
        // Binding the manager to the application's dispatcher ties toast display to the UI thread.
        _toastManager = new NotificationManager(application.Dispatcher);
    }

    /// <inheritdoc />
    public Task DisplayNotificationAsync(UserNotification notification, CancellationToken cancellationToken)
    {
        var message         = notification.Text.Value;
        var displayDuration = _settings.Value.DisplayDuration;

        if (notification.UserActionRequiredMessage.HasValue)
        {
            // A blank line, made of two newlines, separates the action-required part from the body
            // text.
            message += $"{Environment.NewLine}{Environment.NewLine}{notification.UserActionRequiredMessage}";

            // Toasts that need user action stay longer: 60 seconds by default instead of 3.
            displayDuration = _settings.Value.UserActionDisplayDuration;
        }
        
        // With the close button hidden, the chosen display duration decides how long the toast
        // stays.
        _toastManager.Show(title          : notification.Title.Value
                        , message        : message
                        , type           : MapNotificationType(notification.Level)
                        , areaName       : string.Empty 
                        , expirationTime : displayDuration
                        , ShowXbtn       : false
                        , icon           : _notificationIcon);

        // Show returns without awaiting anything, so a completed task is returned and the
        // cancellation token is not checked.
        return Task.CompletedTask;
    }

    private static ImageSource IconToImageSource()
    {
        var bitmapSource = Imaging.CreateBitmapSourceFromHIcon(icon: Resources.blue_q_icon.Handle
                                  , sourceRect: Int32Rect.Empty
                                  , sizeOptions: BitmapSizeOptions.FromEmptyOptions());

        bitmapSource.Freeze();

        return bitmapSource;
    }
    
    /// <summary>
    /// Enum values outside the three defined levels, such as a cast integer, throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static NotificationType MapNotificationType(UserNotificationLevel notificationLevel) => notificationLevel switch
    {
          UserNotificationLevel.Error       => NotificationType.Error
        , UserNotificationLevel.Information => NotificationType.Information
        , UserNotificationLevel.Warning     => NotificationType.Warning
        , _ => throw new ArgumentOutOfRangeException(nameof(notificationLevel), actualValue: notificationLevel, message: null)
    };
}
