using System.Windows.Controls;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls
{
    /// <summary>
    /// Interaction logic for ToolbarLogo.xaml
    /// </summary>
    public partial class ToolbarLogo : UserControl
    {
        /// <summary>
        /// Only loads its XAML; it has no state or behaviour of its own.
        /// </summary>
        public ToolbarLogo()
        {
            InitializeComponent();
        }
    }
}
