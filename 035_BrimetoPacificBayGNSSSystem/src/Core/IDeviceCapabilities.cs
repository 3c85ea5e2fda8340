namespace Brimeto.PacificBay.GNSS.System.Core
{
    /// <summary>
    /// What a detected device can do.
    /// </summary>
    public interface IDeviceCapabilities
    {
    }
}
