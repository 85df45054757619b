/*
 * Shows a modal yes/no question whose title, question and button labels all come from the passed
 * options. The window binds to its own properties, and confirming sets a true dialog result.
 */
using System.Windows;
using Ardalis.GuardClauses;
using MahApps.Metro.Controls;

namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

public partial class ConfirmActionDialog : MetroWindow
{
    public string QuestionText { get; init; }
    public string ConfirmationOfActionLabel { get; init; }
    public string RejectionOfActionLabel { get; init; }
    
    public ConfirmActionDialog(ShowConfirmationMessageBoxOptions options)
    {
        // Runs before InitializeComponent, so null options fail before any visual tree is built.
        Guard.Against.Null(options);
        
        InitializeComponent();

        this.Title = options.Title;
        this.QuestionText = options.QuestionText;
        this.ConfirmationOfActionLabel = options.ConfirmationButtonLabel;
        this.RejectionOfActionLabel = options.RejectionButtonLabel;

        // The XAML binds to this window's own properties, so they must be set before the
        // DataContext is assigned.
        this.DataContext = this;
    }

    private void BtnDialogConfirm_OnClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult on a window opened with ShowDialog also closes it and returns true
        // to the caller.
        this.DialogResult = true;
    }
}
