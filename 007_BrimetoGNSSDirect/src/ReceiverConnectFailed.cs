
namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Provides information about the connection result and reason.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ReceiverConnectFailed
    {
        /// <summary>
        /// Gets the reason.
        /// </summary>
        public ConnectFailedReason Reason
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the ReceiverConnectFailed class.
        /// </summary>
        /// <param name="reason">The reason.</param>
        public ReceiverConnectFailed(ConnectFailedReason reason)
        {
            // Reason has a private setter, so it is fixed once constructed.
            this.Reason = reason;
        }
    }
}
