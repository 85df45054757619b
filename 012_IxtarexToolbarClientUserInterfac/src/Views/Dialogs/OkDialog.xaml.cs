/*
 * Shows a plain message whose title and text come from the options, bound to the window itself.
 */
using System;
using MahApps.Metro.Controls;

namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

public partial class OkDialog : MetroWindow
{
    public string DisplayText { get; set; }
    public OkDialog(ShowMessageBoxOptions options)
    {
        // Checked before InitializeComponent, so a null argument never builds the window.
        if (options is null)
            throw new ArgumentNullException(nameof(options));
        
        InitializeComponent();

        Title = options.Title;
        DisplayText = options.Text;
        this.DataContext = this;
    }
}
