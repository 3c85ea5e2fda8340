using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MvvmCross.ViewModels;
using MvvmCross.Wpf.Views;

using UIFramework.WinDesk.Menu;

using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    /// <summary>
    /// Interaction logic for LicensingView.xaml
    /// </summary>
    [MvxViewFor(typeof(LicensingViewModel))]
    public partial class LicensingView : MvxWpfViewEx, IUtilityBarSupport
    {
        public LicensingView()
        {
            InitializeComponent();
        }

        #region Protected Methods
        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // Enter and Return both submit the subscription and do not reach the base
                    // handler; every other key goes to the base handler as usual.
                    this.Model.DoSubmitSubscription();
                    break;
                default:
                    base.OnKeyUp(e);
                    break;
            }
        }
        #endregion

        #region Internal Properties
        public LicensingViewModel Model
        {
            get
            {
                return base.ViewModel as LicensingViewModel;
            }
        }
        public void SubmitOptionKey(object sender, EventArgs e)
        {
            // Event handler wired from markup; it submits the key the same way the Enter key does.
            this.Model.DoSubmitSubscription();
        }
        #endregion

        /// <summary>
        /// The list box would consume wheel events even when it has nothing to scroll, so the event
        /// is marked handled and raised again as a bubbling MouseWheel on the parent, letting the
        /// outer ScrollViewer scroll the page.
        /// </summary>
        private void SubscriptionsList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb != null)
            {
                // An event already handled elsewhere is left alone, so the wheel is never
                // forwarded twice.
                if (!e.Handled)
                {
                    e.Handled = true;
                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                    {
                        RoutedEvent = UIElement.MouseWheelEvent,
                        Source = sender,
                    };
                    // Assumes the list box's logical parent is a UIElement, which holds for the
                    // grid it sits in.
                    UIElement p = (lb.Parent) as UIElement;
                    p.RaiseEvent(eventArg);
                }
            }
        }

        #region UtilityBarSupport
        /// <summary>
        /// Check if host can Save and Cancel.
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        /// <returns>not Save and Cancel view ussually returns false.</returns>
        public bool IsEditSaveCancelView
        {
            get { return false; } 
        }
        /// <summary>
        /// Check if host can <b>Refresh</b> a view.
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        /// <returns> Not edit, save and cancel view usually returns false </returns>
        public bool IsRefresableView
        {
            get { return false; }
        }

        public bool IsTopLevelView
        {
            get { return true; }
        }

        /// <summary>
        /// Check if our view is tracking changes
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        /// <returns>not Save and Cancel view ussually returns false. Usually used for argument data.</returns>
        public bool IsTrackingChanges
        {
            get { return false; } 
        }

        /// <summary>
        /// Return the title of the view.
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        /// <returns>Returns the title of the page</returns>
        public string PageHeading
        {
            get 
            {
                if (Model == null)
                {
                    return string.Empty;
                }

                return Model.Title; 
            }
        }

        /// <summary>
        /// Attach the view to the host.
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        /// <param>IWindowFrameHost is the representagtion the the Host.</param>
        public void LinkToHost(IWindowFrameHost host)
        {
            
        }

        /// <summary>
        /// Check if to show back button on navbar.
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        /// <returns>not back selectable: returns false; Back selectable: returns true.</returns>
        public bool IsBackSupportingView
        {
            get { return false; }
        }

        /// <summary>
        /// All right guys! It's finished.
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        public void Finish()
        {

        }

        /// <summary>
        /// you are now being viewed.
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        public void Start()
        {
            
        }
        #endregion
    }
}
