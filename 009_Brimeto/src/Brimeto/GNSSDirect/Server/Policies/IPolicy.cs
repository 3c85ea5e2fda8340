/*
 * Declares a gate for changes to shared receiver state of type T, each wrapped in a
 * ReceiverChangeRequest. Requests go in through InitialRequest or ProcessRequest and are settled
 * with Allow or Deny. Events report a needed permission, a resolution with a bool, a held change,
 * the bare value to apply and a completed change.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server.Policies
{
	using Brimeto.PacificBay.Core;
	using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

	public interface IPolicy<T> : IDisposable
	{
		event ProtectedEventHandler<ReceiverChangeRequest<T>>	UserPermissionRequired;
		event ProtectedEventHandler<ReceiverChangeRequest<T>, bool>	Resolved;
		event ProtectedEventHandler<ReceiverChangeRequest<T>>	ChangeHeld;
		event ProtectedEventHandler<T>							ApplyChange;		// pass the Request back when the user has permission to modify the shared receiver state
		event ProtectedEventHandler<ReceiverChangeRequest<T>>	Changed;

		void					ReleaseHold(ReceiverChangeRequest<T> heldRequest, IGNSSEngineClient client);
		ReceiverChangeRequest<T> GetRequestForUser(Guid request);
		void					Allow(ReceiverChangeRequest<T> request);
		void					Deny (ReceiverChangeRequest<T> request);
		void					ProcessRequest(ReceiverChangeRequest<T> request);
		void					InitialRequest(ReceiverChangeRequest<T> initial);
		void					CancelFor(IGNSSEngineClient client);
		void					AddFor(IGNSSEngineClient client);
	}
}
