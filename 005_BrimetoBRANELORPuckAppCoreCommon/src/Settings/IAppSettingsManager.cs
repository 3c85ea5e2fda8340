/*
 * Disposable settings manager that groups transient, app, user, preference, receiver and realtime
 * settings, each paired with a change event. InitializedManagerState reads TransientSettings and
 * AppSettings and writes through properties on the objects returned.
 */
using System;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public interface IAppSettingsManager : IDisposable
    {
        // ---------------------------------------------------------------------
        // Settings Change Events
            
        event ProtectedEventHandler<TransientSettings> TransientSettingsChanged;

        event ProtectedEventHandler<AppSettings> AppSettingsChanged;

        event ProtectedEventHandler<UserSettings> UserSettingsChanged;

        event ProtectedEventHandler<UserPreferences> UserPreferencesChanged;

        event ProtectedEventHandler<ReceiverConfiguration> ReceiverConfigurationChanged;

        event ProtectedEventHandler<ReceiverSettings> ReceiverSettingsChanged;

        event ProtectedEventHandler<RealtimeSettings> RealtimeSettingsChanged;

        event ProtectedEventHandler<RealtimeSettings, RealtimeSettings> RealtimeSettingsFailedValidation;

        /// <summary>
        /// Unlike the other events, this one carries a string instead of a settings object.
        /// </summary>
        event ProtectedEventHandler<string> UserSettingsLoaded;

        // ---------------------------------------------------------------------
        // Properties
            
        TransientSettings TransientSettings { get; }

        /// <summary>
        /// Read-only here, yet InitializedManagerState assigns RecentConnections on the object it
        /// returns.
        /// </summary>
        AppSettings AppSettings { get; }
            
        UserSettings UserSettings { get; }
            
        /// <summary>
        /// Unlike the first three groups, preferences and the settings that follow can be replaced
        /// as a whole through a setter.
        /// </summary>
        UserPreferences UserPreferences { get; set; }

        ReceiverConfiguration ReceiverConfiguration { get; set; }

        ReceiverSettings ReceiverSettings { get; set; }

        RealtimeSettings RealtimeSettings { get; set; }

        RealtimeSettings SanitizedRealtimeSettings();
    }
}
