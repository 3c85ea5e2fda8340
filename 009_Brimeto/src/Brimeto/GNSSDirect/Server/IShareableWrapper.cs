/*
 * Declares the contracts for sharing one GNSS engine among several clients. IGNSSEngineClient is
 * what each client exposes: its connection ID and URI, authorization info, receiver configuration,
 * and flags for enabled or in-use features. IShareableWrapper combines the engine core with the
 * status and epoch event interfaces. It adds client registration, a connect step, and two
 * policies, one for configuration changes and one for receiver operations, which clients reach by
 * sending requests. IRequestPlatformPermissionsListener takes back a granted or refused result for
 * a URI.
 */
using System;
using System.Collections.Generic;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.GNSSDirect.Server.Policies;

namespace Brimeto.GNSSDirect.Server
{
	using Brimeto.PacificBay.Authorization.Core;
	using Brimeto.PacificBay.Connections.Core;
	using Brimeto.PacificBay.Core;
	using Brimeto.PacificBay.GNSS.Engine;
	using Brimeto.PacificBay.GNSS.System.GNSS.Data;
	using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
	using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
	using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
	using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

	////////////////////////////////////////////////////////////////////////
	// This interface should be consumed by GNSSConnection instances to decide
	// when to actually do the send/receive of GNSS info from a real receiver
	////////////////////////////////////////////////////////////////////////
	public interface IGNSSEngineClient : IDisposable
	{
		/// <summary>
		/// Hands the handler a listener together with the URI; the listener's
		/// OnPlatformPermissionsResults takes a URI and a bool for the answer.
		/// </summary>
		event ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri>	RequestPlatformPermissions;
		event ProtectedEventHandler<Guid>										UserPermissionRequired;

		int						ConnectionID					{ get; }
		Uri						ConnectionUri					{ get; set; }
		IAuthorizationInfo		AuthorizationInfo				{ get; }
		IReceiverConfiguration	ReceiverConfiguration			{ get; set; }
		bool					RestrictedAPIEnabled			{ get; }
		bool					ReceiverEnabled					{ get; }
		bool					DemoEnabled						{ get; }
		bool					IsDemoEpoch						{ get; }
		bool					IsDemoDuration					{ get; }
		int						DemoDurationMinutes				{ get; }
		bool					HighAccuracyEnabled				{ get; }
		bool					MultiHzPositionsEnabled			{ get; }
		bool					InternalGNSSEnabled				{ get; }
		bool					UsingInternalGNSS				{ get; }
		bool					CatalystEnabled					{ get; }
		bool					UsingCatalyst					{ get; }

		void CloseClient();
	}

	////////////////////////////////////////////////////////////////////////
	// A shareable IGNSSEngineWrapper
	////////////////////////////////////////////////////////////////////////
	public interface IShareableWrapper :
		IGNSSEngineCore,
		IReceiverStatusEvents,
		IEpochDataEvents,
		IRealtimeStatusEvents,
		IBrimetoRealtimeStatusEvents,
		IDisposable
	{
		/// <summary>
		/// Passes which client acquired the connection and with what receiver configuration, plus a
		/// bool flag.
		/// </summary>
		event ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool>	ConnectionAcquired;
		event ProtectedEventHandler<UriConnectFailedReason>								ConnectFailed;

		IDictionary<string, string>	URIParameters				{ get; }
		string						FriendlyName				{ get; }

		int							ClientCount					{ get; }
		/// <summary>
		/// Returns a bool for whether registration took place; the client brings its own URI and
		/// parameters at this point.
		/// </summary>
		bool						Register					(IGNSSEngineClient gnssEngineClient,
																 Uri				connectionUri,
																 IDictionary<string, string> uriParameters);
		void						Unregister					(IGNSSEngineClient gnssEngineClient);
		void						UnregisterAll				();

		void						Connect						(IGNSSEngineClient gnssEngineClient);

		/// <summary>
		/// Both policies are IPolicy instances, so configuration changes and operations go through
		/// the same permission, hold and apply steps. The requesting client is passed in with each
		/// request.
		/// </summary>
		IPolicy<IReceiverConfiguration>	ConfigurationPolicy	{ get; }
		void							SendConfigurationRequest(IGNSSEngineClient	client);

		IPolicy<IReceiverOperation>		OperationPolicy		{ get; }
		void							SendOperationRequest(IGNSSEngineClient client, IReceiverOperation operation);
	}

	public interface IRequestPlatformPermissionsListener
	{
		void OnPlatformPermissionsResults(Uri connectionUri, bool granted);
	}
}
