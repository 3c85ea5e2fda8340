using Brimeto.GNSSDirect.Server;

internal class ReceiverOperationValidator : AffectedApplicationsHandler<IReceiverOperation>
{
	protected override bool ShouldDeferRequest(ReceiverChangeRequest<IReceiverOperation> newRequest)
	{	Brimeto.Logging.ILogger logger = Brimeto.Logging.Log.Instance<ReceiverOperationValidator>(this);	
		logger.Trace("Start");

		// applying NMEA messages doesn't have any specific client requesting 
		// the change so must find if the new NMEAOutputApplied operation 
		// will affect the connected port instead.
		bool affectsConnectedPort = newRequest.Target.Affects(newRequest.ConnectedPort); 

		// A request that does not touch the connected port is accepted and reported as deferred,
		// so it never reaches the base checks.
		if (!affectsConnectedPort)
		{	ResolveRequest(newRequest, true, Messages.ayb(31247));
			return true;
		}

		// NMEA output that reaches the connected port is never deferred, even when no applications
		// are affected.
		if (newRequest.Target.Operation == ReceiverOperationType.NMEAOutputApplied
			&& newRequest.Target.Affects(newRequest.ConnectedPort))
		{   
			return false;
		}   

		return base.ShouldDeferRequest(newRequest);
	}	
}
