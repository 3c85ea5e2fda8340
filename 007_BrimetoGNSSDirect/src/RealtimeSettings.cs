using System;

namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// This class contains the settings used to configure Rx corrections.  
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class RealtimeSettings : SettingsBase, IEquatable<RealtimeSettings>
	{
		/// <summary>
		/// The field starts non-null and the setter rejects null, so the lazy branch in the getter
		/// is a fallback only.
		/// </summary>
		private RTCSettings _rtcSettings = new RTCSettings();
		private RTCSettingsInternet _internetSettings;
		private RTCSettingsOmniSTAR _omniSTARSettings;
		private RTCSettingsSBAS _sbasSettings;
		private RTCSettingsITRFEpoch _itrfEpochSettings;

		/// <summary>
		/// The configuration parameters for RTC.
		/// </summary>
		public RTCSettings RTCSettings
		{
			get
			{
				if ( _rtcSettings == null )
				{
					var newSettings = new RTCSettings();
					// The handler is attached before the new instance is assigned, so its changes
					// are forwarded from the start.
					newSettings.PropertyChanged += RaisePropertyChanged;
					RTCSettings = newSettings;
				}

				return _rtcSettings;
			}
			set
			{
				if ( value == null )
				{
					// Null is rejected with NullReferenceException, not ArgumentNullException.
					throw new NullReferenceException();
				}
				// Goes through SetNotifyProperty so that listeners see the "RTCSettings" change.
				SetNotifyProperty( ref _rtcSettings, value, "RTCSettings" );
			}
		}

		/// <summary>
		/// The Internet RTC settings.
		/// </summary>
		public RTCSettingsInternet InternetSettings
		{
			get { return _internetSettings; }
			set { SetNotifyProperty( ref _internetSettings, value, "InternetSettings" ); }
		}

		/// <summary>
		/// The OmniSTAR Hp/XP settings.
		/// </summary>
		public RTCSettingsOmniSTAR OmniSTARSettings
		{
			get { return _omniSTARSettings; }
			set { SetNotifyProperty( ref _omniSTARSettings, value, "OmniSTARSettings" ); }
		}

		/// <summary>
		/// Configuration parameters for SBAS
		/// </summary>
		public RTCSettingsSBAS SBASSettings
		{
			get { return _sbasSettings; }
			set { SetNotifyProperty( ref _sbasSettings, value, "SBASSettings" ); }
		}

		/// <summary>
		/// Configuration parameters for ITRF Epochs
		/// </summary>
		public RTCSettingsITRFEpoch ITRFEpochSettings
		{
			get { return _itrfEpochSettings; }
			set { SetNotifyProperty( ref _itrfEpochSettings, value, "ITRFEpochSettings" ); }
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public RealtimeSettings()
		{
			// Forwards nested RTC changes as changes of this object.
			RTCSettings.PropertyChanged += RaisePropertyChanged;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="other">Another RealtimeSettings object.</param>
		/// <exception cref="System.NullReferenceException">Thrown when the provided object is null, or if it holds references to any null objects.</exception>
		public RealtimeSettings( RealtimeSettings other )
		{
			// A null source throws NullReferenceException, matching the documented exception.
			if ( other == null )
			{
				throw new NullReferenceException( "RealtimeSettings cannot be null" );
			}

			// Only Source and BackupSource are copied into the existing RTCSettings instance, not
			// the whole object.
			RTCSettings.Source = other.RTCSettings.Source;
			RTCSettings.BackupSource = other.RTCSettings.BackupSource;
			RTCSettings.PropertyChanged += RaisePropertyChanged;

			if ( other.InternetSettings != null )
			{
				if ( InternetSettings != null )
				{
					InternetSettings.PropertyChanged -= RaisePropertyChanged;
				}
				// Each optional section is cloned, subscribed and then assigned. A section that is
				// null in the source stays null here.
				var newSettings = other.InternetSettings.Clone();
				newSettings.PropertyChanged += RaisePropertyChanged;
				InternetSettings = newSettings;
			}

			if ( other.OmniSTARSettings != null )
			{
				if ( OmniSTARSettings != null )
				{
					OmniSTARSettings.PropertyChanged -= RaisePropertyChanged;
				}
				var newSettings = other.OmniSTARSettings.Clone();
				newSettings.PropertyChanged += RaisePropertyChanged;
				OmniSTARSettings = newSettings;
			}

			if ( other.SBASSettings != null )
			{
				if ( SBASSettings != null )
				{
					SBASSettings.PropertyChanged -= RaisePropertyChanged;
				}
				var newSettings = other.SBASSettings.Clone();
				newSettings.PropertyChanged += RaisePropertyChanged;
				SBASSettings = newSettings;
			}

			if ( other.ITRFEpochSettings != null )
			{
				if ( ITRFEpochSettings != null )
				{
					ITRFEpochSettings.PropertyChanged -= RaisePropertyChanged;
				}
				var newSettings = other.ITRFEpochSettings.Clone();
				newSettings.PropertyChanged += RaisePropertyChanged;
				ITRFEpochSettings = newSettings;
			}
		}

		/// <summary>
		/// Creates a copy of the current object.
		/// </summary>
		/// <returns>A copy of the current object.</returns>
		public RealtimeSettings Clone()
		{
			return new RealtimeSettings( this );
		}

		/// <summary>
		/// Determines if two RealtimeSettings objects are equal.
		/// </summary>
		/// <param name="lhs">RealtimeSettings object.</param>
		/// <param name="rhs">RealtimeSettings object.</param>
		/// <returns>True if the objects are equal; otherwise false.</returns>
		public static bool operator ==( RealtimeSettings lhs, RealtimeSettings rhs )
		{
			return object.Equals( lhs, rhs );
		}

		/// <summary>
		/// Determines if two RealtimeSettings objects are not equal.
		/// </summary>
		/// <param name="lhs">RealtimeSettings object.</param>
		/// <param name="rhs">RealtimeSettings object.</param>
		/// <returns>True if the objects are not equal; otherwise false.</returns>
		public static bool operator !=( RealtimeSettings lhs, RealtimeSettings rhs )
		{
			return !( lhs == rhs );
		}

		/// <summary>
		/// Serves as a hash function for a given RealtimeSettings object.
		/// </summary>
		/// <returns>A hash code for the RealtimeSettings object.</returns>
		public override int GetHashCode()
		{
			// A constant hash stays consistent with Equals on mutable members, at the cost of
			// every instance landing in one hash bucket.
			return 0;
		}

		/// <summary>
		/// Determines if the current object is equal to the object parameter.
		/// </summary>
		/// <param name="other">The RealtimeSettings to compare with the current object.</param>
		/// <returns>True if the specified object is equal to the current object; otherwise, false.</returns>
		public bool Equals( RealtimeSettings other )
		{
			// There is no same-reference shortcut, so every section is compared even for the same
			// object.
			if ( (object)other == null )
			{
				return false;
			}

			// Each section is compared with object.Equals, so two null sections count as equal.
			return ( object.Equals( RTCSettings, other.RTCSettings ) ) && ( object.Equals( InternetSettings, other.InternetSettings ) ) && ( object.Equals( OmniSTARSettings, other.OmniSTARSettings ) ) && ( object.Equals( SBASSettings, other.SBASSettings ) ) && ( object.Equals( ITRFEpochSettings, other.ITRFEpochSettings ) );
		}

		/// <summary>
		/// Determines if the current object is equal to the object parameter.
		/// </summary>
		/// <param name="obj">An object.</param>
		/// <returns>True if the specified object is equal to the current object; otherwise, false.</returns>
		public override bool Equals( object obj )
		{
			return Equals( obj as RealtimeSettings );
		}
	}
}
