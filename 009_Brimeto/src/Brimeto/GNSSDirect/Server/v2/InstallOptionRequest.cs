/*
 * Holds the option key for an IServerRequest; the parameterless constructor leaves the key null,
 * while the other constructor rejects a null or empty key.
 */
using System;

namespace Brimeto.GNSSDirect.Server.v2
{
    public class InstallOptionRequest : IServerRequest
    {
        public string OptionKey { get; private set; }

        public InstallOptionRequest()
        {
        }

        public InstallOptionRequest(string optionKey)
        {
            if (optionKey == null)
            {
                throw new ArgumentNullException(nameof(optionKey));
            }
            // Null was already rejected above, so only an empty key reaches this throw.
            if (String.IsNullOrEmpty(optionKey))
            {
                throw new ArgumentException();
            }
            OptionKey = optionKey;
        }
    }
}
