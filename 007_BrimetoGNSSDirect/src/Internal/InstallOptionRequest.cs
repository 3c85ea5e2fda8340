using System;

namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// Encapsulates the information necessary to issue an option
    /// install request.
    /// </summary>
    internal class InstallOptionRequest
    {
        /// <summary>
        /// Gets an encrypted base-64 string representing an option key.
        /// </summary>
        public string OptionKey { get; internal set; }

        /// <summary>
        /// Constructs an <see cref="InstallOptionRequest"/> object.
        /// </summary>
        public InstallOptionRequest()
        {
        }

        /// <summary>
        /// Constructs an <see cref="InstallOptionRequest"/> object with an external option key
        /// to be installed into the receiver.
        /// </summary>
        /// <param name="optionKey">The external option key to be installed.</param>
        public InstallOptionRequest(string optionKey)
        {
            // A null key is rejected first so callers can tell a missing key apart from an empty
            // one by the exception type.
            if (optionKey == null)
            {
                throw new ArgumentNullException();
            }

            // Only the empty string can reach this check, since null was already handled above.
            if (string.IsNullOrEmpty(optionKey))
            {
                throw new ArgumentException();
            }

            // The key is stored as given, with no decoding or trimming.
            OptionKey = optionKey;
        }
    }
}
