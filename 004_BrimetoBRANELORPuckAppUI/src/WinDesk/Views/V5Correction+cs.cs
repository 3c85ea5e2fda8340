/*
 * WPF validation rules for the correction settings fields; each returns a ValidationResult that
 * carries its localized message. The host and port rules look up the correction type selected on
 * the main window's Correction data context and only check their input when it is NTRIP, so the
 * fields pass under any other type. The satellite frequency rule always checks its input, while
 * the data rate rule ignores its input and reads the data rate from the correction settings
 * workflow.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views
{
    using Catalog = Vernacular.Catalog;
    using System;
    using System.Text;
    using System.Net.NetworkInformation;


    public class UrlValidator : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// Localized once per rule instance. It is passed as error content on every result, but WPF
        /// shows it only when the result is invalid.
        /// </summary>
        private string errorMessage = Catalog.GetString("Must have valid host name or address");
        public string ErrorMessage { get { return errorMessage; } }
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureinfo)
        {
            // Short-circuits: any non-NTRIP selection is valid without checking the value. Under
            // NTRIP, Uri.CheckHostName must recognize a DNS name or an IPv4 or IPv6 address. A
            // null, empty or non-string value, or a string containing a space, gives Unknown and
            // fails.
            return new System.Windows.Controls.ValidationResult(Brimeto.BRANELOR.PuckApp.UI.WinDesk.StaticHelpers.GetSelectedCorrectionType(System.Windows.Application.Current.MainWindow.DataContext as Brimeto.BRANELOR.PuckApp.UI.Common.Views.Correction) != Brimeto.BRANELOR.PuckApp.UI.Common.Views.Correction.NTRIP || Uri.CheckHostName(value as string) != UriHostNameType.Unknown, errorMessage);
        }
    }
    public partial class PortValidator : System.Windows.Controls.ValidationRule
    {
        private string errorMessage = Catalog.GetString("Invalid port number. Should be 1 - 65,535.");
        public String ErrorMessage { get { return errorMessage; } }
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureinfo)
        {
            // Uses the same NTRIP gate as the host rule. Under NTRIP, IsValidPort decides,
            // receiving null when the value is not a string.
            return new System.Windows.Controls.ValidationResult(Brimeto.BRANELOR.PuckApp.UI.WinDesk.StaticHelpers.GetSelectedCorrectionType(System.Windows.Application.Current.MainWindow.DataContext as Brimeto.BRANELOR.PuckApp.UI.Common.Views.Correction) != Brimeto.BRANELOR.PuckApp.UI.Common.Views.Correction.NTRIP || IsValidPort(value as string), errorMessage);
        }
    }
    public class UsernameValidator : System.Windows.Controls.ValidationRule
    {
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureinfo)
        {
            // Always valid, so any username is accepted, including an empty one.
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
    public class PasswordValidator : System.Windows.Controls.ValidationRule
    {
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureinfo)
        {
            // Always valid, so any password is accepted, including an empty one.
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
    public partial class SatelliteFrequencyValidator : System.Windows.Controls.ValidationRule
    {
        private String errorMessage = Catalog.GetString("It seems that there is a problem with the frequency. Recommended that you use a frequency of 1557.48 MHz (VBS, BC-4A) or 1557.58 MHz (Texas Instruments, eDif32, BC-4N).");
        public String ErrorMessage { get { return errorMessage; } }
        public override System.Windows.Controls.ValidationResult Validate(System.Object value, System.Globalization.CultureInfo cultureInfo)
        {
            // The value is checked whatever correction type is selected.
            return new System.Windows.Controls.ValidationResult(IsValidFrequency(value as String), errorMessage);
        }
    }
    public class SatelliteDataRateValidator : System.Windows.Controls.ValidationRule
    {
        private String errorMessage = Catalog.GetString("Varies with region and Service plan: ");
        public override System.Windows.Controls.ValidationResult Validate(System.Object value, System.Globalization.CultureInfo cultureInfo)
        {
            var correctionScreenViewModel = MvvmCross.Platform.Mvx.Resolve<Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow.CorrectionSettingsWorkflow>();
            // The bound value is not used; the rule passes only when the workflow's OmniSTAR
            // settings exist and DataRate is above zero. For example, a DataRate of 0 fails, as do
            // missing settings.
            if (correctionScreenViewModel != null && correctionScreenViewModel.DataModel != null && correctionScreenViewModel.DataModel.OmniSTARSettings != null)
                return new System.Windows.Controls.ValidationResult(correctionScreenViewModel.DataModel.OmniSTARSettings.DataRate > 0, errorMessage);
            else
                return new System.Windows.Controls.ValidationResult(false, errorMessage);
        }
    }
}
