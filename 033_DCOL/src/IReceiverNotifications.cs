using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.Logging;

/// <summary>
/// Each NotifyX method pairs with the event of the same name; NotifyCountChanged and NotifyClosed
/// have no matching event here.
/// </summary>
internal interface IReceiverNotifications
{
  event Brimeto.PacificBay.Core.ProtectedEventHandler Initialized;
  /// <summary>
  /// The Int32 argument carries the index passed to NotifyVersionReceived.
  /// </summary>
  event Brimeto.PacificBay.Core.ProtectedEventHandler<Int32, Brimeto.PacificBay.GNSS.System.Core.IVersionInfo> VersionReceived;
  event Brimeto.PacificBay.Core.ProtectedEventHandler Reset;
  event Brimeto.PacificBay.Core.ProtectedEventHandler<UInt16> StatusCodeReceived;
  event Brimeto.PacificBay.Core.ProtectedEventHandler<byte[]> DataReceived;
  event Brimeto.PacificBay.Core.ProtectedEventHandler<ReceiverFeatures> PacketReceived;
  event Brimeto.PacificBay.Core.ProtectedEventHandler Connected;
  event Brimeto.PacificBay.Core.ProtectedEventHandler<Byte> ByteReceived;
  event Brimeto.PacificBay.Core.ProtectedEventHandler Disconnected;
  event Brimeto.PacificBay.Core.ProtectedEventHandler<Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo, Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities> ReceiverInfoReceived;
  event Brimeto.PacificBay.Core.ProtectedEventHandler Completed;
  ComponentBase Context { get; set; }
  /// <summary>
  /// Context can also be assigned directly through the property.
  /// </summary>
  void NotifyContextChanged(ComponentBase context, RequestOptions options);
  void NotifyInitialized();
  void NotifyVersionReceived(Int32 index, Brimeto.PacificBay.GNSS.System.Core.IVersionInfo version);
  void NotifyReset();
  void NotifyStatusCodeReceived(UInt16 statusCode);
  void NotifyDataReceived(byte[] data);
  void NotifyPacketReceived(ReceiverFeatures features);
  void NotifyConnected();
  void NotifyByteReceived(Byte value);
  void NotifyDisconnected();
  void NotifyReceiverInfoReceived(Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo receiverInfo, Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities capabilities);
  void NotifyCompleted();
  void NotifyCountChanged(Int32 count);
  void NotifyClosed();
}
