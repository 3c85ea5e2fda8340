using System.Windows;
using System.Windows.Controls;
using System.IO;

using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Wpf.Views;

using UIFramework.WinDesk.Menu;

using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    /// <summary>
    /// Interaction logic for PreferencesView.xaml
    /// </summary>
    [MvxViewFor(typeof(PreferencesViewModel))]
    public partial class PreferencesView : MvxWpfViewEx, IUtilityBarSupport
    {
        FileSystemWatcher _watcher;

        public PreferencesView()
        {
            InitializeComponent();
        }

        #region Protected Methods
        protected override void OnViewWillAppear()
        {
            base.OnViewWillAppear();
            // StatusChanged fires once item containers are generated, the first point at which
            // each dropdown entry can be styled one by one.
            this.CurrentSelectSettings.ItemContainerGenerator.StatusChanged += CurrentSelectSettings_ItemContainerGeneratorStatusChanged;
            this.CurrentSelectSettings.Loaded += CurrentSelectSettings_Loaded;
            // Selection changes reuse the Loaded handler, so the closed combo box is restyled each
            // time the chosen profile changes.
            this.CurrentSelectSettings.SelectionChanged += CurrentSelectSettings_Loaded;
        }
        protected override void OnViewWillDisappear()
        {
            // Handlers are removed in reverse order of subscription so no handler outlives the
            // appearance that added it.
            this.CurrentSelectSettings.SelectionChanged -= CurrentSelectSettings_Loaded;
            this.CurrentSelectSettings.Loaded -= CurrentSelectSettings_Loaded;
            this.CurrentSelectSettings.ItemContainerGenerator.StatusChanged -= CurrentSelectSettings_ItemContainerGeneratorStatusChanged;
            base.OnViewWillDisappear();

        }
        #endregion

        private void CurrentSelectSettings_ItemContainerGeneratorStatusChanged(object sender, System.EventArgs e)
        {
            SelectCurrentUserSettingsInCombobox2();
        }

        private void CurrentSelectSettings_Loaded(object sender, System.EventArgs e)
        {
            SelectCurrentUserSettingsInCombobox();
        }

        /// <summary>
        /// Styles the combo box itself: bold when the selected profile is the active one, normal
        /// otherwise; no selection leaves the weight as it was.
        /// </summary>
        private void SelectCurrentUserSettingsInCombobox()
        {
            int sindex = this.CurrentSelectSettings.SelectedIndex;
            if (sindex == -1)
                return;
            PreferencesViewModel.SelectSettingsOption sel = (PreferencesViewModel.SelectSettingsOption)this.CurrentSelectSettings.Items[sindex];
            if(sel == null)
                return;
            var settingsManager = Mvx.Resolve<IAppSettingsManager>();

            // The comparison is case-sensitive, so profile names that differ only in case do not
            // match.
            if (string.Compare(sel.Name, settingsManager.AppSettings.UserSettingsName, false) == 0)
            {
                this.CurrentSelectSettings.FontWeight = FontWeights.Bold;
                return;
            }
            else
                this.CurrentSelectSettings.FontWeight = FontWeights.Normal;
            
        }

        /// <summary>
        /// Styles each generated dropdown entry so that only the active profile is bold; entries
        /// whose containers are not generated yet are skipped and get styled on a later
        /// StatusChanged.
        /// </summary>
        private void SelectCurrentUserSettingsInCombobox2()
        {
            var settingsManager = Mvx.Resolve<IAppSettingsManager>();
            int index = -1;
            foreach(PreferencesViewModel.SelectSettingsOption op in this.CurrentSelectSettings.Items)
            {
                // The index is increased before the null check, so it stays aligned with the item
                // position even when a container is missing.
                ComboBoxItem i = (ComboBoxItem)this.CurrentSelectSettings.ItemContainerGenerator.ContainerFromIndex(++index);
                if(i == null)
                    continue;
                if (string.Compare(op.Name, settingsManager.AppSettings.UserSettingsName, false) == 0)
                    i.FontWeight = FontWeights.Bold;
                else
                    i.FontWeight = FontWeights.Normal;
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
                return ViewModel == null ? string.Empty : ViewModel.Title; 
            }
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
        /// Attach the view to the host.
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        /// <param>IWindowFrameHost is the representagtion the the Host.</param>
        public void LinkToHost(IWindowFrameHost host)
        {
            
        }

        /// <summary>
        /// You are now being viewed.
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        public void Start()
        {
            // Watchout for a settings file created. Make sure we reload the new settings file
            _watcher = new FileSystemWatcher(Brimeto.BRANELOR.PuckApp.UI.Common.Bootstrapper.Instance.UserSettingsPath);
            _watcher.EnableRaisingEvents = true;
            // The filter limits events to profile files by extension, for example "*" plus the
            // user settings extension.
            _watcher.Filter = "*" + ApplicationDefaults.UserSettingsExtension;

            // These events come from the watcher, so the handlers below reload the options from
            // the watcher's callback.
            _watcher.Created += SettingsFileCreated;
            _watcher.Renamed += SettingsFileRenamed;
        }

        private PreferencesViewModel ViewModel
        {
            get { return base.ViewModel as PreferencesViewModel; }
        }

        /// <summary>
        /// All right guys! It's finished.
        /// </summary>
        /// <remarks>Called by the Host: </remarks>
        public void Finish()
        {
            // Finish assumes Start has already created the watcher.
            _watcher.Created -= SettingsFileCreated;
            _watcher.Renamed -= SettingsFileRenamed;
        }
        #endregion

        private void SettingsFileRenamed(object sender, RenamedEventArgs b)
        {
            // If the active profile's file was renamed, the profile under the new name is
            // activated before the list is reloaded, so the active marker follows the file.
            var select = this.ViewModel.ActiveSettings.Name == System.IO.Path.GetFileNameWithoutExtension(b.OldName);
            if (select)
                this.ViewModel.ActivateSettings(System.IO.Path.GetFileNameWithoutExtension(b.Name));

            this.ViewModel.LoadSettingsOptions();
        }

        private void SettingsFileCreated(object sender, FileSystemEventArgs b)
        {
            this.ViewModel.LoadSettingsOptions();
        }
    }
}
