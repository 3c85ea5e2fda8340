using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;


namespace Brimeto.PacificBay.GNSS.System.GNSS.Device
{
    /// <summary>
    /// Base class implementing a Device Output Builder for a GNSS device
    /// </summary>
    public abstract class GNSSOutputBuilderBase : BasicOutputBuilderBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GNSSOutputBuilderBase(IConnection connection)
            : base(connection)
        { }

        /// <summary>
        /// Subclasses to implement this method to configure the device using provided settings
        /// </summary>
        protected abstract void OnConfigure(IGNSSSendData settings);

        /// <summary>
        /// Subclasses to implement this method to request data from the device
        /// </summary>
        protected abstract void OnRequest(IGNSSRequest request);

        /// <summary>
        /// Configure the device using provided settings
        /// </summary>
        public void Configure(IGNSSSendData settings)
        {
            // Calls are dropped silently when there is no usable open connection, so subclasses
            // never see OnConfigure without a connection that can send.
            if ((Connection == null) || (!Connection.IsOpen) || (!Connection.CanSendData))
            {
                return;
            }

            OnConfigure(settings);
        }

        /// <summary>
        /// Request data from the device
        /// </summary>
        public void Request(IGNSSRequest request)
        {
            // The same guard as Configure applies here: a request is discarded, not queued, while
            // the connection cannot send data.
            if ((Connection == null) || (!Connection.IsOpen) || (!Connection.CanSendData))
            {
                return;
            }

            OnRequest(request);
        }
    }
}
