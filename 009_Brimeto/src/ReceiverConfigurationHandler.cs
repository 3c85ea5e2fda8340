/*
 * Filters receiver configuration change requests against the last accepted configuration.
 * ResolveRequest stores the requestor and target of every accepted request, and ShouldDeferRequest
 * checks each new request against them in order. An equal target is rejected. When receiver
 * settings differ, a position frequency above OneHz is rejected for clients without Catalyst or
 * multi-Hz positions. Requests from the stored client are accepted, and the rest fall to the base
 * policy.
 */
using System;

using Brimeto.GNSSDirect.Server;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData.Types;

internal class ReceiverConfigurationHandler : AffectedApplicationsHandler<IReceiverConfiguration>
{	// Specific client that has requested the settings change.
	private IGNSSEngineClient _client;
	private IReceiverConfiguration _settings;

	protected override void ResolveRequest(ReceiverChangeRequest<IReceiverConfiguration> request, 
		bool accepted, string reason)
	{	Brimeto.Logging.ILogger logger = Brimeto.Logging.Log.Instance<ReceiverConfigurationHandler>(this);	
		logger.Trace("Start");

		if (accepted)
		{   _client = request.RequestorClient;
			_settings = request.Target;
		}

		base.ResolveRequest(request, accepted, reason);
	}

	protected override void Clear(IGNSSEngineClient client,
		ReceiverChangeRequest<IReceiverConfiguration> baseClass)
	{	
		Brimeto.Logging.ILogger logger = Brimeto.Logging.Log.Instance<ReceiverConfigurationHandler>(this);	
		logger.Trace("Start");

		base.Clear(client, baseClass);

		// Only the client is forgotten; _settings is kept, so an equal target is still rejected
		// afterwards.
		if (client == _client)
		{   _client = null;
		}
	}

	protected override bool ShouldDeferRequest(ReceiverChangeRequest<IReceiverConfiguration> newRequest)
	{	Brimeto.Logging.ILogger logger = Brimeto.Logging.Log.Instance<ReceiverConfigurationHandler>(this);	
		logger.Trace("Start");

		// Note that current object is "pending"
		// and new request is "newRequest"
		bool alreadyPending = Object.Equals(newRequest.Target, _settings);
		
		// Object.Equals treats two nulls as equal, so with no stored settings a null target is
		// rejected too.
		if (alreadyPending)
		{	// Equivalent - nothing to do - completed
			ResolveRequest(newRequest, false, Messages.ayb(31150));
			return true;
		}

		bool connectedViaCatalyst = newRequest.RequestorClient.UsingCatalyst;
		
		if ((ReceiverConfiguration.Differences(newRequest.Target, _settings) & ReceiverConfigurationDifference.ReceiverSettings)
			== ReceiverConfigurationDifference.ReceiverSettings)
		{	PositionFrequencyType newValue = newRequest.Target.ReceiverSettings.PositionFrequency;
			// Enum order decides the limit; a requestor using Catalyst or with multi-Hz positions
			// enabled is exempt from it.
			if ((newValue > PositionFrequencyType.OneHz) && !connectedViaCatalyst
				&& !newRequest.RequestorClient.MultiHzPositionsEnabled)
			{	ResolveRequest(newRequest, false, "Can't configure Position Frequency > 1 Hz, not supported by RX3xx");
				return true;
			}
		}

		if (newRequest.RequestorClient == _client)
		{	// don't discard any request sent by the client itself !
			ResolveRequest(newRequest, true, "Request initiated by the client");
			return true;
		}

		return base.ShouldDeferRequest(newRequest);
	}		
}
