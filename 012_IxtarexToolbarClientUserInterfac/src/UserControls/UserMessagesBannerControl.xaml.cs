/*
 * Code-behind that only builds the banner's XAML components; the data context is inherited from
 * the parent.
 */
using System.Windows.Controls;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls
{
    /// <summary>
    /// Interaction logic for UserMessagesBannerControl.xaml
    /// </summary>
    public partial class UserMessagesBannerControl : UserControl
    {
        public UserMessagesBannerControl()
        {
            this.InitializeComponent();
        }
    }
}
