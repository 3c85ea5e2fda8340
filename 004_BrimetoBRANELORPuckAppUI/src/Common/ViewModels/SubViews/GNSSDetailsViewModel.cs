/*
 * Holds the GNSS readout that a details view binds to: position, accuracies, altitude, satellite
 * counts, correction data, antenna, receiver time and RTX status. Code elsewhere pushes values
 * into the setters. Each setter stores the value and raises change notifications, both for itself
 * and for any derived text property whose output depends on it, so those bindings refresh too.
 * Labels are read from the translation catalog on every get. The only shared state is the set of
 * backing fields.
 */
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    public class GNSSDetailsViewModel : MvxViewModelEx
    {
        /// <summary>
        /// The two accuracies and the altitude start as NaN, and latitude and longitude start as
        /// null, so a view can tell these apart from a real zero before the first update arrives.
        /// </summary>
        private double _horizontalAccuracyInMetres = Double.NaN;
        private double _verticalAccuracyInMetres = Double.NaN;
        private string _positionType;
        private Double? _latitude;
        private Double? _longitude;
        private double _altitude = Double.NaN;
        private bool _altitudeIsHAE;
        private List<SatelliteBreakdown> _satellites;
        private int? _correctionAge;
        private string _correctionType;
        private string _antenna;
        private DateTime _receiverTime;
        private RTXErrorType _rtxError;
        private string _rtxErrorString;

        /// <summary>
        /// Translated once per instance. The template uses only argument {1}, the height-reference
        /// abbreviation that AltitudeLabel fills in.
        /// </summary>
        private string _altitudeFormatString = Vernacular.Catalog.GetString("Altitude ({1})", "{1} is 'HAE' (Height Above Ellipsoid) or 'MSL' (Mean Sea Level)");

        public GNSSDetailsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            // Seeds one zero-count row per satellite system in a fixed order, so the satellite
            // table has rows to show before any receiver data arrives. Assigning through the
            // property also raises its change notification.
            Satellites = new List<SatelliteBreakdown>()
            {
                new SatelliteBreakdown() { System = GNSSType.GPS, InUse = 0, Tracked = 0 },
                new SatelliteBreakdown() { System = GNSSType.SBAS, InUse = 0, Tracked = 0 },
                new SatelliteBreakdown() { System = GNSSType.GLONASS, InUse = 0, Tracked = 0 },
                new SatelliteBreakdown() { System = GNSSType.Galileo, InUse = 0, Tracked = 0 },
                new SatelliteBreakdown() { System = GNSSType.QZSS, InUse = 0, Tracked = 0 },
                new SatelliteBreakdown() { System = GNSSType.BeiDou, InUse = 0, Tracked = 0 }
            };
            // Without this, Title would stay at the empty string set in the base class.
            Title = Vernacular.Catalog.GetString("[product_name]");
        }

        // get any fixed labels
        public string HorizontalAccuracyLabel { get { return Vernacular.Catalog.GetString("Horizontal Accuracy"); } }
        public string CorrectionAgeLabel { get { return Vernacular.Catalog.GetString("Correction Age (seconds)"); } }
        public string RTXErrorLabel { get { return Vernacular.Catalog.GetString("RTX Status"); } }
        public string AltitudeLabel
        {
            get
            {
                // Altitude is passed as argument 0, but the template only reads argument 1. With
                // AltitudeIsHAE true and no translation, the result is "Altitude (HAE)"; with it
                // false, the result is "Altitude (MSL)".
                return Vernacular.Catalog.Format(
                    _altitudeFormatString,
                    Altitude,
                    AltitudeIsHAE ? Vernacular.Catalog.GetString("HAE", "Abbreviation for Height Above Ellipsoid") : Vernacular.Catalog.GetString("MSL", "Abbreviation for Mean Sea Level")
                    );
            }
        }
        public string AntennaLabel { get { return Vernacular.Catalog.GetString("Antenna"); } }
        public string ReceiverTimeLabel { get { return Vernacular.Catalog.GetString("Time"); } }
        public string CorrectionTypeLabel { get { return Vernacular.Catalog.GetString("Correction Type"); } }
        public string LatitudeLabel { get { return Vernacular.Catalog.GetString("Latitude"); } }
        public string LongitudeLabel { get { return Vernacular.Catalog.GetString("Longitude"); } }
        public string PositionTypeLabel { get { return Vernacular.Catalog.GetString("Position Type"); } }
        public string UpperCaseSatellitesLabel { get { return SatellitesLabel.ToUpper(); } }
        public string SatellitesLabel { get { return Vernacular.Catalog.GetString("Satellites by System"); } }
        public string SatellitesSystemLabel { get { return Vernacular.Catalog.GetString("Type"); } }
        public string SatellitesInUseLabel { get { return Vernacular.Catalog.GetString("In Use"); } }
        public string SatellitesTrackedLabel { get { return Vernacular.Catalog.GetString("Tracked"); } }
        public string VerticalAccuracyLabel { get { return Vernacular.Catalog.GetString("Vertical Accuracy"); } }

        // values
        public double HorizontalAccuracyInMetres {
            get { return _horizontalAccuracyInMetres; }
            set
            {
                _horizontalAccuracyInMetres = value;
                RaisePropertyChanged(() => HorizontalAccuracyInMetres);
            }
        }

        public double VerticalAccuracyInMetres
        {
            get { return _verticalAccuracyInMetres; }
            set
            {
                _verticalAccuracyInMetres = value;
                RaisePropertyChanged(() => VerticalAccuracyInMetres);
            }
        }

        public string PositionType
        {
            get { return _positionType; }
            set
            {
                _positionType = value;
                RaisePropertyChanged(() => PositionType);
                // IsPositionType3D is computed from PositionType, so it has to be re-announced
                // whenever PositionType changes.
                RaisePropertyChanged(() => IsPositionType3D);
            }
        }

        public bool IsPositionType3D
        {
            // Null gives false. Otherwise the stored text must equal the catalog translation of
            // "3D" in the current language, so callers must assign the translated text, not a
            // fixed string. CompareTo is a culture-aware comparison.
            get { return null != _positionType && 0 == _positionType.CompareTo((Vernacular.Catalog.GetString("3D"))); }
        }

        public DateTime ReceiverTime
        {
            get { return _receiverTime; }
            set
            {
                _receiverTime = value;
                RaisePropertyChanged(() => ReceiverTime);
                // ReceiverTimeString depends on ReceiverTime, so it is notified as well.
                RaisePropertyChanged(() => ReceiverTimeString);
            }
        }

        public string ReceiverTimeString
        {
            get
            {
                // new DateTime() is the default value, midnight on 1 January of year 1. A time
                // that was never set therefore shows the unknown-value symbol instead of that
                // date. Any other time uses the current culture's default format.
                return (ReceiverTime.Equals(new DateTime())) ? Utilities.VernacularSymbols.UnknownValueSymbol : ReceiverTime.ToString();
            }
        }

        public Double? Latitude
        {
            get { return _latitude; }
            set
            {
                _latitude = value;
                RaisePropertyChanged(() => Latitude);
            }
        }

        public Double? Longitude
        {
            get { return _longitude; }
            set
            {
                _longitude = value;
                RaisePropertyChanged(() => Longitude);
            }
        }

        public double Altitude
        {
            get { return _altitude; }
            set
            {
                _altitude = value;
                RaisePropertyChanged(() => Altitude);
                // AltitudeLabel passes the altitude to its formatter, so it is refreshed too.
                RaisePropertyChanged(() => AltitudeLabel);
            }
        }

        public bool AltitudeIsHAE
        {
            get { return _altitudeIsHAE; }
            set
            {
                _altitudeIsHAE = value;
                // Only the label is notified here, because the label is what shows the HAE/MSL
                // abbreviation.
                RaisePropertyChanged(() => AltitudeLabel);
            }
        }

        public List<SatelliteBreakdown> Satellites
        {
            get { return _satellites; }
            set
            {
                _satellites = value;
                RaisePropertyChanged(() => Satellites);
            }
        }

        public int? CorrectionAge
        {
            get { return _correctionAge; }
            set
            {
                int? _value = value;
                // Notifies only on a real change. Comparing two int? values treats null == null as
                // equal and null against any number as different, so setting null twice raises
                // nothing.
                bool bRaiseProperty = _value != _correctionAge;
                _correctionAge = value;
                if (bRaiseProperty)
                {
                    RaisePropertyChanged(() => CorrectionAge);

                }
            }
        }

        public string CorrectionType
        {
            get { return _correctionType; }
            set
            {
                _correctionType = value;
                RaisePropertyChanged(() => CorrectionType);
            }
        }

        public string Antenna
        {
            get { return _antenna; }
            set
            {
                _antenna = value;
                RaisePropertyChanged(() => Antenna);
            }
        }

        public RTXErrorType RTXError
        {
            get { return _rtxError; }
            set
            {
                _rtxError = value;

                // Picks the message shown for each error type. None, and any value without its own
                // case, both clear the message. Only MarineArea gets text.
                switch (_rtxError)
                {
                    case RTXErrorType.None:
                        RTXErrorString = string.Empty;
                        break;
                    case RTXErrorType.MarineArea:
                        RTXErrorString = Vernacular.Catalog.GetString("RTX subscription is for land-based applications only. Please contact Brimeto Advanced Positioning Customer Care for more information.", "Don't translate Brimeto Advanced Positioning Customer Care");
                        break;
                    default:
                        RTXErrorString = string.Empty;
                        break;
                }

                RaisePropertyChanged(() => RTXError);
                // IsRTXError is computed from RTXError, so it is notified after the message has
                // been updated.
                RaisePropertyChanged(() => IsRTXError);
            }
        }

        public bool IsRTXError
        {
            // Any value other than None counts as an error, including values that fall to the
            // default case and so have an empty message.
            get { return RTXError != RTXErrorType.None; }
        }

        public string RTXErrorString
        {
            get { return _rtxErrorString; }
            set
            {
                _rtxErrorString = value;
                RaisePropertyChanged(() => RTXErrorString);
            }
        }
    }
}
