/*
 * Code-behind that only builds the XAML components; the data context is inherited from the parent.
 */
using System.Windows.Controls;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls
{
    /// <summary>
    /// Interaction logic for PreApprovedMessageSelection.xaml
    /// </summary>
    public partial class PreApprovedMessageSelection : UserControl
    {
        public PreApprovedMessageSelection()
        {
            this.InitializeComponent();
        }
    }
}
