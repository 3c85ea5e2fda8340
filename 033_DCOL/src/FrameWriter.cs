using Brimeto.PacificBay.Device.Framework.Frame;

/// <summary>
/// An outgoing DCOL frame (<see cref="ChecksummedFrame"/>) as the command classes write their
/// payload into it.
/// </summary>
internal interface FrameWriter : IFrameSendData
{
}
