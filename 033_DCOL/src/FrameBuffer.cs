using Brimeto.PacificBay.Device.Framework.Frame;

/// <summary>
/// A received DCOL frame (<see cref="DcolFrame"/>) as the message classes read it.
/// </summary>
internal interface FrameBuffer : IFrameReceivedData
{
}
