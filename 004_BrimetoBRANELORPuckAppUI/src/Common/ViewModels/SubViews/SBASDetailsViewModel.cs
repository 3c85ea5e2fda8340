/*
 * Holds the SBAS correction details for a status panel. The SBAS system type, satellite ID and
 * signal strength are set from outside, and each setter raises change notifications for the raw
 * property and for every text property derived from it. SystemName and SatelliteName turn the raw
 * values into display names. The DataPoint label, data and hidden properties expose these as three
 * visible rows in a fixed order, with the fourth slot hidden. CorrectionType reuses the localized
 * Title set in the constructor.
 */
using MvvmCross.Navigation;
using System;
using System.Text;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Utilities;
using Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    public class SBASDetailsViewModel : MvxViewModelEx, IPrimarySourceStatus, ISecondarySourceStatus
    {
        /// <summary>
        /// A null type or ID means no value yet and yields empty text in the derived names.
        /// </summary>
        private double _signalStrength;
        private SBASType? _sbasSVType;
        private byte? _satelliteId;

        public SBASDetailsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            // Title is also returned by CorrectionType, so changing it here changes the correction
            // label too.
            this.Title = Vernacular.Catalog.GetString("SBAS");
        }

        public SBASType? SBASSVType
        {
            get => this._sbasSVType;
            set
            {
                this._sbasSVType = value;
                // SystemName and DataPointOneData are computed from this field and store nothing
                // themselves. Both must be announced here, or bound views keep showing the old
                // system name.
                this.RaisePropertyChanged(() => this.SBASSVType);
                this.RaisePropertyChanged(() => this.SystemName);
                this.RaisePropertyChanged(() => this.DataPointOneData);
            }
        }

        public string SystemName
        {
            get
            {
                if (!_sbasSVType.HasValue)
                {
                    return string.Empty;
                }
                
                // Each listed SBASType maps to its system abbreviation; any enum value not listed
                // shows the localized Unknown text.
                switch (_sbasSVType)
                {
                    case SBASType.EGNOS:
                        return "EGNOS";
                    case SBASType.GAGAN:
                        return "GAGAN";
                    case SBASType.MSAS:
                        return "MSAS";
                    case SBASType.QZSS:
                        return "QZSS";
                    case SBASType.SDCM:
                        return "SDCM";
                    case SBASType.WAAS:
                        return "WAAS";
                    case SBASType.AUSNZ:
                        return "AUSNZ";
                    default:
                        return Vernacular.Catalog.GetString("Unknown");
                }                                
            }
        }

        public byte? SatelliteId
        {
            get => this._satelliteId;
            set
            {
                this._satelliteId = value;
                this.RaisePropertyChanged(() => this.SatelliteId);
                // SatelliteName and DataPointTwoData derive from the ID, so they are notified
                // along with it.
                this.RaisePropertyChanged(() => this.SatelliteName);
                this.RaisePropertyChanged(() => this.DataPointTwoData);
            }
        }

        public string SatelliteName
        {
            get
            {
                if (!this._satelliteId.HasValue)
                {
                    return string.Empty;
                }
                
                // A fixed table from satellite ID to satellite name, matched on the exact byte
                // value; several IDs share one name.
                switch (this._satelliteId)
                {
                    case 120:
                        return "Inmarsat-3-F2/AOR-E";
                    case 123:
                        return "Astra 5B";
                    case 124:
                        return "ESA (Artemis)";
                    case 136:
                        return "SES-5";
                    case 127:
                        return "GSAT-8";
                    case 128:
                        return "GSAT-10";
                    case 132:
                        return "GSAT-15";
                    case 122:
                        return "Inmarsat 4F1/PAC-W";
                    case 129:
                        return "MTSAT-2";
                    case 137:
                        return "MTSAT-2";
                    case 147:
                        return "NigComSat - 1R";
                    case 183:
                        return "QZS-1";
                    case 193:
                        return "QZS-1";
                    case 184:
                        return "QZS-2";
                    case 194:
                        return "QZS-2";
                    case 196:
                        return "QZS-2";
                    case 187:
                        return "QZS-3";
                    case 189:
                        return "QZS-3";
                    case 197:
                        return "QZS-3";
                    case 199:
                        return "QZS-3";
                    case 185:
                        return "QZS-4";
                    case 195:
                        return "QZS-4";
                    case 200:
                        return "QZS-4";
                    case 140:
                        return "Luch-5A";
                    case 125:
                        return "Luch-5B";
                    case 141:
                        return "Luch-5V";
                    case 135:
                        return "Intelsat Galaxy 15 (CRW)";
                    case 138:
                        return "TeleSat Anik F1R (CRE)";
                    case 131:
                        return "Eutelsat 117W B";
                    case 133:
                        return "SES-15";
                    case 126:
                        return "Inmarsat 3F5/IND-W";
                    default:
                        // IDs outside the table still show their number; for example, 150 gives
                        // the localized form of "Unknown, PRN is 150".
                        return Vernacular.Catalog.Format(Vernacular.Catalog.GetString("Unknown, PRN is {0}", "{0} is a number"), _satelliteId);
                }             
            }
        }

        public double SignalStrength
        {
            get => this._signalStrength;
            set
            {
                this._signalStrength = value;
                this.RaisePropertyChanged(() => this.SignalStrength);
                // DataPointThreeData is built from SignalStrength, so it is notified too.
                this.RaisePropertyChanged(() => this.DataPointThreeData);
            }
        }

        public string SatelliteNameLabel => Vernacular.Catalog.GetString("Satellite Name");
        public string SignalStrengthLabel => Vernacular.Catalog.GetString("Signal Strength");
        public string SystemNameLabel => Vernacular.Catalog.GetString("System");

        public string CorrectionType => this.Title;

        /// <summary>
        /// Slots one to three mirror the system name, satellite name and signal strength with their
        /// labels, and are always visible.
        /// </summary>
        public string DataPointOneLabel => this.SystemNameLabel;
        public string DataPointOneData => this.SystemName;
        public bool DataPointOneHidden => false;

        public string DataPointTwoLabel => this.SatelliteNameLabel;
        public string DataPointTwoData => this.SatelliteName;
        public bool DataPointTwoHidden => false;

        public string DataPointThreeLabel => this.SignalStrengthLabel;
        /// <summary>
        /// A new SignalStrengthValueConverter is created on each read, and its public Convert boxes
        /// the double. Zero strength shows as an empty string; other values show the number with
        /// dBHz.
        /// </summary>
        public string DataPointThreeData => new SignalStrengthValueConverter().Convert(this.SignalStrength, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString();
        public bool DataPointThreeHidden => false;

        /// <summary>
        /// Slot four is unused here, so it has empty text and is hidden.
        /// </summary>
        public string DataPointFourLabel => string.Empty;
        public string DataPointFourData => string.Empty;
        public bool DataPointFourHidden => true;


        /// <summary>
        /// Matches the three visible slots; keep it in step if a slot is shown or hidden.
        /// </summary>
        public int DataRowCount => 3;
    }
}
