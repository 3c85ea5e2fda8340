/*
 * Code-behind for a WPF MvvmCross page that picks a port. It gives the host window fixed
 * utility-bar flags, such as not top level and back supported. It passes back navigation to the
 * view model's GoBackCommand. When a list item is clicked while selected, its data context is
 * stored in the view model's SelectedPort.
 */
using System.Windows;
using System.Windows.Controls;
using MvvmCross.ViewModels;
using MvvmCross.Wpf.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using UIFramework.WinDesk.Menu;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    /// <summary>
    /// Interaction logic for NMEAPortSelectionView.xaml
    /// </summary>
    [MvxViewFor(typeof(NMEAPortSelectionViewModel))]
    public partial class NMEAPortSelectionView : MvxWpfViewEx, IUtilityBarSupport, IBackSupport
    {
        /// <summary>
        /// Yields null when no view model is bound or when the bound one is of another type.
        /// </summary>
        private NMEAPortSelectionViewModel ViewModel => base.ViewModel as NMEAPortSelectionViewModel;

        #region Constructor

        public NMEAPortSelectionView()
        {
            InitializeComponent();
        }

        #endregion


        #region IUtilityBarSupport

        public bool IsEditSaveCancelView => false;

        public bool IsRefresableView => false;
        public bool IsTopLevelView => false;
        public bool IsTrackingChanges => false;
        public string PageHeading => ViewModel == null ? string.Empty : ViewModel.Title;
        public bool IsBackSupportingView => true;
        public bool IsBackVisible => true;

        #endregion

        #region IUtilityBarSupport

        public void LinkToHost(IWindowFrameHost host)
        {
            
        }

        #endregion



        #region IBackSupport

        /// <summary>
        /// Back
        /// </summary>
        public void Back()
        {
            // Back may be called before a view model is bound, and in that case it does nothing.
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.GoBackCommand.Execute();
        }

        #endregion

        /// <summary>
        /// Finish 
        /// </summary>
        public void Finish()
        {

        }

        /// <summary>
        /// Start
        /// </summary>
        public void Start()
        {

        }

        protected void OnListItemClicked(object sender, RoutedEventArgs e)
        {
            var listBox = sender as ListBoxItem;
            // Only a selected item counts; a DataContext that is not an NMEAPort sets SelectedPort
            // to null.
            if (listBox != null && listBox.IsSelected)
            {
                ViewModel.SelectedPort = listBox.DataContext as NMEAPortSelectionViewModel.NMEAPort;
            }
        }
    }
}
