using System;
using System.IO;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Application;
using Brimeto.Logging;
using log4net;
using log4net.Config;
using log4net.Layout;
using TinyIoC;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Common
{
    /// <summary>
    /// Starts the app's common part: the data folder and its paths, logging to the platform's log
    /// file, translations, the last chance handler and the application services.
    /// </summary>
    public class Bootstrapper
    {
        private Bootstrapper(IApplicationPaths paths)
        {
            _paths = paths;
        }

        private readonly IApplicationPaths _paths;

        /// <summary>
        /// The name the app is known by: its data folder and the product it names to GNSS Direct.
        /// </summary>
        public static string ProductName
        {
            get { return "GNSSStatus"; }
        }

        /// <summary>
        /// The bootstrapper of the last Run; null before it.
        /// </summary>
        public static Bootstrapper Instance { get; private set; }

        /// <summary>
        /// The app's paths; null before Run.
        /// </summary>
        public static IApplicationPaths Paths
        {
            get { return Instance == null ? null : Instance._paths; }
        }

        /// <summary>
        /// The app's data folder (ApplicationDataPath), under the user's local application data.
        /// </summary>
        public static IApplicationPaths AppClientDataFolder
        {
            get { return Paths; }
        }

        public string UserSettingsPath
        {
            get { return _paths.UserSettingsPath; }
        }

        /// <summary>
        /// Sets the paths first (the platform's log path may be built from them), then logging,
        /// translations and the last chance handler, registers the services in the app's
        /// container and hands over to the platform's event loop.
        /// </summary>
        public static void Run(IPlatformSupport platform, ApplicationServices services)
        {
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductName);
            Directory.CreateDirectory(dataFolder);
            var paths = new ApplicationPaths(dataFolder);
            Instance = new Bootstrapper(paths);

            paths.LogFilePath = platform.LogPath;
            if (!string.IsNullOrEmpty(paths.LogFilePath))
            {
                Directory.CreateDirectory(paths.LogPath);
                var appender = new RollingLineFileAppender
                {
                    File = paths.LogFilePath,
                    AppendToFile = true,
                    Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline")
                };
                appender.ActivateOptions();
                BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log).Assembly), appender);
            }

            Catalog.Implementation = platform.VernacularImplementation;

            var lastChance = new LastChanceHandler();
            AppDomain.CurrentDomain.UnhandledException += lastChance.OnUnhandledException;
            platform.SubscribeToPlatformEvents(lastChance);

            services.Configure(TinyIoCContainer.Current);

            platform.EventLoop();
        }
    }
}
