/*
 * Code-behind for a user control whose constructor just builds the layout declared in its XAML by
 * calling InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.UserControls
{
    /// <summary>
    /// Interaction logic for NMEASelectedItemUserControl.xaml
    /// </summary>
    public partial class NMEASelectedItemUserControl : UserControl, IComponentConnector
    {
        public NMEASelectedItemUserControl()
        {
            this.InitializeComponent();
        }
    }
}
