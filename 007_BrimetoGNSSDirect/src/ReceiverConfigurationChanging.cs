
namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Provides information when changing configuration.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ReceiverConfigurationChanging
    {
        /// <summary>
        /// Gets the attempted configuration of the &#160;GNSS Direct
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

        internal ReceiverConfigurationChanging(ReceiverConfiguration configuration, ReceiverConfigurationChangeset changes)
        {
            // Stores the configuration reference as given, without copying, so later edits to that
            // object are visible through Attempted.
            Attempted = configuration;
            AttemptedChanges = changes;
        }
    };
}
