namespace Brimeto.GNSSDirect.Server
{
    using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
    using Brimeto.PacificBay.GNSS.System.GNSS.SendData.Types;

    /// <summary>
    /// The proxy's state: the shared engine it is registered on, its owner and manager, the held
    /// change requests and the week time counters that throttle data for the owner.
    /// </summary>
    internal partial class ReceiverEngineProxy
    {
        /// <summary>
        /// The shared engine this proxy is registered on; null when not connected.
        /// </summary>
        private IShareableWrapper engine;

        private IGNSSEngineClient internalClient;

        private GNSSEngineManager internalFactory;

        private PositionFrequencyType _multiHzPositionFrequency;

        /// <summary>
        /// The configuration change held for this client until it releases it.
        /// </summary>
        private ReceiverChangeRequest<IReceiverConfiguration> _configurationChangeRequest;

        /// <summary>
        /// The operation held for this client until it releases it.
        /// </summary>
        private ReceiverChangeRequest<IReceiverOperation> _operationChangeRequest;

        private ulong _lastWeekTimeSecond;

        private int _repeatedWeekTimeCount;

        /// <summary>
        /// The held configuration change waiting to be applied; setting it requests the change.
        /// </summary>
        public IReceiverConfiguration PendingConfiguration
        {
            get => _configurationChangeRequest?.Target;
            set => ReceiverConfiguration = value;
        }
    }
}
