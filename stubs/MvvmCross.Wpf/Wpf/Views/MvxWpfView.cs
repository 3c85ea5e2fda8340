// Small replacement for MvvmCross's MvxWpfView (MvvmCross is not served by any registry), written
// from this program's calls: 004's MvxWpfViewEx derives from it and its presenter reads
// ViewModel and calls Dispose().
using System;
using System.Windows.Controls;
using MvvmCross.ViewModels;

namespace MvvmCross.Wpf.Views
{
    /// <summary>
    /// A user control that shows a view model: the view model is its DataContext.
    /// </summary>
    public class MvxWpfView : UserControl, IDisposable
    {
        public IMvxViewModel ViewModel
        {
            get { return DataContext as IMvxViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Lets go of the view model, so its bindings no longer hold this view.
        /// </summary>
        public void Dispose()
        {
            DataContext = null;
        }
    }
}
