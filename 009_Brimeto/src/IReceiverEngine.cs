/*
 * Declares the engine behind a shared receiver. IReceiverEngineEvents adds events to the engine
 * core and the status and epoch events. These cover permission needed and resolved by GUID,
 * configuration changes requested and applied, operations resolved and applied with a bool,
 * connection reset, shutdown requests and URI connection failure. IReceiverEngine joins these with
 * IGNSSEngine and adds connecting to a URI, disconnecting, and a settable pending configuration
 * beside the current one.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.GNSSDirect.Server;

internal interface IReceiverEngineEvents :
	IGNSSEngineCore,
	IReceiverStatusEvents,
	IEpochDataEvents,
	IRealtimeStatusEvents,
	IBrimetoRealtimeStatusEvents
{
	event ProtectedEventHandler<Guid>									UserPermissionNeeded;
	event ProtectedEventHandler<Guid>									PermissionResolved;
	event ProtectedEventHandler<IReceiverConfiguration>					ConfigurationChangeRequested;
	event ProtectedEventHandler<IReceiverConfiguration>					ConfigurationChangeApplied;
	event ProtectedEventHandler											ConnectionReset;
	event ProtectedEventHandler<IReceiverOperation, bool>				OperationResolved;
	event ProtectedEventHandler<IReceiverOperation, bool>				OperationApplied;
	event ProtectedEventHandler											ShutdownRequested;
	event ProtectedEventHandler<UriConnectFailedReason>					UriConnectionFailed;

	IReceiverConfiguration	CurrentConfiguration	{ get; }
}

internal interface IReceiverEngine :
	IReceiverEngineEvents,
	IGNSSEngine,
	IDisposable
{
	void					ConnectTo				(Uri connectionUri);
	void					Disconnect				();

	IReceiverConfiguration	PendingConfiguration	{ get; set; }
}
