/*
 * Maps the receiver connection workflow status to an icon file name, and each platform subclass
 * turns that name into its own image type through ImageFromString. Connecting and Waiting share
 * one icon, Initialized and Failed each have their own, and any status not listed falls to the
 * default connect icon.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;


namespace Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters
{
    /// <summary>
    /// Provides support for displaying a Receiver Connected icon.
    /// </summary>   
    public abstract class ReceiverConnectedStateIconBaseValueConverter<T> : MvxValueConverter<WorkflowStatus, T>
    {
        /// <summary>
        /// Implemented per platform; it always receives one of the four file names chosen in
        /// Convert.
        /// </summary>
        public abstract T ImageFromString(string filename);
        protected override T Convert(WorkflowStatus value, Type targetType, object parameter, CultureInfo culture)
        {
            string receiverConnectedIconName = string.Empty;

            switch (value)
            {
                case WorkflowStatus.Connecting:
                case WorkflowStatus.Waiting:
                    receiverConnectedIconName = "receiver_connecting.png";
                    break;

                case WorkflowStatus.Initialized:
                    receiverConnectedIconName = "receiver_connected.png";
                    break;

                case WorkflowStatus.Failed:
                    receiverConnectedIconName = "receiver_error.png";
                    break;
                default:
                    receiverConnectedIconName = "receiver_connect.png";
                    break;
            }

            return ImageFromString(receiverConnectedIconName);
        }
    }
}
