/*
 * Code-behind that asks ViewModelLocator for this control's model under the
 * "Dialogs.PreApprovedMessaging" key.
 */
using System.Windows.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls
{
    /// <summary>
    /// Interaction logic for PreApprovedMessageCode.xaml
    /// </summary>
    public partial class PreApprovedMessageCode : UserControl
    {
        public PreApprovedMessageCode()
        {
            // The data context is set before InitializeComponent, so bindings resolve against the
            // model from the moment they are created.
            this.DataContext = ViewModelLocator.GetModelForUserControl<PreApprovedMessageCode>("Dialogs.PreApprovedMessaging");
            this.InitializeComponent();
        }
    }
}
