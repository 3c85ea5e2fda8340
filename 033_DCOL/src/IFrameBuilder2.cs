using Brimeto.PacificBay.Device.Framework.Frame;

/// <summary>
/// A record frame (<see cref="FrameAssembler"/>) rebuilt from a wrapper frame's payload, as the
/// record classes read it.
/// </summary>
internal interface IFrameBuilder2 : IFrameReceivedData
{
}
