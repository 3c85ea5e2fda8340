/*
 * Holds the receiver's identity, firmware and battery text for a details view. Each setter stores
 * the value and raises a change notification for that property only. Fixed labels come from the
 * translation catalog. The constructor sets no Title, so Title keeps the empty string set in the
 * base class.
 */
using MvvmCross.Navigation;
using System;
using System.Linq.Expressions;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    public class ReceiverDetailsViewModel : MvxViewModelEx
    {
        private string _deviceId;
        private string _serialNumber;
        private string _firmwareVersion;
        private string _battery;

        public ReceiverDetailsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public string DeviceID
        {
            get { return _deviceId; }
            set
            {
                _deviceId = value;
                RaisePropertyChanged(() => DeviceID);
            }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                _serialNumber = value;
                RaisePropertyChanged(() => SerialNumber);
            }
        }

        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                _firmwareVersion = value;
                RaisePropertyChanged(() => FirmwareVersion);
            }
        }

        public string Battery
        {
            get { return _battery; }
            set
            {
                _battery = value;
                RaisePropertyChanged(() => Battery);
            }
        }

        // get any fixed labels
        public string ModelLabel { get { return Vernacular.Catalog.GetString("Model"); } }
        public string SerialNumberLabel { get { return Vernacular.Catalog.GetString("Serial Number"); } }
        public string FirmwareVersionLabel { get { return Vernacular.Catalog.GetString("Firmware Version"); } }
        public string BatteryLabel { get { return Vernacular.Catalog.GetString("Battery"); } }
    }
}
