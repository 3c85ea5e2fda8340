namespace Brimeto.GNSSDirect.Server
{
    using Brimeto.PacificBay.GNSS.System.GNSS.Data;
    using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

    /// <summary>
    /// Applies NMEA output settings to the receiver; it affects only the port the output goes to.
    /// </summary>
    internal class NmeaOutputOperation : ReceiverOperationInfo
    {
        public INMEAOutputSettings NMEAOutput { get; private set; }

        public NmeaOutputOperation(INMEAOutputSettings nmeaOutput)
            : base(ReceiverOperationType.NMEAOutputApplied, false)
        {
            NMEAOutput = nmeaOutput;
        }

        public override bool Affects(ReceiverPort receiverPort)
        {
            return object.Equals(NMEAOutput.Port, receiverPort);
        }
    }
}
