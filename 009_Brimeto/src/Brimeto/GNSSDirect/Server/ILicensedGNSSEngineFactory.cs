/*
 * Declares how engines are handed out: a client can be checked before any engine exists, an engine
 * is built from URI parameters as string pairs, and an existing engine can take new parameters.
 */
using System.Collections.Generic;
using Brimeto.PacificBay.GNSS.Engine;

namespace Brimeto.GNSSDirect.Server
{
	using Brimeto.PacificBay.GNSS.Engine;

	////////////////////////////////////////////////////////////////////////
	// A factory to produce IGNSSEngine instances for authorized clients
	////////////////////////////////////////////////////////////////////////
	public interface ILicensedGNSSEngineFactory
	{
		void				EarlyAuthorizationCheck(IGNSSEngineClient gnssEngineClient);
		IGNSSEngine			Create(IDictionary<string, string> uriParameters);
		void				UpdateParameters(IGNSSEngine gnssEngine, IDictionary<string, string> uriParameters);
	}
}
