/*
 * Shows the state of the RTX satellite correction link through the four-row IPrimarySourceStatus
 * layout. The four backing values are frequency, satellite name, tracking status and signal
 * strength. Each setter raises notifications for the raw property and for the DataPoint text built
 * from it. Frequency and signal strength are turned into readable text by value converters on
 * every read. Name and status are passed through unchanged.
 */
using MvvmCross.Navigation;
using System;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    public class RTXSatelliteDetailsViewModel : MvxViewModelEx, IPrimarySourceStatus, INotifyPropertyChanged
    {
        private double _signalStrength;
        private string _trackingStatus;
        private string _satelliteName;
        private uint _frequency;

        public RTXSatelliteDetailsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            // Title doubles as the CorrectionType reported through the interface.
            Title = Vernacular.Catalog.GetString("RTX");
        }

        #region ViewModelProperties

        public double SignalStrength
        {
            get { return _signalStrength; }
            set
            {
                _signalStrength = value;
                RaisePropertyChanged(() => SignalStrength);
                // Signal strength is shown in row four, so DataPointFourData is refreshed with it.
                RaisePropertyChanged(() => DataPointFourData);
            }
        }

        public string TrackingStatus
        {
            get { return _trackingStatus; }
            set
            {
                _trackingStatus = value;
                RaisePropertyChanged(() => TrackingStatus);
                RaisePropertyChanged(() => DataPointThreeData);
            }
        }

        public string SatelliteName
        {
            get { return _satelliteName; }
            set
            {
                _satelliteName = value;
                RaisePropertyChanged(() => SatelliteName);
                // The satellite name fills row two.
                RaisePropertyChanged(() => DataPointTwoData);
            }
        }

        public uint Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                RaisePropertyChanged(() => Frequency);
                // The frequency fills row one, so DataPointOneData is refreshed with it.
                RaisePropertyChanged(() => DataPointOneData);
            }
        }
        #endregion ViewModelProperties

        #region LiteralLabels

        public string SatelliteNameLabel { get { return Vernacular.Catalog.GetString("Satellite Name"); } }
        public string TrackingStatusLabel { get { return Vernacular.Catalog.GetString("Tracking Status"); } }
        public string SignalStrengthLabel { get { return Vernacular.Catalog.GetString("Signal Strength"); } }
        public string FrequencyLabel { get { return Vernacular.Catalog.GetString("Frequency"); } }
        #endregion LiteralLabels

        #region IPrimarySourceStatus

        public string CorrectionType
        {
            get { return Title; }
        }

        public string DataPointOneLabel
        {
            get { return FrequencyLabel; }
        }

        public string DataPointOneData
        {
            // The converter's result is cast straight to string. If the converter ever returned
            // another type, this cast would throw InvalidCastException.
            get { return (string)new FrequencyToHumanValueConverter().Convert(Frequency, typeof(string), null, CultureInfo.CurrentCulture); }
        }

        public bool DataPointOneHidden
        {
            get { return false; }
        }

        public string DataPointTwoLabel
        {
            get { return SatelliteNameLabel; }
        }

        public string DataPointTwoData
        {
            get { return SatelliteName; }
        }

        public bool DataPointTwoHidden
        {
            get { return false; }
        }

        public string DataPointThreeLabel
        {
            get { return TrackingStatusLabel; }
        }

        public string DataPointThreeData
        {
            get { return TrackingStatus; }
        }

        public bool DataPointThreeHidden
        {
            get { return false; }
        }

        public string DataPointFourLabel
        {
            get { return SignalStrengthLabel; }
        }

        public string DataPointFourData
        {
            // Unlike DataPointOneData, the result here is turned into a string with ToString
            // rather than cast. A new converter is created on every read.
            get { return new SignalStrengthValueConverter().Convert(SignalStrength, typeof(String), null, CultureInfo.CurrentCulture).ToString(); }
        }

        public bool DataPointFourHidden
        {
            get { return false; }
        }

        public int DataRowCount
        {
            // Matches the four DataPoint groups. None of the rows is ever hidden.
            get { return 4; }
        }
        #endregion
    }
}
