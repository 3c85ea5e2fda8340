/*
 * Keeps an editable copy of the receiver's GNSS settings from the user settings, together with a
 * snapshot of the last loaded or saved values. Load fills both the public values and the snapshot
 * from IAppSettingsManager; it runs at construction and whenever user settings are reloaded. Save
 * writes the edited values back into the settings object and resets the snapshot. Cancel restores
 * the snapshot, and ValuesHaveChanged compares the edited values with it.
 */
using System;

using MvvmCross;
using Brimeto.Logging;
using Brimeto.GNSSDirect;
using TinyIoC;

using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core;
using Brimeto.PacificBay.Connections.Core;

using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Models
{
	public class GNSSSettingsModel
	{
		public Byte ElevationMask { get; set; }
		public Boolean EnableGLONASS { get; set; }
		public Boolean EnableGalileo { get; set; }
		public Boolean EnableBeiDou { get; set; }
		public Boolean EnableQZSS { get; set; }

		/// <summary>
		/// Snapshot values, changed only by Load and Save and read by Cancel and ValuesHaveChanged.
		/// </summary>
		private Byte OriginalElevationMask { get; set; }
		private Boolean OriginalEnableGLONASS { get; set; }
		private Boolean OriginalEnableGalileo { get; set; }
		private Boolean OriginalEnableBeiDou { get; set; }
		private Boolean OriginalEnableQZSS { get; set; }

		private IAppSettingsManager _settingsManager;

		public GNSSSettingsModel()
		{
			_settingsManager = Mvx.Resolve<IAppSettingsManager>();
			// When another user settings set is loaded, pending edits are replaced by the newly
			// loaded values.
			_settingsManager.UserSettingsLoaded += OnSettingsManagerUserSettingsLoaded;

			Load();
		}

		void OnSettingsManagerUserSettingsLoaded(string userSettingsName)
		{
			Load();
		}

		public void Save()
		{
			ReceiverSettings settings = _settingsManager.UserSettings.ReceiverConfiguration.ReceiverSettings;
			// The chained assignment also updates the snapshot, so ValuesHaveChanged is false
			// right after saving. Only the in-memory settings object is written; nothing is
			// persisted here.
			settings.ElevationMask = OriginalElevationMask = ElevationMask;
			settings.EnableGLONASS = OriginalEnableGLONASS = EnableGLONASS;
			settings.EnableGalileo = OriginalEnableGalileo = EnableGalileo;
			settings.EnableBeiDou = OriginalEnableBeiDou = EnableBeiDou;
			settings.EnableQZSS = OriginalEnableQZSS = EnableQZSS;
		}

		public void Cancel()
		{
			ElevationMask = OriginalElevationMask;
			EnableGLONASS = OriginalEnableGLONASS;
			EnableGalileo = OriginalEnableGalileo;
			EnableBeiDou = OriginalEnableBeiDou;
			EnableQZSS = OriginalEnableQZSS;
		}

		/// <summary>
		/// Example: loading mask 10 and then editing it to 15 makes this true; Cancel or Save makes
		/// it false again.
		/// </summary>
		public Boolean ValuesHaveChanged
		{
			get
			{
				return ElevationMask != OriginalElevationMask ||
					EnableGLONASS != OriginalEnableGLONASS ||
					EnableGalileo != OriginalEnableGalileo ||
					EnableBeiDou != OriginalEnableBeiDou ||
					EnableQZSS != OriginalEnableQZSS;
			}
		}

		/// <summary>
		/// Compares receiver-reported settings with the stored user settings, not with the edited
		/// values. A null receiver value matches only when the stored settings are also null.
		/// </summary>
		public Boolean CompareSettings(ReceiverSettings fromReceiver)
		{
			var settings = _settingsManager.UserSettings.ReceiverConfiguration.ReceiverSettings;

			if (fromReceiver == null)
			{
				if (settings == null)
				{
					return true;
				}

				return false;
			}

			return (fromReceiver.ElevationMask == settings.ElevationMask) &&
				   (fromReceiver.EnableGLONASS == settings.EnableGLONASS) &&
				   (fromReceiver.EnableGalileo == settings.EnableGalileo) &&
				   (fromReceiver.EnableBeiDou == settings.EnableBeiDou) &&
				   (fromReceiver.EnableQZSS == settings.EnableQZSS);
		}

		private void Load()
		{
			// Any edit that has not been saved is overwritten here.
			ReceiverSettings settings = _settingsManager.UserSettings.ReceiverConfiguration.ReceiverSettings;
			ElevationMask = OriginalElevationMask = settings.ElevationMask;
			EnableGLONASS = OriginalEnableGLONASS = settings.EnableGLONASS;
			EnableGalileo = OriginalEnableGalileo = settings.EnableGalileo;
			EnableBeiDou = OriginalEnableBeiDou = settings.EnableBeiDou;
			EnableQZSS = OriginalEnableQZSS = settings.EnableQZSS;
		}
	}
}
