namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// A object reporting errors discovered within the service.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ServiceError
    {
        /// <summary>
        /// The reason for the error.
        /// </summary>
        public ServiceErrorType ErrorType { get; internal set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="reason">The reason</param>
        internal ServiceError(ServiceErrorType reason)
        {
            // Only library code can construct this, since the constructor is internal.
            this.ErrorType = reason;
        }
    }
}
