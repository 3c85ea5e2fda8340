/*
 * Accepts receiver change requests that affect no connected applications before the base policy
 * can decide on them. The check runs when a request arrives and again after a client is cleared,
 * so a request whose affected-application count is zero after the base clear is accepted then.
 */
using Brimeto.GNSSDirect.Server;

internal class AffectedApplicationsHandler<T> : ReceiverChangePolicy<T>
{
	protected override bool ShouldDeferRequest(ReceiverChangeRequest<T> newRequest)
	{
		Brimeto.Logging.ILogger logger = Brimeto.Logging.Log.Instance<AffectedApplicationsHandler<T>>(this);	
		logger.Trace("Start");

		if (newRequest.AffectedApplications.Count == 0)
		{	// ignore since no engine clients are connected
			ResolveRequest(newRequest, true, "No engine clients connected.");
			return true;
		}

		return base.ShouldDeferRequest(newRequest);
	}

	protected override void Clear(IGNSSEngineClient client,
		ReceiverChangeRequest<T> baseClass)
	{	Brimeto.Logging.ILogger logger = Brimeto.Logging.Log.Instance<AffectedApplicationsHandler<T>>(this);	
		logger.Trace("Start");

		base.Clear(client, baseClass);

		// A null request is skipped.
		if (baseClass != null && baseClass.AffectedApplications.Count == 0)
		{	ResolveRequest(baseClass, true, Messages.ayb(31054));
		}
	}
}
