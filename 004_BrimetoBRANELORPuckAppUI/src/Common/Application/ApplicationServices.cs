/*
 * Registers the application-wide services in a TinyIoC container, for use at startup. The base
 * Configure registers the application paths, converts any legacy settings into the settings
 * manager, and then registers NMEA, device metadata and GNSSDirect authorization services. Each
 * generic subclass calls its parent's Configure first and then adds platform-specific types, so
 * the registrations build up in layers. The five-parameter layer also registers every concrete
 * notification controller in this assembly, and the six-parameter layer makes one device catalog
 * serve as both IDeviceCatalog and IDiscovery.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimeto.GNSSDirect;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common;
using Brimeto.BRANELOR.PuckApp.Core.Common.Devices;
using Brimeto.BRANELOR.PuckApp.Core.Common.NMEA;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews;
using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;
using Brimeto.PacificBay.Core;
using TinyIoC;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Application
{
    /// <summary>
    /// Configure all UI Application level services
    /// </summary>
    public abstract class ApplicationServices
    {
        public virtual void Configure(TinyIoCContainer container)
        {
            //Register types in the container
            container.Register(typeof(IApplicationPaths), Bootstrapper.Paths);

            // Runs before the singleton registrations below, so IAppSettingsManager is in the
            // container when Configure returns. The conversion reads Bootstrapper.Paths directly
            // rather than resolving it from the container.
            ConvertLegacySettings(container);

            container.Register<NMEAConfigurator, NMEAConfigurator>().AsSingleton();
            container.Register<IDeviceMetadata, DeviceMetadata>().AsSingleton();

            //Register Product and Company for GNSSDirect
            container.Register<AuthorizationInfo>(new AuthorizationInfo(new Guid("6974A05E-50CA-4C59-8D7F-B53426D0ABB6"),
                Bootstrapper.ProductName, "YOUR_GNSSDIRECT_LICENSE_KEY"));
        }

        /// <summary>
        /// Convert the legacy settings and register the resulting settings manager.
        /// </summary>
        protected void ConvertLegacySettings(TinyIoCContainer container)
        {
            IAppSettingsManager settingsManager = null;
            Log.Instance(this).Trace("Converting Legacy Settings");  
            // CreateLegacySettingsStore may return null when there is no legacy settings file, and
            // that null is passed on to the conversion unchanged.
            var legacyConversion = new LegacySettingsConversion(Bootstrapper.Paths, CreateLegacySettingsStore());
            settingsManager = legacyConversion.Convert();

            Log.Instance(this).Trace("Finished converting Legacy Settings");
            // Registers the instance returned by Convert, so every resolve of IAppSettingsManager
            // gives this same object.
            container.Register<IAppSettingsManager>(settingsManager);
        }

        /// <summary>
        /// Subclasses can override this to supply a different legacy store. The base version looks
        /// only at the LegacySettingsFilePath.
        /// </summary>
        protected virtual ISettingsStore CreateLegacySettingsStore()
        {
            var filePath = Bootstrapper.Paths.LegacySettingsFilePath;
            // With no legacy file on disk there is nothing to read, so null is returned instead of
            // a store.
            if (!File.Exists(filePath))
                return null;
            return new LegacyXmlSettingsStore(filePath);
        }
    }

    /// <summary>
    /// Configure all UI Application level services
    /// </summary>
    /// <typeparam name="TUIInvokerImplementation">The platform specific invoker</typeparam>
    public class ApplicationServices<TUIInvokerImplementation, TAlertServiceImplementation, TPlatformInformation, TProblemReporter, TNotificationView>
        : ApplicationServices
            where TUIInvokerImplementation : class, IUIInvoker
            where TAlertServiceImplementation : class, IAlertService
            where TPlatformInformation : class, IPlatformInfo
            where TProblemReporter : class, IProblemReporter
            where TNotificationView : class, INotificationView
    {
        public override void Configure(TinyIoCContainer container)
        {
            base.Configure(container);
            container.Register<IUIInvoker, TUIInvokerImplementation>().AsSingleton();
            container.Register<IAlertService, TAlertServiceImplementation>().AsSingleton();
            container.Register<IPlatformInfo, TPlatformInformation>().AsSingleton();
            // Registered as multi-instance, so each resolve creates a new, separate collection and
            // no collection is shared between consumers.
            container.Register<ObservableRangeCollection<NTRIPServerTableDetail>, ObservableRangeCollection<NTRIPServerTableDetail>>().AsMultiInstance();

            // Scans the assembly that contains this code. Every non-abstract subclass of
            // NotificationControllerBase is registered, so a new controller class is picked up
            // without being added here.
            container.RegisterMultiple<NotificationControllerBase>(
                Assembly.GetExecutingAssembly().GetTypes()
                    .Where(t => t.IsSubclassOf(typeof(NotificationControllerBase))
                        && !t.IsAbstract)
                    );

            container.Register<IProblemReporter, TProblemReporter>();
            container.Register<INotificationView, TNotificationView>().AsSingleton();
        }
    }

    public class ApplicationServices<TUIInvokerImplementation, TAlertServiceImplementation, TDeviceCatalogImplementation, TPlatformInformation, TProblemReporter, TNotificationView> : ApplicationServices<TUIInvokerImplementation, TAlertServiceImplementation, TPlatformInformation, TProblemReporter, TNotificationView>
        where TUIInvokerImplementation : class, IUIInvoker
        where TAlertServiceImplementation : class, IAlertService
        where TDeviceCatalogImplementation : class, IDeviceCatalog, IDiscovery
        where TPlatformInformation : class, IPlatformInfo
        where TProblemReporter : class, IProblemReporter
        where TNotificationView : class, INotificationView
    {
        public override void Configure(TinyIoCContainer container)
        {
            // Runs the parent layers first, so all of their registrations exist before the device
            // catalog is added.
            base.Configure(container);

            container.Register<IDeviceCatalog, TDeviceCatalogImplementation>().AsSingleton();
            // The factory resolves IDeviceCatalog and casts the result. IDiscovery therefore
            // returns the same singleton catalog, and the generic constraint requires that type to
            // implement IDiscovery, so the cast matches.
            container.Register<IDiscovery>((c, ops) => (IDiscovery)c.Resolve<IDeviceCatalog>());
        }
    }
}
