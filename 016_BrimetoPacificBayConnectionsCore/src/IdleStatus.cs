namespace Brimeto.PacificBay.Connections.Core
{
    /// <summary>
    /// Values indicating if the connection is currently idle.
    /// </summary>
    public enum IdleStatus
    {
        /// <summary>
        /// Status is unknown.
        /// </summary>
        eUnknown = 0,

        /// <summary>
        /// The connection is idle.
        /// </summary>
        Idle = 1,

        /// <summary>
        /// The connection is not idle.
        /// </summary>
        NotIdle = 2,

        /// <summary>
        /// The connection has been closed.
        /// </summary>
        Closed = 3
    }
}
