/*
 * Backs a preferences screen that lists the configuration files in the user settings folder, lets
 * the user activate or delete one, and edits unit system, start-up position source and position
 * display format. Configurations are tracked by name: UserSettingsName holds the pending choice
 * from the UI, while AppSettings.UserSettingsName holds the active one. Comparing the two decides
 * whether UseSettings or DeleteSettings may act. LoadSettingsOptions rebuilds the option list from
 * the file system, and the constructor calls it once the settings manager is stored. While shown,
 * the view model re-raises notifications for settings-derived properties on each user settings
 * change, and the other pickers read and write UserPreferences through fixed tables of localized
 * labels and enum values.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Utilities;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
	public partial class PreferencesViewModel : ReceiverWorkflowViewModelBase
	{
        /// <summary>
        /// Resolves the settings manager from the MvvmCross container and delegates to the
        /// two-argument constructor, whose body runs first; DeletingSettings is set afterwards.
        /// </summary>
        public PreferencesViewModel(IMvxNavigationService navigationService) : this(navigationService, Mvx.Resolve<IAppSettingsManager>())
        {
            DeletingSettings = false;
        }

#region Constructor
        /// <summary>
        /// The settings manager is stored before LoadSettingsOptions runs, because loading reads
        /// AppSettings.UserSettingsName through it to pick the initial selection.
        /// </summary>
        public PreferencesViewModel(IMvxNavigationService navigationService, IAppSettingsManager settingsManager) : base(navigationService)
        {
            Title = Catalog.GetString("Preferences");
            _settingsManager = settingsManager;

            LoadSettingsOptions();
        }
#endregion

#region Lifecycle
        protected override void Show()
        {
            base.Show();
            // Subscribed only while shown, so a hidden view model does not react to settings
            // changes; Hide removes the same handler.
            _settingsManager.UserSettingsChanged += SettingsManager_UserSettingsChanged;
        }

        protected override void Hide()
        {
            // Unsubscribes before base.Hide, mirroring Show, which subscribes after base.Show.
            _settingsManager.UserSettingsChanged -= SettingsManager_UserSettingsChanged;

            base.Hide();
        }
#endregion

#region UI Settings
        /// <summary>
        /// Catalog strings in static fields are resolved once, when the type is first initialized.
        /// </summary>
        private static readonly string _promptSelectSettings = Catalog.GetString("Configuration");
        public string PromptSelectSettings => _promptSelectSettings;

        /// <summary>
        /// A configuration is identified only by its file name without extension; equality is not
        /// overridden, so lookups such as IndexOf compare references.
        /// </summary>
        public class SelectSettingsOption
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// Rebuilt by LoadSettingsOptions; its order is the file enumeration order, which
        /// SelectSettingsOptions and ActiveConfigurationPosition both rely on.
        /// </summary>
        private ObservableCollection<SelectSettingsOption> _selectSettingsOptions = new ObservableCollection<SelectSettingsOption>();
        public SelectSettingsOption CurrentSelectSettingsOption
        {
            get
            {
                SelectSettingsOption option = null;
                try{
                    // First throws when no option matches the pending name, for example when it is
                    // null or its file was deleted, and the catch then falls back to the first
                    // option.
                    option = SelectSettingsOptions.First(o => o.Name == UserSettingsName);
                }catch(Exception){
                    option = SelectSettingsOptions[0];
                }
                return option;
            }
            set
            {
                // A null assignment is ignored, so the pending name is kept.
                if (value != null)
                {
                    UserSettingsName = value.Name;
                    RaisePropertyChanged(() => CurrentSelectSettingsOption);
                    // A new pending selection can change whether it differs from the active
                    // configuration, so both dependent flags are refreshed too.
                    RaisePropertyChanged(() => UserSettingsHasChanged);
                    RaisePropertyChanged(() => CanDeleteSettings);
                }
            }
        }

        /// <summary>
        /// Pending configuration name chosen in the UI; null until something is selected, and it
        /// only becomes active through ActivateSettings.
        /// </summary>
        private string UserSettingsName { get; set; }

        public SelectSettingsOption[] SelectSettingsOptions
        {
            // Returns a new array copy on each read, so bindings get a fresh list after
            // RaisePropertyChanged.
            get { return _selectSettingsOptions.ToArray(); }
        }

        public void LoadSettingsOptions()
        {
            _selectSettingsOptions.Clear();
            try
            {
                // Only top-level files with the user settings extension are listed; a file named
                // Survey with that extension becomes an option named Survey.
                var settingsFiles = Directory.GetFiles(Bootstrapper.Paths.UserSettingsPath, "*." + ApplicationDefaults.UserSettingsExtension, SearchOption.TopDirectoryOnly);
                foreach (var file in settingsFiles)
                {
                    _selectSettingsOptions.Add(new SelectSettingsOption { Name = Path.GetFileNameWithoutExtension(file) });
                }
                try
                {
                    // Keeps the pending name across reloads when one exists, otherwise starts from
                    // the active configuration's name; if no file matches, First throws and the
                    // catch logs and picks the first option.
                    CurrentSelectSettingsOption = _selectSettingsOptions.First(so => so.Name == (string.IsNullOrEmpty(UserSettingsName) ? _settingsManager.AppSettings.UserSettingsName : UserSettingsName));
                }
                catch (Exception e) {
                    Log.Instance(this).Error("Unable to select settings option", e);
                    CurrentSelectSettingsOption = SelectSettingsOptions[0];
                }
                RaisePropertyChanged(() => SelectSettingsOptions);
                RaisePropertyChanged(() => CurrentSelectSettingsOption);

            }catch(Exception)
            {
                // Any failure while listing the folder, such as a missing directory, lands here,
                // after the list has already been cleared.
                Log.Instance(this).Error("Could not locate Settings folder");
            }
        }

        public SelectSettingsOption ActiveSettings
        {
            // Option whose name equals the active configuration; First throws if no such file was
            // listed.
            get { return _selectSettingsOptions.First(o => o.Name == _settingsManager.AppSettings.UserSettingsName); }
        }
        public int ActiveConfigurationPosition
        {
            // Position of the active option in the backing list, which equals its index in
            // SelectSettingsOptions because ToArray keeps order.
            get { return _selectSettingsOptions.IndexOf(ActiveSettings); }
        }
        public bool UserSettingsHasChanged
        {
            // True only when a pending name exists and differs from the active one under ordinal,
            // case-sensitive comparison; a null pending name counts as unchanged.
            get { return UserSettingsName != null && !UserSettingsName.Equals(_settingsManager.AppSettings.UserSettingsName); }
        }
        public bool CanDeleteSettings
        {
            // Only a configuration other than the active one may be deleted, which is the same
            // test as a pending change.
            get { return UserSettingsHasChanged; }
        }

        public ICommand UseSettingsCommand
        {
            // A new command is created on each read.
            get { return new MvxCommand(UseSettings); }
        }

        public void UseSettings()
        {
            // Does nothing when the pending selection already is the active configuration;
            // otherwise the change applies only after the user confirms.
            if (UserSettingsHasChanged)
            {
                AlertService.Confirm(
                        Catalog.GetString("Configuration"),
                        Catalog.GetString("Changing configurations will apply to all settings. Do you wish to continue?"),
                        Catalog.GetString("Yes"),
                        Catalog.GetString("No"),
                        result =>
                        {
                            if (result)
                            {
                                // UserSettingsName is read when the dialog answers, so whatever is
                                // selected at that moment is activated.
                                ActivateSettings(UserSettingsName);
                            }
                        }
                    );
            }
        }

        public void ActivateSettings(string userSettingsName)
        {
            // Only the name in the app settings changes here; no file is read.
            _settingsManager.AppSettings.UserSettingsName = userSettingsName;
        }
        public string SelectedSettingsFilePath
        {
            // File path for the pending selection, unlike UserSettingsFilePath, which uses the
            // active name.
            get { return Path.Combine(Bootstrapper.Paths.UserSettingsPath, $"{UserSettingsName}.{ApplicationDefaults.UserSettingsExtension}"); }
        }
        public ICommand DeleteSettingsCommand
        {
            get { return new MvxCommand(DeleteSettings); }
        }
        public void DeleteSettings()
        {
            if (CanDeleteSettings)
            {
                AlertService.Confirm(
                        Catalog.GetString("Delete Configuration"),
                        Catalog.GetString("This configuration will be deleted. Do you wish to continue?"),
                        Catalog.GetString("Yes"),
                        Catalog.GetString("No"),
                        result =>
                        {
                            if (result)
                            {
                                // Stops before building a file path from an empty option name.
                                if (CurrentSelectSettingsOption == null || string.IsNullOrEmpty(CurrentSelectSettingsOption.Name))
                                {
                                    Log.Instance(this).Error("Unable to get current select settings option");
                                    return;
                                }

                                // DeletingSettings stays true from before the delete until reload
                                // and reselection finish, and is reset even when the delete
                                // throws.
                                DeletingSettings = true;
                                string deleteThisFile = SelectedSettingsFilePath;
                                try
                                {
                                    File.Delete(deleteThisFile);
                                    // The reload still holds the deleted name as pending, so its
                                    // lookup fails, logs, and falls back to the first option;
                                    // SelectActiveConfiguration then moves the selection to the
                                    // active configuration, which makes UserSettingsHasChanged
                                    // false.
                                    LoadSettingsOptions();
                                    SelectActiveConfiguration();
                                }
                                catch (Exception e)
                                {
                                    // Only the exception message is logged; steps after the
                                    // failing one do not run.
                                    Log.Instance(this).ErrorFormat("Unable to delete settings file: {0}", e.Message);
                                }
                                DeletingSettings = false;
                            }
                        }
                    );
            }else
            {
                // Reached when the selection equals the active configuration or nothing has been
                // picked yet.
                AlertService.Show("", "The selected configuration is currently in use, and cannot be deleted.");
            }
        }
        public bool DeletingSettings { get; private set; }

        public void SelectActiveConfiguration()
        {
            // Assigning through the setter updates the pending name and raises its notifications;
            // ActiveSettings throws first if the active configuration has no listed file.
            CurrentSelectSettingsOption = SelectSettingsOptions[ActiveConfigurationPosition];
        }
        #endregion

        /// <summary>
        /// The event argument is unused; every raised property reads from the settings manager, so
        /// bindings re-read current values.
        /// </summary>
        private void SettingsManager_UserSettingsChanged(UserSettings userSettings)
        {
            RaisePropertyChanged(() => UserSettingsHasChanged);
            RaisePropertyChanged(() => CanDeleteSettings);
            RaisePropertyChanged(() => CurrentUnitSystem);
            RaisePropertyChanged(() => CurrentStartUpOption);
            RaisePropertyChanged(() => CurrentPositionDisplayFormatOption);
            RaisePropertyChanged(() => ActiveSettings);
        }

        public string UserSettingsFilePath
        {
            get{
                // Built the same way as SelectedSettingsFilePath but from the active
                // configuration's name.
                return Path.Combine(Bootstrapper.Paths.UserSettingsPath, $"{_settingsManager.AppSettings.UserSettingsName}.{ApplicationDefaults.UserSettingsExtension}");
            }
        }

		#region Units
        private static readonly string _promptUnitSystem = Catalog.GetString("Unit System");
		public string PromptUnitSystem => _promptUnitSystem;

        private static readonly string _usUnitSystem = Catalog.GetString("US", "Abbreviation of 'Unites States'. Unit system (Imperial) - for distance");
        private static readonly string _metricUnitSystem = Catalog.GetString("Metric", "Unit System - for distance");

        public string UnitSystemString
        {
            // Any value other than US shows the metric label.
            get{return _settingsManager.UserPreferences.UnitSystem == UserSettingsValues.UnitSystemType.US ? _usUnitSystem : _metricUnitSystem;}
        }

        public UserSettingsValues.UnitSystemType UnitSystem
        {
            get { return _settingsManager.UserPreferences.UnitSystem; }
            set
            {
                // Written straight into UserPreferences; nothing is saved here.
                _settingsManager.UserPreferences.UnitSystem = value;
                RaisePropertyChanged(() => UnitSystem);
            }
        }

        public class UnitSystemInfo : SettingViewObject
        {
            public UserSettingsValues.UnitSystemType System { get; set; }
        }
        /// <summary>
        /// An instance initializer may use the static labels, since static fields are set before
        /// any instance exists; array order is display order, Metric then US.
        /// </summary>
        private readonly UnitSystemInfo[] _unitSystems = {
                new UnitSystemInfo
                {
                    Prompt = _promptUnitSystem,
                    Name = _metricUnitSystem,
                    System = UserSettingsValues.UnitSystemType.Metric
                },
                new UnitSystemInfo
                {
                    Prompt = _promptUnitSystem,
                    Name = _usUnitSystem,
                    System = UserSettingsValues.UnitSystemType.US
                }
        };
        public UnitSystemInfo[] UnitSystemInfos
        {
            get { return _unitSystems; }
        }

        public UnitSystemInfo CurrentUnitSystem
        {
            // First throws if the preference holds a value missing from this table.
            get { return UnitSystemInfos.First(us => us.System == _settingsManager.UserPreferences.UnitSystem); }
            set
            {
                // A null value would throw here, because the setter does not check for it.
                _settingsManager.UserPreferences.UnitSystem = value.System;
                RaisePropertyChanged(() => UnitSystem);
            }
        } 
        #endregion

        #region Positioning
        private static readonly string _promptPositionSource = Catalog.GetString("Start-up Position Source", "Label for selection control containing start up connection options");
        public string PromptPositionSource => _promptPositionSource;

        private static readonly string _promptLastUsed = Catalog.GetString("Last used", "Label for selection control containing start up connection options");
        /// <summary>
        /// This label comes from PositionSourceNameConverter rather than the catalog.
        /// </summary>
        private static readonly string _promptLocationServices = PositionSourceNameConverter.Convert("Location Services");

        public class StartUpConnectionOption : SettingViewObject
        {
            public UserSettingsValues.StartUpConnectionType StartUpConnectionType { get; set; }
        }

        public StartUpConnectionOption CurrentStartUpOption
        {
            // Maps the stored start-up type back to its table entry; First throws for a type not
            // in the table.
            get { return StartUpOptions.First(suco => suco.StartUpConnectionType == _settingsManager.UserPreferences.StartupConnection); }
            set
            {
                _settingsManager.UserPreferences.StartupConnection = value.StartUpConnectionType;
                RaisePropertyChanged(() => CurrentStartUpOption);
            }
        }

        /// <summary>
        /// Only these two entries can be matched by CurrentStartUpOption; unlike the unit table,
        /// Prompt is left unset.
        /// </summary>
        private readonly StartUpConnectionOption[] _startUpOptions = {
                new StartUpConnectionOption
                {
                    Name = _promptLastUsed,
                    StartUpConnectionType = UserSettingsValues.StartUpConnectionType.LastUsed
                },
                new StartUpConnectionOption
                {
                    Name = _promptLocationServices,
                    StartUpConnectionType = UserSettingsValues.StartUpConnectionType.LocationServices
                }
        };

        public StartUpConnectionOption[] StartUpOptions
        {
            get { return _startUpOptions; }
        }
        #endregion

        #region PositionDisplayFormat
        private static readonly string _promptPositionDisplayFormat = Catalog.GetString("Position Format", "Label for selection control containing gps position display formats");

        public string PromptPositionDisplayFormat => _promptPositionDisplayFormat;

        private static readonly string _promptDegrees = Catalog.GetString("Degrees Minutes Seconds", "Display Format - displays a gps position using Degrees (...minutes and seconds...)");
        private static readonly string _promptDecimalDegrees = Catalog.GetString("Decimal degrees", "Display Format - displays a gps position using Decimal Degrees");

        public class PositionDisplayFormatOption : SettingViewObject
        {
            public UserSettingsValues.PositionDisplayFormatType PositionDisplayFormat { get; set; }
        }
        /// <summary>
        /// Array order is display order: degrees, minutes and seconds first, then decimal degrees.
        /// </summary>
        private readonly PositionDisplayFormatOption[] _positionDisplayFormatOptions = {
                new PositionDisplayFormatOption
                {
                    Name = _promptDegrees,
                    PositionDisplayFormat = UserSettingsValues.PositionDisplayFormatType.Degrees
                },
                new PositionDisplayFormatOption
                {
                    Name = _promptDecimalDegrees,
                    PositionDisplayFormat = UserSettingsValues.PositionDisplayFormatType.DecimalDegrees
                }
            };
        public PositionDisplayFormatOption CurrentPositionDisplayFormatOption
        {
            // Maps the stored display format to its table entry; First throws for a format not in
            // the table.
            get { return PositionDisplayFormatOptions.First(option => option.PositionDisplayFormat == _settingsManager.UserPreferences.PositionDisplayFormat); }
            set
            {
                _settingsManager.UserPreferences.PositionDisplayFormat = value.PositionDisplayFormat;
                RaisePropertyChanged(() => CurrentPositionDisplayFormatOption);
            }
        }
        public PositionDisplayFormatOption[] PositionDisplayFormatOptions
        {
            get { return _positionDisplayFormatOptions; }
        }
        #endregion

        /// <summary>
        /// Assigned once in the constructor; every property reads current app settings and
        /// preferences through it instead of caching values.
        /// </summary>
        private IAppSettingsManager _settingsManager;
    }
}
