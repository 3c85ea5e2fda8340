namespace Brimeto.PacificBay.GNSS.System.Protocols
{
    using Brimeto.PacificBay.GNSS.Core.CorrectionEngine;
    using Brimeto.PacificBay.GNSS.System.DeviceDetection;
    using Brimeto.PacificBay.GNSS.System.GNSS.Device;

    /// <summary>
    /// Interface for a GNSS protocol.
    /// </summary>
    public interface IGNSSProtocol
    {
        /// <summary>
        /// Gets the unique id for this protocol.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Create a new instance of a device recogniser.
        /// </summary>
        /// <returns>The new recogniser</returns>
        IDeviceRecogniser CreateRecogniser();

        /// <summary>
        /// Builds a receiver for this protocol that uses the given correction engine.
        /// </summary>
        IGNSSReceiver CreateReceiver(ICorrectionEngine correctionEngine);
    }
}
