/*
 * Holds a RealtimeSettings set once by the constructor, which throws ArgumentNullException on
 * null, so the property is never null.
 */
using System;

namespace Brimeto.GNSSDirect.Internal
{
    internal class RealtimeSettingsChanging
    {
        public RealtimeSettings RealtimeSettings { get; private set; }

        // Constructor
        public RealtimeSettingsChanging(RealtimeSettings realtimeSettings)
        {
            if (realtimeSettings == null)
                throw new ArgumentNullException();
            RealtimeSettings = realtimeSettings;
        }
    }
}
