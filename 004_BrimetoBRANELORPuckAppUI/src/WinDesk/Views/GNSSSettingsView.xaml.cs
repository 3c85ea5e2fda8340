using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Wpf.Views;
using UIFramework.WinDesk.Menu;

using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;



namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    /// <summary>
    /// Interaction logic for GNSSSettingsView.xaml
    /// </summary>
    [MvxViewFor(typeof(GNSSSettingsViewModel))]
    public partial class GNSSSettingsView : MvxWpfViewEx, IUtilityBarSupport, ISaveAndCancel, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by LinkToHost; Cancel and Save use it without checking for null, while
        /// ModelPropertyChanged checks it first.
        /// </summary>
        private IWindowFrameHost _host;

        /// <summary>
        /// Constructor.
        /// </summary>
        public GNSSSettingsView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Convert the <c>base.ViewModel</c> into a <see cref="GNSSSettingsViewModel"/>.
        /// </summary>
        private GNSSSettingsViewModel Model
        {
            get
            {
                return base.ViewModel as GNSSSettingsViewModel;
            }
        }

        /// <summary>
        /// Subscribe to needed events. 
        /// </summary>
        protected override void OnViewWillAppear()
        {
            // The model is cast to MvxNotifyPropertyChanged, so this subscription requires the
            // ViewModel to be set and to derive from that type before the view appears.
            base.OnViewWillAppear();
            (Model as MvxNotifyPropertyChanged).PropertyChanged += ModelPropertyChanged;
        }

        /// <summary>
        /// Unsubscribe from needed events. 
        /// </summary>
        protected override void OnViewWillDisappear()
        {
            (Model as MvxNotifyPropertyChanged).PropertyChanged -= ModelPropertyChanged;
            base.OnViewWillDisappear();
        }

        /// <summary>
        /// Get a Boolean value indicating if the View is an Edit , Save and Cancel View.
        /// </summary>
        public bool IsEditSaveCancelView
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Get a Boolean value indicating if the Current View can be refreshed.
        /// </summary>
        public bool IsRefresableView
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Get a Boolean value indicating if the Current View is one of the Top Views.
        /// </summary>
        public bool IsTopLevelView
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Get a Boolean value indicating if the Current View is tracking any changes made by the user in the UI.
        /// </summary>
        public bool IsTrackingChanges
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Get the page heading to be shown by the framework in the upper portion of the window.
        /// </summary>
        public string PageHeading
        {
            get
            {
                if (Model != null)
                {
                    return Model.Title;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Get a Boolean value indicating if the framework shows the back button in the upper portion of the window.
        /// </summary>
        public bool IsBackSupportingView
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Let the Framework Host Window link to the Framework View Controller.
        /// </summary>
        public void LinkToHost(IWindowFrameHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Finish the Framework View Controller.
        /// </summary>
        public void Finish()
        {
        }

        /// <summary>
        /// Start the Framework View Controller.
        /// </summary>
        public void Start()
        {
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raising change notices for both derived properties lets bindings re-read them,
            // because they only forward model values and have no change events of their own.
            OnPropertyChanged("ButtonsVisible");
            OnPropertyChanged("IsEditing");

            // Every model property change re-syncs the host with the model's editing flag, so the
            // host enters edit mode or cancels to match the model whenever any property changes.
            if (_host != null && Model != null)
            {
                if (Model.IsEditingMode)
                    _host.Edit();
                else
                    _host.Cancel();
            }

            // This call is skipped until _host has been set through LinkToHost.
            if (_host != null)
                _host.UpdateButtonVisibility();
        }

        /// <summary>
        /// Dispatch the event to all registered subscribers.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A event raised whenever a public Boolean property has changed value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Cancel the Edit Process of the current user control and discard all changes made there.
        /// </summary>
        public void Cancel()
        {
            // The model discards its changes before the host is told, so the host sees the
            // reverted state.
            Model.CancelCommand.Execute();
            _host.Cancel();
        }

        /// <summary>
        /// Save all changes made in the current user control.
        /// </summary>
        public void Save()
        {
            // The model applies its changes first, then the host finishes its own save handling.
            Model.ApplyCommand.Execute();
            _host.Save();
        }

        /// <summary>
        /// Get a Boolean value indicating if the View is in Edit Mode.
        /// </summary>
        public bool IsEditing
        {
            get 
            {
                if (Model == null)
                    return false;

                // Editing is reported from whether the model shows save and cancel buttons, not
                // from IsEditingMode.
                return Model.ShowSaveCancelButtons; 
            }
        }

        /// <summary>
        /// Get a Boolean value indicating if the buttons should be visible.
        /// </summary>
        public bool ButtonsVisible
        {
            get 
            {
                if (Model == null)
                    return false;

                // The buttons follow whether the source can be configured, so a source that cannot
                // be configured hides them even while editing.
                return Model.IsSourceConfigurable; 
            }
        }
    }
}
