/*
 * Shows the state of an internet correction source through the four-row IPrimarySourceStatus
 * layout. The four backing values are server type, connected time, bytes received and last error.
 * Each setter writes a trace log entry with the old and new values before storing. It then raises
 * notifications for the raw property and for the DataPoint text built from it. Each DataPoint
 * label and data pair wraps one raw value, converting the time and byte count to readable text on
 * every read.
 */
using MvvmCross.Navigation;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    public class InternetDetailsViewModel : MvxViewModelEx, IPrimarySourceStatus, INotifyPropertyChanged
    {
        public InternetDetailsViewModel(IMvxNavigationService navigationService) : base(navigationService) {
            // The constructor sets Title, which also serves as the CorrectionType reported through
            // the interface.
            Title = Vernacular.Catalog.GetString("Internet");
        }
        private string _serverType;
        private long _bytesReceived;
        private TimeSpan _timeConnected;
        private string _lastError;

        public string ServerType
        {
            get { return _serverType; }
            set
            {
                // The log call runs before the assignment so that it can still read the old value.
                Log.Instance(this).TraceFormat("ServerType being set from: {0}, to: {1}", _serverType, value);
                _serverType = value;
                RaisePropertyChanged(() => ServerType);
                // ServerType appears through DataPointOneData, so that binding is refreshed as
                // well.
                RaisePropertyChanged(() => DataPointOneData);
            }
        }

        public long BytesReceived
        {
            get { return _bytesReceived; }
            set
            {
                Log.Instance(this).TraceFormat("BytesReceived being set from: {0}, to: {1}", _bytesReceived, value);
                _bytesReceived = value;
                RaisePropertyChanged(() => BytesReceived);
                // DataPointThreeData holds the formatted byte count, so it has to be re-read when
                // the count changes.
                RaisePropertyChanged(() => DataPointThreeData);
            }
        }

        public TimeSpan TimeConnected
        {
            get { return _timeConnected; }
            set
            {
                Log.Instance(this).TraceFormat("TimeConnected being set from: {0}, to: {1}", _timeConnected, value);
                _timeConnected = value;
                RaisePropertyChanged(() => TimeConnected);
                // DataPointTwoData holds the readable form of this duration and is refreshed with
                // it.
                RaisePropertyChanged(() => DataPointTwoData);
            }
        }

        public string LastError
        {
            get { return _lastError; }
            set
            {
                Log.Instance(this).TraceFormat("LastError being set from: {0}, to: {1}", _lastError, value);
                _lastError = value;
                RaisePropertyChanged(() => LastError);
                RaisePropertyChanged(() => IsLastError);
                // LastError drives three bindings: the raw text, the IsLastError flag and
                // DataPointFourData.
                RaisePropertyChanged(() => DataPointFourData);
            }
        }

        public bool IsLastError
        {
            // Both null and the empty string count as "no error".
            get { return !String.IsNullOrEmpty(_lastError); }
        }

        #region Labels
        public string BytesReceivedLabel { get { return Vernacular.Catalog.GetString("Bytes Received"); } }
        public string ServerTypeLabel { get { return Vernacular.Catalog.GetString("Server Type"); } }
        public string TimeConnectedLabel { get { return Vernacular.Catalog.GetString("Time Connected"); } }
        public string LastErrorLabel { get { return Vernacular.Catalog.GetString("Error"); } }
        #endregion

        #region IPrimarySourceStatus

        public string CorrectionType
        {
            get { return Title; }
        }

        public string DataPointOneLabel
        {
            get { return ServerTypeLabel; }
        }

        public string DataPointOneData
        {
            get { return ServerType; }
        }

        public bool DataPointOneHidden
        {
            get { return false; }
        }

        public string DataPointTwoLabel
        {
            get { return TimeConnectedLabel; }
        }

        public string DataPointTwoData
        {
            // A new converter is created on every read. The result is formatted with the current
            // culture and then turned into a string.
            get { return new TimeSpanToHumanValueConverter().Convert(TimeConnected, typeof(String), null, CultureInfo.CurrentCulture).ToString(); }
        }

        public bool DataPointTwoHidden
        {
            get { return false; }
        }

        public string DataPointThreeLabel
        {
            get { return BytesReceivedLabel; }
        }

        public string DataPointThreeData
        {
            // Converts the raw byte count to readable text in the same way as DataPointTwoData,
            // again with a new converter on every read.
            get { return new BytesToHumanValueConverter().Convert(BytesReceived, typeof(String), null, CultureInfo.CurrentCulture).ToString(); }
        }

        public bool DataPointThreeHidden
        {
            get { return false; }
        }

        public string DataPointFourLabel
        {
            get { return LastErrorLabel; }
        }

        public string DataPointFourData
        {
            // Passed through unchanged, so this can be null while no error has been set.
            get { return LastError; }
        }

        public bool DataPointFourHidden
        {
            get { return false; }
        }

        public int DataRowCount
        {
            // Matches the four DataPoint groups above. None of the four is ever hidden.
            get { return 4; }
        }
        #endregion
    }
}
