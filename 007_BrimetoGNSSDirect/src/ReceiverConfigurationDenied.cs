
namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Describes the configuration change that was disallowed by &#160;GNSS Direct.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ReceiverConfigurationDenied
    {
        /// <summary>
        /// Gets the attempted configuration.
        /// </summary>
        public ReceiverConfiguration Attempted
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the attempted changes to the configuration.
        /// </summary>
        public ReceiverConfigurationChangeset AttemptedChanges
        {
            get;
            internal set;
        }

        internal ReceiverConfigurationDenied(ReceiverConfiguration attempted, ReceiverConfigurationChangeset changes)
        {
            // Stores the attempted configuration reference as given, without copying, so later
            // edits to that object show through Attempted.
            Attempted = attempted;
            AttemptedChanges = changes;
        }
    };
}
