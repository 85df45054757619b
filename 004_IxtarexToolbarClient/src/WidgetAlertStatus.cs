/*
 * Whether a widget alert is shown: None by default, or Display.
 */
namespace Ixtarex.Toolbar.Client;

public enum WidgetAlertStatus
{
    None, Display
}
