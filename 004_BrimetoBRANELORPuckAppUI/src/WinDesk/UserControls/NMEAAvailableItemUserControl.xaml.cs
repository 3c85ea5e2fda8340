/*
 * Code-behind for a user control; its constructor only loads the layout defined in the matching
 * XAML through InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.UserControls
{
    /// <summary>
    /// Interaction logic for NMEAAvailableItemUserControl.xaml
    /// </summary>
    public partial class NMEAAvailableItemUserControl : UserControl, IComponentConnector
    {
        public NMEAAvailableItemUserControl()
        {
            this.InitializeComponent();
        }
    }
}
