
namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Provides information about the reason GNSS Direct disconnected.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ReceiverDisconnect
    {
        /// <summary>
        /// Gets the reason.
        /// </summary>
        public DisconnectedReason Reason
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the ReceiverDisconnect class.
        /// </summary>
        /// <param name="reason">The reason.</param>
        public ReceiverDisconnect(DisconnectedReason reason)
        {
            // Reason has a private setter, so it is fixed once constructed.
            this.Reason = reason;
        }
    }
}
