/*
 * Event argument with no data, for GNSSEngine.OperationRequestDenied; its constructor is internal.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx(true)]
    public sealed class ReceiverOperationDenied
    {
        /// <summary>
        /// Constructor
        /// </summary>
        internal ReceiverOperationDenied()
        { }
    }
}
