using System.Windows;
using MvvmCross.ViewModels;
using MvvmCross.Wpf.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using UIFramework.WinDesk.Menu;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    /// <summary>
    /// Interaction logic for StatusView.xaml
    /// </summary>
    [MvxViewFor(typeof(StatusViewModel))]
    public partial class StatusView : MvxWpfViewEx, IUtilityBarSupport
    {
        #region Properties

        /// <summary>
        /// ViewModel accessor.
        /// </summary>
        private StatusViewModel ViewModel => base.ViewModel as StatusViewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public StatusView()
        {
            // Builds the scroll viewer and the status grids; the boundary feedback handler named
            // in the XAML must exist on this class or loading fails.
            InitializeComponent();
        }

        #endregion

        #region IUtilityBarSupport

        /// <summary>
        /// Gets a value indicating whether this is editing save cancel view.
        /// </summary>
        /// <value>
        /// <c>true</c> if this is editing save cancel view; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditSaveCancelView => false;

        /// <summary>
        /// Gets a value indicating whether this instance is refresable view.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is refresable view; otherwise, <c>false</c>.
        /// </value>
        public bool IsRefresableView => false;

        /// <summary>
        /// Gets a value indicating whether this instance is top level view.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is top level view; otherwise, <c>false</c>.
        /// </value>
        public bool IsTopLevelView => true;

        /// <summary>
        /// Gets a value indicating whether this instance is tracking changes.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is tracking changes; otherwise, <c>false</c>.
        /// </value>
        public bool IsTrackingChanges => false;

        /// <summary>
        /// Gets the page heading.
        /// </summary>
        /// <value>
        /// The page heading.
        /// </value>
        public string PageHeading => ViewModel == null ? string.Empty : ViewModel.Title;

        /// <summary>
        /// Gets a value indicating whether this instance is back supporting view.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is back supporting view; otherwise, <c>false</c>.
        /// </value>
        public bool IsBackSupportingView => false;

        /// <summary>
        /// Links to host.
        /// </summary>
        /// <param name="host">The host.</param>
        public void LinkToHost(IWindowFrameHost host)
        {

        }

        /// <summary>
        /// Finishes this instance.
        /// </summary>
        public void Finish()
        {

        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {

        }

        #endregion
    }
}
