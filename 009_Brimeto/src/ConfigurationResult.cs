using Brimeto.PacificBay.GNSS.System.GNSS.Data;

/// <summary>
/// The connected receiver's information and capabilities, sent to a version 1 client when the
/// receiver connects.
/// </summary>
internal class ConfigurationResult
{
    public IReceiverInfo Info { get; private set; }

    public IReceiverCapabilities HardwareCaps { get; private set; }

    public ConfigurationResult(IReceiverInfo info, IReceiverCapabilities hardwareCaps)
    {
        Info = info;
        HardwareCaps = hardwareCaps;
    }
}
