/*
 * Wraps a default GNSS engine factory built from the given protocol collection, adding a client
 * authorization check and delegating engine creation and parameter updates to that inner factory.
 * EarlyAuthorizationCheck throws AuthorizationException before any engine exists. Create builds an
 * engine through the inner factory, then passes the same URI parameters to UpdateParameters, which
 * forwards them to the inner factory.
 */
using System.Collections.Generic;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.Protocols;
using Brimeto.PacificBay.Authorization.Core;

namespace Brimeto.GNSSDirect.Server
{
    using Brimeto.PacificBay.GNSS.Engine;
    using Brimeto.PacificBay.GNSS.System.Protocols;
    using Brimeto.PacificBay.Authorization.Core;

    public class LicensedDefaultGNSSEngineFactory : ILicensedGNSSEngineFactory
    {
        private IGNSSEngineFactory DefaultFactory { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gnssProtocols">GNSS protocols</param>
        public LicensedDefaultGNSSEngineFactory(GNSSProtocolCollection gnssProtocols)
        {
            DefaultFactory = new DefaultGNSSEngineFactory(gnssProtocols);
        }

        /// <summary>
        /// Before we create the engine, check for authorization
        /// </summary>
        /// <param name="gnssEngineClient">GNSS Engine Client</param>
        public void EarlyAuthorizationCheck(IGNSSEngineClient gnssEngineClient)
        {
            if (gnssEngineClient == null)
                throw new AuthorizationException();

            // A client not using internal GNSS passes whether or not internal GNSS is enabled;
            // only a client that uses it without it being enabled is rejected.
            if (gnssEngineClient.UsingInternalGNSS && !gnssEngineClient.InternalGNSSEnabled)
                throw new AuthorizationException();
        }

        public IGNSSEngine Create(IDictionary<string, string> uriParameters)
        {
            IGNSSEngine engine = DefaultFactory.Create(uriParameters);
            // The same dictionary goes to the inner factory's Create and then to its
            // UpdateParameters.
            UpdateParameters(engine, uriParameters);
            return engine;
        }

        /// <summary>
        /// After we create the engine, update its parameters
        /// </summary>
        /// <param name="gnssEngine">GNSS Engine</param>
        /// <param name="uriParameters">uriParameters</param>
        public void UpdateParameters(IGNSSEngine gnssEngine, IDictionary<string, string> uriParameters)
        {
            DefaultFactory.UpdateParameters(gnssEngine, uriParameters);
        }
    }
}
