/*
 * Lists downloaded messages in a data grid. Selecting a row, or pressing Enter on it, passes that
 * message to the view model and waits for the result. The grid's cell selection is cleared first.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

[ViewModel(typeof(DocumentListDialogViewModel))]
public partial class DocumentListDialog : MetroWindow
{
    public DocumentListDialog()
    {
        InitializeComponent();
        DataContext = ViewModelLocator.GetModelFor<DocumentListDialog>();
    }
    
    
    private void Selector_OnSelected(object sender, RoutedEventArgs e)
    {
        var dataGrid = (DataGrid)sender;
        
        // A null here, from an empty selection or an item that is not a DownloadedMessage, ends
        // the handler with no action.
        var selectedRow =  dataGrid.SelectedItem as DownloadedMessage;

        if (selectedRow is null)
        {
            return;
        }
        
        dataGrid.UnselectAllCells();
        
        var viewModel = (DocumentListDialogViewModel)DataContext;
        // Blocks the UI thread until the view model has finished handling the message.
        viewModel.OnMessageSelectedAsync(selectedRow, CancellationToken.None).GetAwaiter().GetResult();
    }

    private void DataGrid_OnKey(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }

        // Marking the key as handled stops the grid's own Enter handling, such as moving to the
        // next row. Enter then reuses the selection path on the current row.
        e.Handled = true;
        Selector_OnSelected(sender, new RoutedEventArgs());
    }
}
