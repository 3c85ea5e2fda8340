/*
 * Pairs the receiver hardware settings with the realtime correction settings so a whole
 * configuration can be compared, copied and diffed. Both halves are created lazily and refuse
 * null, so code can read them without checks. Differences reports which halves changed as flags,
 * and Equals requires both halves to match. Clone rebuilds a copy field by field through a private
 * constructor, cloning the optional realtime groups.
 */
#region Includes

using System;
using System.Globalization;

using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;

#endregion

namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// A class to keep track of all the receiver settings that can be sent to the GNSS receiver, on the RTC Engine and application variables
    /// </summary>
    public class ReceiverConfiguration : GNSSSendDataBase, IReceiverConfiguration, ICloneable, IEquatable<IReceiverConfiguration>
    {
        #region Public Properties

        /// <summary>
        /// Both backing fields stay null until their property is first read or assigned.
        /// </summary>
        private IReceiverSettings _receiverSettings;
        private  IRealtimeSettings _realtimeSettings;

        /// <summary>
        /// Settings
        /// 
        /// The actually hardware settings of the receiver
        /// </summary>
        public IReceiverSettings ReceiverSettings
        {
            get
            {
                // Reading ReceiverSettings on a fresh object creates a ReceiverSettings with its
                // defaults: PositionFrequencyType.OneHz, elevation mask 5 and all four
                // constellations enabled.
                if( _receiverSettings == null )
                {
                    _receiverSettings = new ReceiverSettings();
                }

                return _receiverSettings;
            }
            set
            {
                if( value == null )
                {
                    // Null is rejected with NullReferenceException so the getter's never-null rule
                    // holds.
                    throw new NullReferenceException( "ReceiverSettings cannot be null" );
                }

                _receiverSettings = value;
            }
        }

        /// <summary>
        /// RTCSettings
        /// 
        /// A set of realtime settings that are meaning full to the DGPS Configuration Command
        /// </summary>
        public IRealtimeSettings RealtimeSettings
        {
            get
            {
                if( _realtimeSettings == null )
                {
                    // The same lazy pattern applies: an unset value becomes a default
                    // RealtimeSettings, whose own RTCSettings is in turn created on first read.
                    _realtimeSettings = new RealtimeSettings();
                }

                return _realtimeSettings;
            }
            set
            {
                if( value == null )
                {
                    throw new NullReferenceException( "RealtimeSettings cannot be null" );
                }

                _realtimeSettings = value;
            }
        }
        #endregion
        
        #region Construcotrs

        /// <summary>
        /// Constructor
        /// 
        /// Creates a new <see cref="ReceiverConfiguration"/> with a <see cref="ReceiverSettings"/> and <see cref="RTCSettings"/> initialized to the default values.
        /// </summary>
        public ReceiverConfiguration()
        {

        }

        #endregion

        #region Public Methods

        public ReceiverConfigurationDifference Differences(IReceiverConfiguration other)
        {
            return Differences(this, other);
        }

        public static ReceiverConfigurationDifference Differences(IReceiverConfiguration first, IReceiverConfiguration second)
        {
            // A null on either side, including both null, reports All, so two nulls never come
            // back as Equal.
            if ((first == null) || (second == null))
            {
                return ReceiverConfigurationDifference.All;
            }

            // Flags accumulate with |=, starting from Equal. When only the realtime halves differ,
            // the result is Equal | RealtimeSettings; when both differ, both flags are set.
            ReceiverConfigurationDifference difference = ReceiverConfigurationDifference.Equal;

            // Static object.Equals treats two null halves as equal and otherwise dispatches to the
            // halves' own Equals overrides.
            if (!Equals(first.ReceiverSettings, second.ReceiverSettings))
            {
                difference |= ReceiverConfigurationDifference.ReceiverSettings;
            }

            if (!Equals(first.RealtimeSettings, second.RealtimeSettings))
            {
                difference |= ReceiverConfigurationDifference.RealtimeSettings;
            }

            return difference;
        }
        #endregion

        #region Operator Overloads

        public static bool operator ==(ReceiverConfiguration first, IReceiverConfiguration second)
        {
            return Equals(first, second);
        }

        public static bool operator !=(ReceiverConfiguration first, IReceiverConfiguration second)
        {
            return !(first == second);
        }

        public override bool Equals(Object other)
        {
            return Equals(other as IReceiverConfiguration);
        }

        public bool Equals(ReceiverConfiguration other)
        {
            return Equals((IReceiverConfiguration)other);
        }

        public bool Equals(IReceiverConfiguration other)
        {
            // Receiver settings are checked first and a mismatch returns early, so the realtime
            // settings are read only when the hardware halves agree.
            if (ReferenceEquals(other, null) || !Equals(this.ReceiverSettings, other.ReceiverSettings))
            {
                return false;
            }

            return Equals(RealtimeSettings, other.RealtimeSettings);
        }

        public Object Clone()
        {
            return new ReceiverConfiguration(this);
        }

        #endregion

        public override Int32 GetHashCode()
        {
            // A constant hash stays consistent with Equals however the nested settings change,
            // though every instance shares one hash bucket.
            return 0;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[ReceiverSettings: {0}, RealtimeSettings: {1}]", ReceiverSettings, RealtimeSettings);
        }

        #region Constructor

        private ReceiverConfiguration(ReceiverConfiguration other)
        {

            if( other == null )
            {
                throw new NullReferenceException( "ReceiverConfiguration cannot be null" );
            }

            // The new object has no settings yet, so each read of ReceiverSettings or
            // RealtimeSettings here creates the default, which is then overwritten field by field.
            ReceiverSettings.PositionFrequency = other.ReceiverSettings.PositionFrequency;
            ReceiverSettings.ElevationMask = other.ReceiverSettings.ElevationMask;
            
            ReceiverSettings.EnableGLONASS = other.ReceiverSettings.EnableGLONASS;
            ReceiverSettings.EnableGalileo = other.ReceiverSettings.EnableGalileo;
            ReceiverSettings.EnableBeiDou = other.ReceiverSettings.EnableBeiDou;
            ReceiverSettings.EnableQZSS = other.ReceiverSettings.EnableQZSS;

            // Four RTCSettings members are copied here, AntennaType among them; any other
            // RTCSettings member keeps the default of the new instance.
            RealtimeSettings.RTCSettings.Source = other.RealtimeSettings.RTCSettings.Source;
            RealtimeSettings.RTCSettings.BackupSource = other.RealtimeSettings.RTCSettings.BackupSource;
            RealtimeSettings.RTCSettings.RTCAgeLimit = other.RealtimeSettings.RTCSettings.RTCAgeLimit;
            RealtimeSettings.RTCSettings.AntennaType = other.RealtimeSettings.RTCSettings.AntennaType;

            // Optional realtime groups are cloned only when present; absent ones stay null on the
            // copy.
            if( other.RealtimeSettings.InternetSettings != null )
            {
                this.RealtimeSettings.InternetSettings = other.RealtimeSettings.InternetSettings.Clone();
                
            }

            if( other.RealtimeSettings.OmniSTARSettings != null )
            {
                this.RealtimeSettings.OmniSTARSettings = other.RealtimeSettings.OmniSTARSettings.Clone();
            }

            if( other.RealtimeSettings.SBASSettings != null )
            {
                this.RealtimeSettings.SBASSettings = other.RealtimeSettings.SBASSettings.Clone();
            }

            if( other.RealtimeSettings.RTKRadioSettings != null)
            {
                this.RealtimeSettings.RTKRadioSettings = other.RealtimeSettings.RTKRadioSettings.Clone();
            }
            if( other.RealtimeSettings.ITRFEpochSettings != null )
            {
                this.RealtimeSettings.ITRFEpochSettings = other.RealtimeSettings.ITRFEpochSettings.Clone();
            }
        }
        #endregion
    }
}
