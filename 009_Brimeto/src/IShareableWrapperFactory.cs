/*
 * Declares how an IShareableWrapper is built from a connection factory, a licensed engine factory,
 * a connection-reuse flag, and policies for configuration and operation requests.
 */
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.Policies;

internal interface IShareableWrapperFactory
{
	IShareableWrapper	Create(IConnectionFactory				connectionFactory,
							   ILicensedGNSSEngineFactory		engineFactory,
							   bool								enableConnectionReuse,
							   IPolicy<IReceiverConfiguration>	configurationPolicy,
							   IPolicy<IReceiverOperation>		operationPolicy);
}
