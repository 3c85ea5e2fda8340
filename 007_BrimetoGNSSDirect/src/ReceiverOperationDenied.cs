namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Sent when the Receiver rejects the incoming operaiotn request.
    /// </summary>
    /// <remarks>When this record is rejected, it is likely from a Receiver busy state.</remarks>
    [CLSCompliantEx(true)]
    public sealed class ReceiverOperationDenied
    {
        /// <summary>
        /// Carries no data; only its arrival tells the app that the request was refused.
        /// </summary>
        internal ReceiverOperationDenied()
        {
        }
    }
}
