/*
 * Declares the manager that owns the application's settings groups. Each group can be read as a
 * property and has its own change event. The last four groups (user preferences, receiver
 * configuration, receiver settings and realtime settings) can also be replaced through setters.
 * All events use ProtectedEventHandler, and the manager is disposable.
 */
using System;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public interface IAppSettingsManager : IDisposable
    {
        event ProtectedEventHandler<TransientSettings> TransientSettingsChanged;

        event ProtectedEventHandler<AppSettings> AppSettingsChanged;

        event ProtectedEventHandler<UserSettings> UserSettingsChanged;

        event ProtectedEventHandler<UserPreferences> UserPreferencesChanged;

        event ProtectedEventHandler<ReceiverConfiguration> ReceiverConfigurationChanged;

        event ProtectedEventHandler<ReceiverSettings> ReceiverSettingsChanged;

        event ProtectedEventHandler<RealtimeSettings> RealtimeSettingsChanged;

        event ProtectedEventHandler<string> UserSettingsLoaded;

        /// <summary>
        /// The handler takes two RealtimeSettings arguments, unlike the single-argument events
        /// above.
        /// </summary>
        event ProtectedEventHandler<RealtimeSettings, RealtimeSettings> RealtimeSettingsFailedValidation;

        TransientSettings TransientSettings { get; }

        AppSettings AppSettings { get; }

        UserSettings UserSettings { get; }

        UserPreferences UserPreferences { get; set; }

        ReceiverConfiguration ReceiverConfiguration { get; set; }

        ReceiverSettings ReceiverSettings { get; set; }

        RealtimeSettings RealtimeSettings { get; set; }

        RealtimeSettings SanitizedRealtimeSettings();
    }
}
