using System.Windows.Controls;

namespace UIFramework.WinDesk.UserControls
{
    /// <summary>
    /// The framework's combo box; it behaves as a ComboBox.
    /// </summary>
    public class FrameworkComboBox : ComboBox
    {
    }
}
