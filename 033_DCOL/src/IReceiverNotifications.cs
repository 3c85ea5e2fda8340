/*
 * Declares the event surface of a receiver connection: eleven events for lifecycle, version,
 * status code, data, features and receiver info, paired with Notify methods that take the same
 * payloads and a settable context component.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.Logging;

/// <summary>
/// Each NotifyX method raises one of the events below (ReceiverConnectionManager names them);
/// NotifyContextChanged, NotifyCountChanged and NotifyClosed raise none.
/// </summary>
internal interface IReceiverNotifications
{
  event Brimeto.PacificBay.Core.ProtectedEventHandler Opened;
  event Brimeto.PacificBay.Core.ProtectedEventHandler<Int32, Brimeto.PacificBay.GNSS.System.Core.IVersionInfo> VersionReceived2;
  event Brimeto.PacificBay.Core.ProtectedEventHandler Closed;
  /// <summary>
  /// Carries a UInt16, which matches NotifyStatusCodeReceived, the only Notify method that takes
  /// that type.
  /// </summary>
  event Brimeto.PacificBay.Core.ProtectedEventHandler<UInt16> ErrorCodeReceived;
  event Brimeto.PacificBay.Core.ProtectedEventHandler<byte[]> DataReceived2;
  /// <summary>
  /// StatusChanged is the only event typed with ReceiverFeatures, the type that
  /// NotifyFeaturesReceived takes.
  /// </summary>
  event Brimeto.PacificBay.Core.ProtectedEventHandler<ReceiverFeatures> StatusChanged;
  event Brimeto.PacificBay.Core.ProtectedEventHandler Connected2;
  event Brimeto.PacificBay.Core.ProtectedEventHandler<Byte> ByteReceived2;
  event Brimeto.PacificBay.Core.ProtectedEventHandler Reset2;
  event Brimeto.PacificBay.Core.ProtectedEventHandler<Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo, Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities> ReceiverInfoChanged;
  event Brimeto.PacificBay.Core.ProtectedEventHandler Disconnected2;
  ComponentBase Context { get; set; }
  void NotifyContextChanged(ComponentBase context, RequestOptions options);
  void NotifyInitialized();
  /// <summary>
  /// The Int32 index and version pair matches the two type arguments of VersionReceived2.
  /// </summary>
  void NotifyVersionReceived(Int32 index, Brimeto.PacificBay.GNSS.System.Core.IVersionInfo version);
  void NotifyReset();
  void NotifyStatusCodeReceived(UInt16 statusCode);
  void NotifyDataReceived(byte[] data);
  void NotifyFeaturesReceived(ReceiverFeatures features);
  void NotifyConnected();
  void NotifyByteReceived(Byte value);
  void NotifyIdle();
  /// <summary>
  /// Receiver info and capabilities are passed together, matching the two type arguments of
  /// ReceiverInfoChanged.
  /// </summary>
  void NotifyReceiverInfoReceived(Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo receiverInfo, Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities capabilities);
  void NotifyCompleted();
  void NotifyCountChanged(Int32 count);
  void NotifyClosed();
}
