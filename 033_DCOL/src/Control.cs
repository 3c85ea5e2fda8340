/*
 * Declares the shared contracts and code sets for talking to a receiver. It covers looking up
 * receiver ports, building checksummed frames, and classifying received messages by frame type and
 * by a second, narrower kind. Its enums give numeric command, frame, state, capability, phase,
 * step, option, level and mode codes. Its structs pair a phase with an untyped payload and hold
 * plain integer sizes and positions.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.Logging;

internal interface IPortCatalog
{
  /// <summary>
  /// Counts of the ports the last FindPorts registered: Bluetooth ports, and ports with corrections
  /// output.
  /// </summary>
  UInt32 NonBluetoothPortCount { get; }
  UInt32 CapablePortCount { get; }
  /// <summary>
  /// Returns the matching ports as a read-only list and hands one chosen port back through the out
  /// parameter; the Byte port number limits requests to 0 through 255.
  /// </summary>
  ReadOnlyCollection<ReceiverPort> FindPorts(ReceiverInfo receiverInfo, Byte portNumber, ReceiverFeatures features, out ReceiverPort port);
}

#region Messages ------------------------------------------------------------

internal interface IFrameBuilder : IBasicSendData
{
  /// <summary>
  /// The new() constraint requires T to be a concrete ChecksummedFrame subclass with a public
  /// parameterless constructor, so callers name the frame type and get an instance of exactly that
  /// type.
  /// </summary>
  T ConstructFrame<T>() where T : ChecksummedFrame, new();
}

internal interface IReceivedMessage : IBasicReceivedData<DcolFrame>
{
  FrameType MessageType { get; }

}

[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Machine generated message IDs. Switch statements have many cases.")]
internal enum ReceiverCommand : ushort
{
  Ping = 0,
  Command6 = 6,
  Command8 = 8,
  Command50 = 50,
  Command65 = 65,
  SingleByte = 73,
  Command74 = 74,
  Command79 = 79,
  PairedByte = 81,
  Command82 = 82,
  SevenByte = 83,
  Command88 = 88,
  Command90 = 90,
  ChannelConfig = 100,
  ShortSetting = 101,
  Command111 = 111,
  Command119 = 119,
  Command132 = 132,
  Command153 = 153,
  Command163 = 163,
  Command164 = 164,
  Command173 = 173,
  Command182 = 182,
  Extended = 193,
  Command65285 = 65285,
  Command65287 = 65287,
}

/// <summary>
/// Several numbers (65, 119, 173, 182 and 193) also appear in ReceiverCommand; because the two
/// enums are separate types, the same number can name both a command and a frame without clashing.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Machine generated message IDs. Switch statements have many cases.")]
internal enum FrameType : ushort
{
  Frame0 = 0,
  Ascii = 7,
  Status = 9,
  GNSSReceiverHealthStatus2 = 51,
  RTKStatus = 64,
  StatusReport = 65,
  ReceiverInformation = 75,
  GNSSPositionInformation = 87,
  Text = 110,
  ExtendedStatus = 119,
  ReceiverConfiguration = 173,
  Settings = 182,
  Frame193 = 193,
  Frame65286 = 65286,
  Frame65288 = 65288,
  Frame65301 = 65301,
}


#endregion Messages ---------------------------------------------------------

#region Enums ---------------------------------------------------------------

internal enum ReceiverState
{
  State0 = 0,
  IonosphericData = 6,
  PositionReport = 7,
}

internal enum ReceiverCapability
{
  Capability0 = 0,
  Header = 1,
  DoubleValueTriple = 2,
  ByteDouble = 8,
  SingleValueQuad = 9,
  Reading = 10,
  MultiChannel = 12,
  Measurement = 16,
  EntryList = 33,
  RecordList = 34,
  ConditionalPayload = 38,
  ItemBlock = 48,
}

internal enum ConnectionPhase
{
  Phase0 = 0,
  Phase1 = 1,
  Phase2 = 2,
  Phase3 = 3,
}

/// <summary>
/// The low three bits form a code read through Mask, and Flag1 to Flag6 are values of that code
/// rather than separate bits, while 16 to 128 are single bits; for example, Flag3 | Flag16 is 19,
/// and 19 &amp; Mask gives back 3.
/// </summary>
[Flags]
internal enum ValidationFlags
{
  Mask = 7,
  None = 0,
  Flag1 = 1,
  Flag2 = 2,
  Flag3 = 3,
  Flag4 = 4,
  Flag5 = 5,
  Flag6 = 6,
  Flag16 = 16,
  Flag32 = 32,
  Flag64 = 64,
  Flag128 = 128,
}

internal enum Step : byte
{
  Step0 = 0,
  Step1 = 1,
  Step2 = 2,
  Step3 = 3,
  Step4 = 4,
  Step5 = 5,
  Step6 = 6,
  Step7 = 7,
  Step8 = 8,
  Step9 = 9,
  Step10 = 10,
  Step11 = 11,
  Step12 = 12,
  Step13 = 13,
  Step14 = 14,
  Step15 = 15,
  Step16 = 16,
}

internal enum RequestOption
{
  Option0 = 0,
  Option1 = 1,
  Option2 = 2,
  Option4 = 4,
}

internal enum LevelCode
{
  Level0 = 0,
  Level1 = 1,
  Level2 = 2,
  Level3 = 3,
  Level4 = 4,
}

internal enum TransmitMode : int
{
  Mode1 = 1,
  Mode2 = 2,
}

#endregion Enums ------------------------------------------------------------

/// <summary>
/// The buffer is passed by ref, so an implementation may replace the array; callers should read
/// their variable after the call, not an earlier copy of the reference.
/// </summary>
internal interface IFrameHandler : IFrameReceivedData
{
  void WriteByte(byte value);
  void ReadBuffer(ref byte[] buffer);
}

internal interface IExtendedReceivedMessage : IBasicReceivedData<ReceivedFrameData>, IReceivedMessage
{
  ReceiverState ExpectedId2 { get; }

}

internal interface ICapabilityReceivedMessage : IBasicReceivedData<FrameAssembler>, IReceivedMessage
{
  ReceiverCapability FrameKind { get; }

}

internal struct PhaseState
{
  public ConnectionPhase Phase;
  public object Payload;
}

internal interface IInvoker
{
  object Invoke(object target, object[] arguments);
}

internal struct Size
{
  public Int32 Width;
  public Int32 Height;
}

internal struct Location
{
  public Int32 X;
  public Int32 Y;
}
