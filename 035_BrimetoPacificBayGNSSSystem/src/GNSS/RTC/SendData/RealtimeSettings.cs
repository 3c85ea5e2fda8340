/*
 * Groups the realtime correction settings used for the DGPS configuration: a core RTCSettings plus
 * optional Internet, OmniSTAR, SBAS, RTK radio and ITRF epoch settings. RTCSettings is created
 * lazily and can't be set to null, while the five optional groups may stay null. Equality compares
 * all six groups through static object.Equals. Clone builds a copy through a private constructor
 * that clones each group that is present.
 */
#region Includes

using System;
using System.Globalization;

using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings;

#endregion

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData
{
    /// <summary>
    /// An object to contain the settings controlled in PBProtocol's DGPS Configuration command.
    /// This will only be sent to the receiver engine if different to the current settings
    /// </summary>
    public class RealtimeSettings : GNSSSendDataBase, IRealtimeSettings, IEquatable<IRealtimeSettings>, ICloneable
    {
        #region Public Properties

        /// <summary>
        /// Backing field; it is null until the getter first runs or a value is assigned.
        /// </summary>
        private IRTCSettings _rtcSettings;

        public IRTCSettings RTCSettings
        {
            get
            {
                // Because of this lazy creation, reading RTCSettings never yields null. Even a
                // read from Equals or ToString creates a default instance on an object that never
                // had one.
                if( _rtcSettings == null )
                {
                    _rtcSettings = new RTCSettings();
                }
                return _rtcSettings;
            }
            set
            {
                if( value == null )
                {
                    // Assigning null throws NullReferenceException, which keeps the getter's
                    // never-null rule.
                    throw new NullReferenceException();
                }
                _rtcSettings = value;
            }
        }

        public IRTCSettingsInternet InternetSettings
        {
            get;
            set;
        }

        public IRTCSettingsOmniSTAR OmniSTARSettings
        {
            get;
            set;
        }

        public IRTCSettingsSBAS SBASSettings
        {
            get;
            set;
        }

        public IRTCSettingsRTKRadio RTKRadioSettings
        {
            get;
            set;
        }

        public IRTCSettingsITRFEpoch ITRFEpochSettings
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new <see cref="RealtimeSettings"/> object.
        /// </summary>
        public RealtimeSettings()
        {
        }

        #endregion
        #region Public Methods

        public override string ToString()
        {
            // Null optional groups print as the literal (null), so the formatted string always has
            // six slots.
            return string.Format(CultureInfo.InvariantCulture, "[RTCSettings: {0}, InternetSettings: {1}, OmniSTARSettings: {2}, SBASSettings: {3}, RTKRadioSettings: {4}, ITRFEpochSettings: {5}]",
                                 RTCSettings != null ? (object)RTCSettings : "(null)",
                                 InternetSettings != null ? (object)InternetSettings : "(null)",
                                 OmniSTARSettings != null ? (object)OmniSTARSettings : "(null)",
                                 SBASSettings != null ? (object)SBASSettings : "(null)",
                                 RTKRadioSettings != null ? (object)RTKRadioSettings : "(null)",
                                 ITRFEpochSettings != null ? (object)ITRFEpochSettings : "(null)");
        }

        public Object Clone()
        {
            return new RealtimeSettings(this);
        }

        #endregion

        #region Operator Overloads

        public static bool operator ==(RealtimeSettings lhs, IRealtimeSettings rhs)
        {
            // Static object.Equals is true for two nulls and false for one null. Otherwise it
            // calls Equals(object) on lhs, which casts rhs to IRealtimeSettings.
            return Equals(lhs, rhs);
        }

        public static bool operator !=(RealtimeSettings lhs, IRealtimeSettings rhs)
        {
            return !(lhs == rhs);
        }
        #endregion

        public override Int32 GetHashCode()
        {
            return 0;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IRealtimeSettings);
        }

        public bool Equals(IRealtimeSettings other)
        {
            // Each group is compared with static object.Equals, so two null groups match and a
            // null group against a set one doesn't.
            return !ReferenceEquals(other, null)
                   && (Equals(RTCSettings, other.RTCSettings)
                    && Equals(InternetSettings, other.InternetSettings)
                    && Equals(OmniSTARSettings, other.OmniSTARSettings)
                    && Equals(SBASSettings, other.SBASSettings)
                    && Equals(RTKRadioSettings, other.RTKRadioSettings)
                    && Equals(ITRFEpochSettings, other.ITRFEpochSettings));
        }

        #region Constructor

        private RealtimeSettings(RealtimeSettings other) : base( other )
        {
            if( other == null )
            {
                throw new NullReferenceException( "RealtimeSettings cannot be null" );
            }

            // Reading RTCSettings here creates a default instance. Only Source, BackupSource and
            // RTCAgeLimit are copied onto it; any other member keeps its RTCSettings default.
            RTCSettings.Source = other.RTCSettings.Source;
            RTCSettings.BackupSource = other.RTCSettings.BackupSource;
            RTCSettings.RTCAgeLimit = other.RTCSettings.RTCAgeLimit;
            
            // Each optional group is cloned only when present, so the copy holds its own Clone
            // result and an absent group stays null.
            if( other.InternetSettings != null )
            {
                this.InternetSettings = other.InternetSettings.Clone();
            }

            if( other.OmniSTARSettings != null )
            {
                this.OmniSTARSettings = other.OmniSTARSettings.Clone();
            }

            if( other.SBASSettings != null )
            {
                this.SBASSettings = other.SBASSettings.Clone();
            }

            if( other.RTKRadioSettings != null )
            {
                this.RTKRadioSettings = other.RTKRadioSettings.Clone();
            }

            if( other.ITRFEpochSettings != null )
            {
                this.ITRFEpochSettings = other.ITRFEpochSettings.Clone();
            }
        }
        #endregion
    }
}
