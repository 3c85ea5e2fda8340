namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Markup;
    using MvvmCross.ViewModels;
    using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
    using UIFramework.WinDesk.Menu;

    [MvxViewFor(typeof(DeveloperModeViewModel))]
    public class DeveloperModeView : MvxWpfViewEx, IUtilityBarSupport, IBackSupport, IComponentConnector
    {
        private bool _contentLoaded;

        public DeveloperModeView()
        {
            this.InitializeComponent();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }

            this._contentLoaded = true;

            Application.LoadComponent(this, new Uri("/GNSSStatus;component/Views/DeveloperModeView.xaml", UriKind.Relative));
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }

        private DeveloperModeViewModel ViewModel
        {
            get
            {
                return base.ViewModel as DeveloperModeViewModel;
            }
        }

        /// <summary>
        /// Indicate to window framework whether the view being hosted supports editing with save and cancel buttons.
        /// </summary>
        public bool IsEditSaveCancelView
        {
            get { return false; }
        }

        /// <summary>
        ///  Indicate to window framework whether the hosted view supports a refresh button.
        /// </summary>
        public bool IsRefresableView
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates to window framework whether the view supports being a Layer 1 window.
        /// </summary>
        public bool IsTopLevelView
        {
            get { return true; }
        }

        /// <summary>
        ///  Indicates to window frame work whether the view supports the show save hint feature of tracking changes in edit mode.
        /// </summary>
        public bool IsTrackingChanges
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the Page Heading for the view
        /// </summary>
        /// <remarks>This is required as part of the IUtilityBarSupport in this view for the page heading to be present in the title bar</remarks>
        public string PageHeading
        {
            get 
            {
                // check the view model to ensure it is initialized
                if (null == this.ViewModel)
                {
                    return string.Empty;
                }

                return this.ViewModel.Title; 
            }
        }

        /// <summary>
        /// Indicate to window framework whether the view being hosted supports the Back menu action.
        /// </summary>
        public bool IsBackSupportingView
        {
          get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the back command is visible
        /// </summary>
        public bool IsBackVisible
        {
          get { return true; }
        }

        /// <summary>
        ///  Perform the back action
        ///  Called by framework when hosted view IsBackSupportingView is true
        /// </summary>
        public void Back()
        {
          if (this.ViewModel == null)
          {
            // Exit here if the view model hasn't be initialized yet
            return;
          }

          this.ViewModel.GoBackCommand.Execute(null);
        }

        /// <summary>
        ///  Called by framework once UC is loaded and framework is ready to provide IWindowFrameHost to UC
        /// </summary>
        public void LinkToHost(IWindowFrameHost host)
        { 
        }

        /// <summary>
        ///  Called by framework once IWindowFrame is closed
        /// </summary>
        /// <remarks>Use this method to do any cleanup</remarks>
        public void Finish()
        {
        }

        /// <summary>
        /// Called by framework once IWindowFrame is shown
        /// </summary>
        public void Start()
        {
        }
    }
}
