/*
 * A button control whose click copies the bindable ClipboardText to the system clipboard, with
 * ButtonText as a bindable label that defaults to a resource string.
 */
using System.Windows;
using System.Windows.Controls;
using static Ixtarex.Toolbar.Client.StringExtensions;

// ReSharper disable InconsistentNaming
namespace Ixtarex.Toolbar.Client.UserInterface.UserControls;

/// <summary>
/// Interaction logic for CopyToClipboardButton.xaml
/// </summary>
public partial class CopyToClipboardButton : UserControl
{
    /// <summary>
    /// Defaults to null, so a button with no bound text copies nothing when clicked.
    /// </summary>
    public static readonly DependencyProperty ClipboardTextProperty =
        DependencyProperty.Register("ClipboardText", typeof(string), typeof(CopyToClipboardButton),
            new PropertyMetadata(null));

    public string ClipboardText {
        get { return (string)GetValue(ClipboardTextProperty); }
        set { SetValue(ClipboardTextProperty, value); }
    }
    
    /// <summary>
    /// The default label is read from the resources once, when this static field is initialized,
    /// and is shared by every instance that doesn't set ButtonText.
    /// </summary>
    public static readonly DependencyProperty ButtonTextProperty =
        DependencyProperty.Register("ButtonText", typeof(string), typeof(CopyToClipboardButton),
            new PropertyMetadata(UserInterface.Properties.Resources.Button_CopyToClipboard_DefaultLabelText));

    public string ButtonText
    {
        get { return (string)GetValue(ButtonTextProperty); }
        set { SetValue(ButtonTextProperty, value); }
    }

    public CopyToClipboardButton()
    {
        InitializeComponent();
    }

    private void CopyToClipboardButton_OnClick(object sender, RoutedEventArgs e)
    {
        var text = ClipboardText;
        // Text that fails the IsNotNullOrWhiteSpace check is not copied, and the clipboard keeps
        // whatever it held before.
        if (text.IsNotNullOrWhiteSpace())
        {
            Clipboard.SetText(text);
        }
    }
}
