using System;

namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// Contains information about the changing receiver RTC settings.
    /// </summary>
    internal class RealtimeSettingsChanging
    {
        /// <summary>
        /// RealtimeSettings object that contains the modified IGNSSDirect.RealtimeSettings;
        /// </summary>
        public RealtimeSettings RealtimeSettings { get; private set; }

        /// <summary>
        /// Initializes a new instance of the RealtimeSettingsChanging type.
        /// </summary>
        /// <param name="realtimeSettings">RealtimeSettings object containing the modified IGNSSDirect.RealtimeSettings;</param>
        /// <exception cref="ArgumentNullException"><paramref name="realtimeSettings"/> is null.</exception>
        public RealtimeSettingsChanging(RealtimeSettings realtimeSettings)
        {
            // A null argument is rejected here, so RealtimeSettings is never null once an instance
            // exists.
            if (realtimeSettings == null)
            {
                // The exception carries no parameter name.
                throw new ArgumentNullException();
            }

            RealtimeSettings = realtimeSettings;
        }
    }
}
