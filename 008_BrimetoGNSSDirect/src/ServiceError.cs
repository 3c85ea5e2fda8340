/*
 * Wraps a single ServiceErrorType for GNSSEngine.ServiceErrorOccurred; its constructor and setter
 * are internal.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx(true)]
    public sealed class ServiceError
    {
        public ServiceErrorType ErrorType { get; internal set; }

        /// <summary>
        /// Constructor
        /// </summary>
        internal ServiceError(ServiceErrorType reason)
        {
            ErrorType = reason;
        }
    }
}
