/*
 * Declares one client connection on the server. A connection is given an IConnection through Start
 * and ended with Stop. It sends raw packet bytes through two Send overloads, one of which takes a
 * flag named waitUntilSent. It raises events when a GUID-keyed user permission is required and
 * when the connection closes, and it is IDisposable.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;

namespace Brimeto.GNSSDirect.Server
{
	using Brimeto.PacificBay.Connections.Core;
	using Brimeto.PacificBay.Core;
	using Brimeto.PacificBay.GNSS.Engine;
	using Brimeto.PacificBay.GNSS.System.GNSS.Data;
	using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
	using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
	using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;

	public interface IClientConnection : IDisposable
	{
		int								ConnectionID				{ get; }

		event ProtectedEventHandler<Guid>						UserPermissionRequired;
		/// <summary>
		/// Passes the connection itself, so a listener that tracks several connections can tell
		/// which one closed.
		/// </summary>
		event ProtectedEventHandler<IClientConnection>			ConnectionClosed;

		void							Start						(IConnection clientConnection);
		void							Stop						();
		void							Send						(byte[] packetData);
		void							Send						(byte[] packetData, bool waitUntilSent);
	}
}
