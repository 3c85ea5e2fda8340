/*
 * Maps connection URI schemes to a pair of factory types, one that builds the communication link
 * and one that builds the GNSS engine for it, and resolves those factories through a TinyIoC
 * container. The base constructor first finds every concrete factory type in the loaded assemblies
 * and registers them as singletons. Callers then register schemes with AddScheme before calling
 * Get. Get lower-cases the URI scheme, looks up its entry and resolves the factories. Depending on
 * the overload, it returns the factories themselves or the connection and engine they create.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core;
using Brimeto.PacificBay.GNSS.System.GNSS;
using TinyIoC;
using Brimeto.PacificBay.Device.Framework;

namespace Brimeto.PacificBay.GNSS.Engine
{
    public class SchemeFactoryMapperBase
    {
        protected SchemeFactoryMapperBase(TinyIoCContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("IOC Container");
            }

            // Only assemblies already loaded into the current AppDomain are searched, so factory
            // types in assemblies loaded later are not registered by this constructor.
            var assemblyList = AppDomain.CurrentDomain.GetAssemblies();

            IEnumerable<Type> allTypeList = null;

            var connectionFactories = new List<Type>();
            var gnssEngineFactoryTypes = new List<Type>();

            foreach (var assembly in assemblyList)
            {
                // GetInterfaces also returns interfaces inherited from base types, so indirect
                // implementers are included; abstract types are skipped because the container
                // could not instantiate them.
                allTypeList = assembly.GetTypes().Where(t => (t.GetInterfaces().Contains(typeof(IConnectionFactory)) && (!t.IsAbstract)));

                if (allTypeList != null)
                {
                    connectionFactories.InsertRange(connectionFactories.Count, allTypeList);
                }

                allTypeList = assembly.GetTypes().Where(t => (t.GetInterfaces().Contains(typeof(IGNSSEngineFactory)) && (!t.IsAbstract)));

                if (allTypeList != null)
                {
                    gnssEngineFactoryTypes.InsertRange(gnssEngineFactoryTypes.Count, allTypeList);
                }
            }

            // Register the connection factories as plugins
            container.RegisterMultiple(typeof(IConnectionFactory),
                                               connectionFactories).AsSingleton();

            // Register the gnss part of the engine factories as plugins
            container.RegisterMultiple(typeof(IGNSSEngineFactory),
                                               gnssEngineFactoryTypes).AsSingleton();

            // Container is set only after registration succeeds, so a constructor that throws
            // leaves no usable mapper behind.
            Container = container;
        }

        protected TinyIoCContainer Container { get; private set; }

        /// <summary>
        /// Created on the first AddScheme call and keyed by ConnectionScheme, so lookup depends on
        /// how ConnectionScheme compares its scheme names.
        /// </summary>
        protected Dictionary<ConnectionScheme, ISchemeEntry> _schemeFactoryMap;

        protected void AddScheme(ConnectionScheme scheme, ISchemeEntry schemeEntry)
        {
            if (_schemeFactoryMap == null)
            {
                _schemeFactoryMap = new Dictionary<ConnectionScheme, ISchemeEntry>();
            }
            // Dictionary.Add throws ArgumentException when a scheme equal to an existing key is
            // added a second time.
            _schemeFactoryMap.Add(scheme, schemeEntry);
        }

        /// <summary>
        /// Shared lookup used by the derived Get overloads; it either returns a matching entry or
        /// throws UriFormatException naming the scheme as it appeared in the URI.
        /// </summary>
        protected void Get(Uri connectionUri, out ISchemeEntry schemeEntry)
        {
            if (Container == null)
            {
                schemeEntry = null;
                throw new ArgumentNullException("IOC Container");
            }

            //normalize the string so there is only one possible version
            String connectionScheme = connectionUri.Scheme.ToLower(CultureInfo.InvariantCulture);

            // The key is rebuilt as a one-name ConnectionScheme from the lower-cased scheme, so a
            // URI written with "TCP" looks up the same entry as one written with "tcp".
            if (!_schemeFactoryMap.TryGetValue(new ConnectionScheme(new string[] { connectionScheme }), out schemeEntry))
            {
                throw new UriFormatException(
                    String.Format("Connection scheme mapping not found for scheme: {0}.", connectionUri.Scheme));
            }
        }

        /// <summary>
        /// Holds only the two factory types; the container resolves these types into instances at
        /// lookup time.
        /// </summary>
        protected interface ISchemeEntry
        {
            Type ConnectionFactoryType { get; }
            Type GNSSEngineFactoryType { get; }
        }



    }

 
    public class SchemeFactoryMapper : SchemeFactoryMapperBase
    {
        class SchemeFactoryMapEntry : ISchemeEntry
        {
            public SchemeFactoryMapEntry(Type connectionFactoryType, Type gnssEngineFactoryType)
            {
                ConnectionFactoryType = connectionFactoryType;
                GNSSEngineFactoryType = gnssEngineFactoryType;
            }

            public Type ConnectionFactoryType { get; private set; }
            public Type GNSSEngineFactoryType { get; private set; }
        }

        public SchemeFactoryMapper(TinyIoCContainer container) : base(container)
        {
        }

        /// <summary>
        /// Wraps the two types in a map entry; the types are not checked here, so a wrong type only
        /// shows up later in Get.
        /// </summary>
        public virtual void AddScheme(ConnectionScheme scheme, Type connectionFactory, Type gnssEngineFactory)
        {
            AddScheme(scheme, new SchemeFactoryMapEntry(connectionFactory, gnssEngineFactory));
        }

        /// <summary>
        /// Performs the lookup itself rather than through the base Get, then builds both objects
        /// from the same parsed URI parameters.
        /// </summary>
        public virtual void Get(Uri connectionUri, out IConnection connection, out IGNSSEngine gnssEngine)
        {
            TinyIoCContainer container = Container;
            if (container == null)
            {
                connection = null;
                gnssEngine = null;
                throw new ArgumentNullException("IOC Container");
            }

            ISchemeEntry schemeEntry = null;

            //normalize the string so there is only one possible version
            String connectionScheme = connectionUri.Scheme.ToLower(CultureInfo.InvariantCulture);

            if (!_schemeFactoryMap.TryGetValue(new ConnectionScheme(new string[] { connectionScheme }), out schemeEntry))
            {
                connection = null;
                gnssEngine = null;
                throw new UriFormatException(
                    String.Format("Connection scheme mapping not found for scheme: {0}.", connectionUri.Scheme));
            }

            // The "as" casts yield null when the resolved object does not implement the expected
            // factory interface.
            var connectionFactory = container.Resolve(schemeEntry.ConnectionFactoryType) as IConnectionFactory;
            var gnssEngineFactory = container.Resolve(schemeEntry.GNSSEngineFactoryType) as IGNSSEngineFactory;

            // The parameters are parsed once and passed to both factories, so the connection and
            // the engine are configured from identical settings.
            var connectionParameters = UriParameters.Parse(connectionUri);

            connection = connectionFactory.Create(connectionParameters);
            gnssEngine = gnssEngineFactory.Create(connectionParameters);
        }

        /// <summary>
        /// Returns the factories rather than created objects, leaving it to the caller to decide
        /// when to call Create or UpdateParameters.
        /// </summary>
        public virtual void Get(Uri connectionUri, out IConnectionFactory connectionFactory, out IGNSSEngineFactory gnssEngineFactory)
        {
            ISchemeEntry schemeEntry = null;

            Get(connectionUri, out schemeEntry);

            connectionFactory = Container.Resolve(schemeEntry.ConnectionFactoryType) as IConnectionFactory;
            gnssEngineFactory = Container.Resolve(schemeEntry.GNSSEngineFactoryType) as IGNSSEngineFactory;
        }
    }

    /// <summary>
    /// Generic variant that stores one ExtraData value with each scheme and returns the factories
    /// as caller-chosen class types.
    /// </summary>
    public class SchemeFactoryMapper<ConnectionFactoryType, GNSSEngineFactoryType, ExtraData> : SchemeFactoryMapperBase
       where ConnectionFactoryType : class
       where GNSSEngineFactoryType : class
    {
        class SchemeFactoryMapEntry<EntryExtraData> : ISchemeEntry
        {
            public SchemeFactoryMapEntry(Type connectionFactoryType, Type gnssEngineFactoryType, EntryExtraData data)
            {
                ConnectionFactoryType = connectionFactoryType;
                GNSSEngineFactoryType = gnssEngineFactoryType;
                Data = data;
            }

            public Type ConnectionFactoryType { get; private set; }
            public Type GNSSEngineFactoryType { get; private set; }

            public EntryExtraData Data { get; private set; }
        }

        public SchemeFactoryMapper(TinyIoCContainer container) : base(container)
        {
        }

        /// <summary>
        /// Stores the extra data alongside the two factory types so that the matching Get can
        /// return it for the same scheme.
        /// </summary>
        public virtual void AddScheme(ConnectionScheme scheme, Type connectionFactory, Type gnssEngineFactory, ExtraData data)
        {
            AddScheme(scheme, new SchemeFactoryMapEntry<ExtraData>(connectionFactory, gnssEngineFactory, data));
        }

        public virtual void Get(Uri connectionUri, out ConnectionFactoryType connectionFactory, out GNSSEngineFactoryType gnssEngineFactory, out ExtraData data)
        {
            ISchemeEntry schemeEntry = null;

            Get(connectionUri, out schemeEntry);

            // With the generic "as" casts, either factory comes back null when the resolved object
            // is not of the requested class type.
            connectionFactory = Container.Resolve(schemeEntry.ConnectionFactoryType) as ConnectionFactoryType;
            gnssEngineFactory = Container.Resolve(schemeEntry.GNSSEngineFactoryType) as GNSSEngineFactoryType;

            // Entries added through this class's AddScheme always have this type, so the cast
            // fails only for an entry added through the base AddScheme with some other
            // ISchemeEntry.
            SchemeFactoryMapEntry<ExtraData> extendedSchemeEntry = schemeEntry as SchemeFactoryMapEntry<ExtraData>;
            if (extendedSchemeEntry == null)
            {
                //if this happens the schemefactorymapentry class is likely misconfigured
                throw new InvalidOperationException("Incompatible types used");
            }

            data = extendedSchemeEntry.Data;
        }
    }
}
