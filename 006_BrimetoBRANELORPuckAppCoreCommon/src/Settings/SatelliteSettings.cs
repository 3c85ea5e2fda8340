/*
 * Holds a satellite selection: the selection method, an OmniSTAR satellite value, and a custom
 * frequency and data rate. Every property setter goes through SetProperty from SettingsBase.
 */
using System;
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class SatelliteSettings : SettingsBase
    {
        public SatelliteSettings()
        {
        }
        /// <summary>
        /// Copies through the property setters, so SetProperty runs for each of the four values. A
        /// null other throws.
        /// </summary>
        public SatelliteSettings(SatelliteSettings other)
        {
            this.SelectionMethod = other.SelectionMethod;
            this.SVID = other.SVID;
            this.CustomFrequency = other.CustomFrequency;
            this.CustomDataRate = other.CustomDataRate;
        }

        #region Member variables

        private UserSettingsValues.SatelliteSelectionMethodType selectionMethod;
        private OmniSTARSatelliteType svId;
        /// <summary>
        /// The custom values are kept as text, not numbers, so any parsing is left to the code that
        /// reads them.
        /// </summary>
        private String customFrequency;
        private String customDataRate;

        #endregion Member variables

        #region Properties

        public UserSettingsValues.SatelliteSelectionMethodType SelectionMethod
        {
            get => selectionMethod;
            set => SetProperty(ref selectionMethod, value);
        }

        public OmniSTARSatelliteType SVID
        {
            get => svId;
            set => SetProperty(ref svId, value);
        }

        public String CustomFrequency
        {
            get => customFrequency;
            set => SetProperty(ref customFrequency, value);
        }

        public String CustomDataRate
        {
            get => customDataRate;
            set => SetProperty(ref customDataRate, value);
        }

        #endregion Properties

    }
}
