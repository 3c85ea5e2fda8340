using System;
using Brimeto.PacificBay.Core;

namespace Brimeto.GNSSDirect.Server
{
	/// <summary>
	/// Handles the packets of one client connection for one protocol version (see
	/// PacketDataHandlerFactory), and tells the connection what it must do in turn.
	/// </summary>
	internal abstract class PacketDataHandler : IDisposable
	{
		/// <summary>
		/// Raised when the client answered the server's heart beat.
		/// </summary>
		public abstract event ProtectedEventHandler WritePacket;

		public abstract event ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> RequestPlatformPermissions;

		public abstract event ProtectedEventHandler<Guid> UserPermissionRequired;

		/// <summary>
		/// Raised when the session asks for its connection to be closed.
		/// </summary>
		public abstract event ProtectedEventHandler ConnectionClose;

		/// <summary>
		/// Processes one packet received from the client.
		/// </summary>
		public abstract void ProcessPacket(ushort packetId, byte packetVersion, byte[] data);

		/// <summary>
		/// Sends the client a heart beat (ping) that it must answer.
		/// </summary>
		public abstract void SendHeartBeat();

		public abstract void Dispose();
	}
}
