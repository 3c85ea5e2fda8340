using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

/// <summary>
/// A receiver configuration about to be applied, sent to a version 1 client for acknowledgement.
/// </summary>
internal class RtxStatus
{
    public IReceiverConfiguration Status { get; private set; }

    public RtxStatus(IReceiverConfiguration status)
    {
        Status = status;
    }
}
