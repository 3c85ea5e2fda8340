/*
 * Builds correction engines, passing each new InternetCorrectionEngine the same network connection
 * factory that was supplied at construction.
 */
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.GNSS.Core;
using Brimeto.PacificBay.GNSS.Core.CorrectionEngine;

namespace Brimeto.PacificBay.GNSS.Corrections
{
    public class CorrectionEngineFactory : ICorrectionEngineFactory
    {
        public INetworkConnectionFactory ConnectionFactory { get; private set; }

        public CorrectionEngineFactory(INetworkConnectionFactory connectionFactory)
        {
            ConnectionFactory = connectionFactory;
        }


        /// <summary>
        /// Returns a new engine on every call; no instance is cached or reused.
        /// </summary>
        public ICorrectionEngine Create()
        {
            return new InternetCorrectionEngine(ConnectionFactory);
        }
    }
}
