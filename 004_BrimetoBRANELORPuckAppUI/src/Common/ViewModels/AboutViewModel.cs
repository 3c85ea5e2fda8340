using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    public class AboutViewModel : MvxViewModelEx
    {
        /// <summary>
        /// Static, so once unlocked the flag holds for every AboutViewModel instance for the rest
        /// of the process.
        /// </summary>
        static bool _developerModeEnabled;

        const int _maxDeveloperModeTouchesNeeded = 5;
        /// <summary>
        /// Milliseconds, used as both the timer's due time and its period.
        /// </summary>
        const int _developerModeTouchTimeout = 1000;
        int _developerModeTouchCounter;
        Timer _developerModeTouchTimer;

        public AboutViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            Title = Vernacular.Catalog.GetString("About");
            OpenBrimetoWebsiteCommand = new MvxCommand(OpenBrimetoWebsite);
        }

        public string PromptShare
        {
            get
            {
                return Vernacular.Catalog.GetString("Share", "Text show on button for user to share log files with other people or devices.");
            }
        }

        public string VersionPrompt
        {
            get { return Vernacular.Catalog.GetString("Version"); }
        }

        public string GNSSStatusPrompt
        {
            get { return Vernacular.Catalog.GetString("[product_name]", "do not translate"); }
        }

        public string AppVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string AppVersionLabel
        {
            // Joins the untranslated product placeholder and the localized "Version" with a space.
            get { return Vernacular.Catalog.Format("{0} {1}", GNSSStatusPrompt, VersionPrompt); }
        }

        public string AppVersionString
        {
            get
            {
                // Gives "label: version", with the version taken from the executing assembly's
                // four-part version number.
                return string.Format("{0}: {1}", AppVersionLabel, AppVersion);
            }
        }

        public string GNSSStatusHeading
        {
            get
            {
                return Vernacular.Catalog.GetString("About [product_name]");
            }
        }

        public string SendLogsPrompt
        {
            get {
                return Vernacular.Catalog.GetString("To share the logs, use the action button on the title bar.");
            }
        }

        public string Copyright
        {
            get
            {
                var attribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
                return attribute.Copyright;
            }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public string MoreInformationString
        {
            get { return string.Format("{0} {1}", MoreInformation, BrimetoWebsite); }
        }

        public string MoreInformation
        {
            get
            {
                return Vernacular.Catalog.GetString("For more information, please go to ");
            }
        }

        public string BrimetoWebsite
        {
            get
            {
                return "www.vendor.example/privacy";
            }
        }

        /// <summary>
        /// Each read builds a new command object around the same method.
        /// </summary>
        public IMvxCommand DeveloperModeEnableCommand
        {
            get { return new MvxCommand(DeveloperModeEnable); }
        }

        public IMvxCommand DeveloperModeOptionsCommand
        {
            get { return new MvxCommand(NavigateToDeveloperMode); }
        }

        public bool DeveloperModeEnabled
        {
            get { return _developerModeEnabled; }
            set
            {
                _developerModeEnabled = value;
                RaisePropertyChanged(() => DeveloperModeEnabled);
            }
        }

        public string DeveloperModeOptions
        {
            get
            {
                return Vernacular.Catalog.GetString("Developer Mode Options", "Do not translate");
            }
        }

        public void DeveloperModeEnable()
        {
            // Nothing needs to be done
            if (DeveloperModeEnabled)
            {
                return;
            }

            // Stop the touch timer so that we may increment the touch counter first.
            StopDeveloperModeTouchTimer();

            // Indicate a touch.
            ++_developerModeTouchCounter;

            // Passes touches still needed: the third touch passes 2 and the fifth passes 0, so a
            // handler can count down.
            DeveloperModeTouchDetected?.Invoke(_maxDeveloperModeTouchesNeeded - _developerModeTouchCounter);

            // On the fifth touch the timer stays stopped, because it was stopped above and is not
            // restarted.
            if (_developerModeTouchCounter >= _maxDeveloperModeTouchesNeeded)
            {
                DeveloperModeEnabled = true;
            }
            else
            {
                // Restart our touch timer.
                StartDeveloperModeTouchTimer();
            }
        }

        private void StartDeveloperModeTouchTimer()
        {
            if (_developerModeTouchTimer != null)
            {
                return;
            }

            // A System.Threading.Timer callback runs on a thread-pool thread one second after the
            // last touch. It clears the counter and disposes the timer, so a pause longer than a
            // second starts the count over.
            _developerModeTouchTimer = new Timer((state) =>
            {
                VersionClickTimeout();
            }, null, _developerModeTouchTimeout, _developerModeTouchTimeout);
        }

        private void VersionClickTimeout()
        {
            _developerModeTouchCounter = 0;

            StopDeveloperModeTouchTimer();
        }

        private void StopDeveloperModeTouchTimer()
        {
            // The field is cleared before disposing, so a later stop sees null and returns without
            // disposing the same timer twice.
            var touchTimer = _developerModeTouchTimer;
            _developerModeTouchTimer = null;

            if (touchTimer == null)
            {
                return;
            }

            Helpers.Dispose(touchTimer);
        }

        public void NavigateToDeveloperMode()
        {
            NavigationService.Navigate<DeveloperModeViewModel>();
        }

        public MvxCommand OpenBrimetoWebsiteCommand { get; set; }

        public void OpenBrimetoWebsite()
        {
            Process.Start(BrimetoWebsite);
        }
        
        public event Action<int> DeveloperModeTouchDetected;
    }
}
