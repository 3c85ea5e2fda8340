/*
 * Turns connection workflow statuses and failure reasons into localized user-facing strings
 * through Vernacular's Catalog. The status overload passes Failed statuses to the failure-reason
 * overload when event args are given. Both overloads fall back to a generic string for values they
 * do not list.
 */
using System;
using Vernacular;

using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using TinyIoC;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Connectivity
{
	public static class BasicWorkflowEventArgsExtensions
	{
		public static String Humanize(this BasicWorkflowEventArgs eventArgs)
		{
			return Humanize(eventArgs.Status, eventArgs);
		}
		/// <summary>
		/// Takes the status separately so callers without event args can pass null; only the Failed
		/// case reads eventArgs.
		/// </summary>
		public static String Humanize(WorkflowStatus status, BasicWorkflowEventArgs eventArgs)
		{
			switch (status)
			{

				case WorkflowStatus.Connecting:
					return Catalog.GetString("Connecting to receiver");

				case WorkflowStatus.Disconnected:
					return Catalog.GetString("Disconnected");

				case WorkflowStatus.Disconnecting:
					return Catalog.GetString("Disconnecting from receiver");

				case WorkflowStatus.Failed:
					// When event args are present they are cast to FailedWorkflowEventArgs, so a
					// Failed status is expected to carry that subtype.
					if (eventArgs != null)
						return Humanize((FailedWorkflowEventArgs) eventArgs);
					else 
					{
						return Catalog.GetString("Failed");
					}

				case WorkflowStatus.Initializing:
					return Catalog.GetString("Initializing");

				// Any status not listed above maps to Unknown.
				default:
					return Catalog.GetString("Unknown");
			}
		}

		public static String Humanize(this FailedWorkflowEventArgs eventArgs)
		{
			FailureReason reason = eventArgs.Reason;
			switch (reason)
			{
				case FailureReason.ReceiverDisconnectedBeforeConnectionCompleted:
					return Catalog.GetString("Disconnected from receiver");

				case FailureReason.GNSSFailedToConnect:
					return Catalog.GetString("Failed to connect to receiver");

				case FailureReason.UnexpectedReceiverDisconnect:
					return Catalog.GetString("Lost connection to receiver");

				case FailureReason.GNSSTimeout:
					{
						// Resolves the settings manager from the TinyIoC container to read the
						// current connection's receiver name, which is passed to Catalog.Format as
						// a format argument.
						var transientSettings = TinyIoCContainer.Current.Resolve<IAppSettingsManager>().TransientSettings;
						return Catalog.Format(Catalog.GetString("Failed to connect to receiver"), transientSettings.ConnectionInfo.Name);
					}

				case FailureReason.UnsupportedReceiver:
					return  Catalog.GetString("Receiver is not supported");

				case FailureReason.BluetoothAcquisitionFailed:
					return Catalog.GetString("Bluetooth connection failed");

				case FailureReason.SocketConnectionTimeOut:
					return Catalog.GetString("Bluetooth connection timed out");

				case FailureReason.InvalidAuthorizationToShareableAPI:
					return Catalog.GetString("Can't connect to the GNSS API Server as the authorization credentials for this application are incorrect");

				// Reasons not listed share the generic connection failure text.
				default:
					return Catalog.GetString("Failed to connect to receiver");
			}
		}
	}
}
