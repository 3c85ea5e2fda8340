/*
 * Runs the WPF desktop application: it keeps a single running instance, registers the GNSS,
 * location, monitoring and correction services in TinyIoC, builds the main frame and tray icon,
 * and tears everything down on exit. On startup a ClientEventListener either asks an already
 * running instance to show itself or shut down, or starts listening for those requests itself.
 * Exit starts in ShutdownApplication, which disposes the receiver workflow; its ReceiverDisconnect
 * event then drives FreeResources on the UI thread, which stops the remaining services and ends
 * the WPF application. The IPlatformSupport members supply the log path, the string catalog and an
 * unhandled-exception hook to the shared bootstrapper.
 */
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.NMEA;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.Core.WinDesk;
using Brimeto.BRANELOR.PuckApp.UI.Common;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Application;
using static Brimeto.BRANELOR.PuckApp.UI.Common.Bootstrapper;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Builders;
using Brimeto.BRANELOR.PuckApp.UI.Common.RealtimeConfig;
using Brimeto.BRANELOR.PuckApp.UI.WinCommon;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Alerts;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Locations;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Utilities;
using Brimeto.PacificBay.Connections.Bluetooth;
using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core;
using Brimeto.Logging;
using MvvmCross.ViewModels;
using MvvmCross;
using MvvmCross.Wpf.Views;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Linq.Expressions;
using log4net;
using Brimeto.PacificBay.Connections.GNSS.Internal;
using Brimeto.PacificBay.Connections.GNSS.Empower;
using System.Threading;
using Brimeto.PacificBay.Connections;
using TinyIoC;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Properties;
using Vernacular;
using UIFramework.WinDesk;
using UIFramework.WinDesk.SystemTray;
using System.Xaml;
using DisconnectedWorkflowEventArgs = Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events.DisconnectedWorkflowEventArgs;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : UIFramework.WinDesk.UserControls.FrameworkApplication, IPlatformSupport
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly string APP_ID = "6974A05E-50CA-4C59-8D7F-B53426D0ABB6";
        private FrameView _frame;
        private CustomPresenter _presenter;
        private ApplicationController _appController;

        /// <summary>
        /// Created and owned in OnAppStartup and held for the life of the process, so the named
        /// mutex keeps existing and any later launch sees it as already taken.
        /// </summary>
        private Mutex _mutex;

        /// <summary>
        /// Set in OnAppStartup; ShutdownApplication hooks its ReceiverDisconnect event, and that
        /// event is what drives the final teardown in FreeResources.
        /// </summary>
        private ReceiverWorkflow _receiverWorkflow;

        private NotificationDispatcher _notificationDispatcher;

        public UIFramework.WinDesk.SystemTray.SystemTrayIcon SystemTrayIcon { get; set; }
        public App()
        {
        }

        private void OnAppStartup(object sender, StartupEventArgs e)
        {
            var container = TinyIoCContainer.Current;

            // Registered as a singleton so that FreeResources later resolves this same listener
            // and can detach from it and stop it.
            container.Register<ClientEventListener>().AsSingleton();
            var listener = container.Resolve<ClientEventListener>();
            if (listener != null)
            {
                //Check for other Instance running or not.
                if (e.Args.Any(G5CommandLineArgs.CMD_SHUTDOWN.Contains))
                {
                    listener.ShutDownTheOtherInstance();
                    System.Windows.Application.Current.Shutdown();
                    return;
                }

                bool isanotherInstanceRunning;
                // The out value is true only when this call created the mutex. False means another
                // process already holds it, so this launch brings that instance forward and exits.
                _mutex = new Mutex(true, GlobalMutexName, out isanotherInstanceRunning);
                if (!isanotherInstanceRunning)
                {
                    listener.ShowTheOtherInstance();
                    System.Windows.Application.Current.Shutdown();
                    return;
                }

                listener.ShowWindowRequested += OnShowWindowRequested;
                listener.ShutDownRequested += OnShutDownRequested;
                listener.Start();
            }
            // Runs the shared bootstrapper with the WinDesk service implementations.
            // IAppSettingsManager and IDeviceCatalog are resolved later in this method without
            // being registered here.
            Bootstrapper.Run(this, new ApplicationServices<UIInvoker, AlertService, BluetoothManagement, PlatformInfo, ProblemReporter, NotificationView>());

            container.Register<IGNSSEngine, GNSSEngine>();
            container.Register<AppGNSSEngine>().AsSingleton();
            container.Register<ReceiverWorkflow>().AsSingleton();
            _receiverWorkflow = container.Resolve<ReceiverWorkflow>();

            container.Register<LocationProvider>().AsSingleton();

            var pos = container.Resolve<LocationProvider>();

            container.Register<CorrectionSettingsWorkflow>().AsSingleton();
            container.Register<CorrectionSettingsModel>().AsSingleton();
            container.Register<IInternalGNSSReceiverMonitor, InternalGNSSReceiverMonitor>().AsSingleton();
            // Each monitor is resolved and started right after its singleton registration;
            // FreeResources stops and disposes these same instances only if the container can
            // still resolve them.
            container.Resolve<IInternalGNSSReceiverMonitor>().Start();

            container.Register<IModuleBayGNSSReceiverMonitor, ModuleBayGNSSReceiverMonitor>().AsSingleton();
            container.Resolve<IModuleBayGNSSReceiverMonitor>().Start();

            var appsettings = container.Resolve<IAppSettingsManager>();

            container.Register<NMEAStarter>().AsSingleton();
            // The result is discarded: resolving just forces the singleton to be constructed now.
            container.Resolve<NMEAStarter>();

            _frame = new FrameView();

            _presenter = new CustomPresenter(_frame);
            _appController = new ApplicationController();
            _appController.InitApplication();

            // Comes before the Mvx.Resolve calls below, which use MvvmCross registrations.
            new Setup(this.Dispatcher, _presenter).Initialize();

            var notificationView = (NotificationView)Mvx.Resolve<INotificationView>();
            // The MvvmCross notification view is also registered as this TinyIoC instance, so both
            // containers hand out the same object.
            container.Register<INotificationView>(notificationView);

            // Finds every non-abstract type in this assembly that implements a closed
            // ILocalNotificationBuilder<T>. SingleOrDefault throws if one type implements it for
            // two different T.
            var builderTypes = from type in Assembly.GetExecutingAssembly().GetTypes()
                               where !type.IsAbstract
                               let iface = (from iface in type.GetInterfaces()
                                            where iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(ILocalNotificationBuilder<>)
                                            select iface).SingleOrDefault()
                               where iface != null
                               select new { Type = type, Iface = iface };

            foreach (var builderType in builderTypes)
            {
                builderType.Type.GetInterfaces();
                // Mvx.IocConstruct returns a builder instance, not a type, with its constructor
                // dependencies resolved.
                var builderConcreteType = Mvx.IocConstruct(builderType.Type);
                // The generic argument is the view model type the builder handles: a builder
                // implementing ILocalNotificationBuilder<FooViewModel> is added under
                // typeof(FooViewModel).
                var viewModelConcreteType = builderType.Iface.GetGenericArguments()[0];
                notificationView.AddBuilder(viewModelConcreteType, builderConcreteType);
            }

            var deviceCatalog = container.Resolve<IDeviceCatalog>();

            BitmapImage icon = Brimeto.BRANELOR.PuckApp.UI.Resources.sharedResources.GetResourceBitmap("GNSSStatus.ico");

            IEnumerable<NotificationControllerBase> controllers = container.ResolveAll<NotificationControllerBase>();

            // The dispatcher receives every registered NotificationControllerBase together with
            // the receiver workflow, its GNSS engine and the app settings.
            _notificationDispatcher = new NotificationDispatcher(notificationView, controllers, _receiverWorkflow, _receiverWorkflow.GNSSEngine, appsettings);

            _frame.Title = Catalog.GetString(ResourceStrings.kGNSSStatusApp, ResourceStrings.kApplicationTitle);
            _frame.Icon = icon;
            _frame.Show();

            Dictionary<string, EventHandler> menus = new Dictionary<string, EventHandler>();
            menus.Add(Catalog.GetString(ResourceStrings.kExit), OnMenuExit);
            // The tray menu has a single Exit item, wired to OnMenuExit, which starts the same
            // shutdown as a shutdown request from another instance.
            SystemTrayIcon = new UIFramework.WinDesk.SystemTray.SystemTrayIcon(Brimeto.BRANELOR.PuckApp.UI.WinDesk.Properties.Resources.Icon1, null, Catalog.GetString(ResourceStrings.kGNSSStatusApp, ResourceStrings.kApplicationTitle), true, menus);

            _notificationDispatcher.Start();

            // Display our app
            Mvx.Resolve<IMvxAppStart>().Start(null);

            CorrectionSettingsModel correctionsettingsModel = container.Resolve<CorrectionSettingsModel>();
            // CorrectionSettingsModel is started last, after the app start; FreeResources stops it
            // again.
            correctionsettingsModel?.Start();
        }

        public void DestroyTaskbarIcon()
        {
            // The property is cleared before Shutdown, so a second call, for example after an
            // unhandled exception and then during FreeResources, finds null and does nothing.
            var sti = SystemTrayIcon;
            SystemTrayIcon = null;
            sti?.Shutdown();
            sti = null;

        }

        public void ShutdownApplication()
        {
            try
            {
                var container = TinyIoCContainer.Current;
                // The location provider is disposed before the receiver workflow.
                var posProvider = container.Resolve<LocationProvider>();
                posProvider.Dispose();
                if (_receiverWorkflow != null)
                {
                    // Subscribing just before Dispose lets the disconnect raised while disposing
                    // call OnGNSSDisconnected, which finishes the teardown. When _receiverWorkflow
                    // is null, FreeResources is not started from here.
                    _receiverWorkflow.ReceiverDisconnect += new ProtectedEventHandler<ReceiverWorkflow, DisconnectedWorkflowEventArgs>(OnGNSSDisconnected);
                    _receiverWorkflow.Dispose();
                }
            }
            catch (Exception)
            {
                // Any failure during this first stage ends the process at once with exit code 0,
                // skipping FreeResources.
                Environment.Exit(0);
            }
        }
        void OnGNSSDisconnected(ReceiverWorkflow wf, DisconnectedWorkflowEventArgs args)
        {
            // Marshalled through IUIInvoker because FreeResources disposes the presenter, removes
            // the tray icon and calls Application.Shutdown, which must run on the UI thread.
            Mvx.Resolve<IUIInvoker>().Invoke(() =>
            {
                FreeResources(wf);
            });
        }

        /// <summary>
        /// Tears down in order: receiver workflow, notification dispatcher, presenter, client
        /// listener, both GNSS receiver monitors and correction settings; then it removes the tray
        /// icon and shuts down WPF last.
        /// </summary>
        private void FreeResources(ReceiverWorkflow _Receiver)
        {
            var receiver = _Receiver;

            if (receiver != null)
            {
                // Unregister from events
                receiver.ReceiverDisconnect -= new ProtectedEventHandler<ReceiverWorkflow, DisconnectedWorkflowEventArgs>(OnGNSSDisconnected);
                // The handler is removed before Dispose so that disposing cannot raise
                // ReceiverDisconnect into this method again.
                receiver.Dispose();
                _Receiver = null;
            }

            // Dispose of our notification dispatcher
            if (_notificationDispatcher != null)
            {
                _notificationDispatcher.Dispose();
                _notificationDispatcher = null;
            }

            // Dispose of our presenter
            if (_presenter != null)
            {
                _presenter.Dispose();
                _presenter = null;
            }

            // Free the memory of other resources we know about
            TinyIoCContainer container = TinyIoCContainer.Current;

            // Stop the very important Client Event Listener from respawning us.
            var listener = container.Resolve<ClientEventListener>();

            if (listener != null)
            {
                listener.ShowWindowRequested -= OnShowWindowRequested;
                listener.ShutDownRequested -= OnShutDownRequested;
                // Detaching and stopping the listener means requests from later launches are no
                // longer forwarded to this shutting-down instance.
                listener.Stop();
                listener = null;
            }



            // Power down our GNSS engines.
            // Stop the the very important gnss receiver monitor from respawning our GNSS engines.
            IInternalGNSSReceiverMonitor internalGNSSReceiverMonitor = null;
            IModuleBayGNSSReceiverMonitor moduleBayGNSSReceiverMonitor = null;

            // CanResolve guards each lookup, so a monitor that is not registered is skipped
            // instead of making Resolve throw.
            if (container.CanResolve<IInternalGNSSReceiverMonitor>())
                internalGNSSReceiverMonitor = container.Resolve<IInternalGNSSReceiverMonitor>();
            if (internalGNSSReceiverMonitor != null)
            {
                internalGNSSReceiverMonitor.Stop();
                internalGNSSReceiverMonitor.Dispose();
                internalGNSSReceiverMonitor = null;
            }

            if (container.CanResolve<IModuleBayGNSSReceiverMonitor>())
                moduleBayGNSSReceiverMonitor = container.Resolve<IModuleBayGNSSReceiverMonitor>();
            if (moduleBayGNSSReceiverMonitor != null)
            {
                moduleBayGNSSReceiverMonitor.Stop();
                moduleBayGNSSReceiverMonitor.Dispose();
                moduleBayGNSSReceiverMonitor = null;
            }

            var correctionSettings = container.Resolve<CorrectionSettingsModel>();
            if (correctionSettings != null)
            {
                correctionSettings.Stop();
                correctionSettings = null;
            }
            DestroyTaskbarIcon();

            System.Windows.Application.Current.Shutdown();
        }

        #region Request Processing

        void OnShowWindowRequested()
        {
            Log.Instance<App>(this).Info($"{nameof(App)}.{nameof(OnShowWindowRequested)}");
            // RestoreMainWindow touches MainWindow, which belongs to the UI thread, so the call is
            // sent through IUIInvoker.
            Mvx.Resolve<IUIInvoker>().Invoke(DoShowWindowRequested);
        }
        void OnShutDownRequested()
        {
            Log.Instance<App>(this).Info($"{nameof(App)}.{nameof(OnShutDownRequested)}");
            // Unlike the show request, this calls ShutdownApplication directly on the thread that
            // raised the event.
            ShutdownApplication();
        }
        void OnMenuExit(object sender, System.EventArgs e)
        {
            ShutdownApplication();
        }
        private void DoShowWindowRequested()
        {
            RestoreMainWindow();
        }

        private void OnUnhandledException()
        {
            // Only the tray icon is removed here, so it does not outlive a process ending on an
            // unhandled exception.
            DestroyTaskbarIcon();
        }
        #endregion Request Processing



        public string LogPath
        {
            get
            {
                // With an ApplicationDataPath of C:\AppData this gives
                // C:\AppData\Data\GNSSDirect.log.
                return System.IO.Path.Combine(Bootstrapper.AppClientDataFolder.ApplicationDataPath, @"Data\GNSSDirect.log");
            }
        }

        void IPlatformSupport.SubscribeToPlatformEvents(LastChanceHandler lastChance)
        {
            if (lastChance != null)
            {
                // A null handler is ignored, leaving no unhandled-exception hook.
                lastChance.UnhandledExceptionOccurred += new Action(this.OnUnhandledException);
            }


        }

        Catalog IPlatformSupport.VernacularImplementation
        {
            get
            {
                // A new ResourceManager and catalog are built on every read of this property; the
                // catalog resolves each string id through manager.GetString.
                var manager = new ResourceManager(GetImplementationNamespaceAndClassNameOfResources("vernacularimplementation"), Assembly.GetExecutingAssembly());
                var catalog = new ResourceCatalog
                {
                    GetResourceById = manager.GetString
                };
                return catalog;
            }
        }

        private string GetImplementationNamespaceAndClassNameOfResources(string name)
        {
            name = name.ToLower();
            var type = this.GetType();
            var assembly = type.Assembly;
            // The match ignores case because both sides are lowercased. The result joins the
            // type's namespace with the lowercased name, not the type's own casing: a type
            // Foo.Bar.VernacularImplementation yields "Foo.Bar.vernacularimplementation". An empty
            // string is returned when no type matches.
            var exportedType = assembly.DefinedTypes.FirstOrDefault(t => t.Name.ToLower() == name);
            if (exportedType != null)
            {
                return $"{exportedType.Namespace}.{name}";
            }
            return "";
        }

        void IPlatformSupport.EventLoop()
        {
        }

        private void RestoreMainWindow()
        {
            // Only a minimized window is shown, restored to Normal and put back on the taskbar; a
            // window that is already open is just brought forward.
            if (MainWindow.WindowState == WindowState.Minimized)
            {
                MainWindow.Show();
                MainWindow.WindowState = WindowState.Normal;
                MainWindow.ShowInTaskbar = true;
            }

            bool topmost = MainWindow.Topmost;
            // Setting Topmost to true and back to its saved value raises the window above the
            // others without leaving it topmost; Activate then gives it focus.
            MainWindow.Topmost = true;
            MainWindow.Topmost = topmost;
            MainWindow.Activate();
        }

        // the assigned mutext name. Needs to be global so all processes see it.
        private const string GlobalMutexName = "6974A05E-50CA-4C59-8D7F-B53426D0ABB6";
    }
}
