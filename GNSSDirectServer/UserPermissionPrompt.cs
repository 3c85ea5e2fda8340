using System;
using System.Diagnostics;
using System.Threading;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.Policies;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

namespace Brimeto.GNSSDirectServer
{
	/// <summary>
	/// Asks the user about a receiver change that needs permission, through the permission helper
	/// (003, wpfSpecialAppInvoker): creates the allow and deny named events, starts the helper with
	/// <c>m &lt;app&gt; &lt;receiver&gt; &lt;allow&gt; &lt;deny&gt; &lt;i|off|r|n|nc&gt;</c> for an operation or
	/// <c>f &lt;app&gt; &lt;receiver&gt; &lt;allow&gt; &lt;deny&gt; &lt;affected app&gt;...</c> for a
	/// configuration change, and when the helper has ended allows the request if the allow event was
	/// set, else denies it. Named events and the helper are Windows-only: where the events can't be
	/// made the request is left alone, and the service's own timeout denies it.
	/// </summary>
	internal sealed class UserPermissionPrompt
	{
		private readonly GNSSEngineManager _manager;
		private readonly string _helperPath;

		public UserPermissionPrompt(GNSSEngineManager manager, string helperPath)
		{
			_manager = manager;
			_helperPath = helperPath;
		}

		/// <summary>
		/// The request is raised under its policy's lock, so the user is asked on another thread.
		/// </summary>
		public void Ask(Guid requestId)
		{
			ThreadPool.QueueUserWorkItem(state => AskUser(requestId));
		}

		private void AskUser(Guid requestId)
		{
			Guid allowId = Guid.NewGuid();
			Guid denyId = Guid.NewGuid();
			EventWaitHandle allow = null;
			EventWaitHandle deny = null;
			Action<bool> answer = null;
			bool allowed = false;
			try
			{
				allow = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\" + allowId);
				deny = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\" + denyId);

				// Fetching a request stops the service's timeout on it, so it is fetched only once the
				// events exist; from then on it is answered here.
				var start = new ProcessStartInfo(_helperPath);
				var operation = _manager.GetUserOperationRequest(requestId);
				if (operation != null)
				{
					answer = Answer(operation);
					AddArguments(start, "m", operation.Second, allowId, denyId);
					start.ArgumentList.Add(OperationArgument(operation.Second));
				}
				else
				{
					var configuration = _manager.GetUserConfigurationRequest(requestId);
					if (configuration == null)
						return;
					answer = Answer(configuration);
					AddArguments(start, "f", configuration.Second, allowId, denyId);
					foreach (IGNSSEngineClient client in configuration.Second.AffectedApplications.Keys)
						start.ArgumentList.Add(client.AuthorizationInfo.AppName);
				}

				using (Process helper = Process.Start(start))
					helper.WaitForExit();
				allowed = allow.WaitOne(0);
			}
			catch (Exception ex)
			{
				Log.Instance(this).WarnFormat("User permission for request {0} not asked ({1}: {2})", requestId, ex.GetType().Name, ex.Message);
			}
			finally
			{
				answer?.Invoke(allowed);
				allow?.Dispose();
				deny?.Dispose();
			}
		}

		private static Action<bool> Answer<T>(Pair<IPolicy<T>, ReceiverChangeRequest<T>> request)
		{
			return allowed =>
			{
				if (allowed)
					request.First.Allow(request.Second);
				else
					request.First.Deny(request.Second);
			};
		}

		private static void AddArguments<T>(ProcessStartInfo start, string kind, ReceiverChangeRequest<T> request, Guid allowId, Guid denyId)
		{
			start.ArgumentList.Add(kind);
			start.ArgumentList.Add(request.Requestor);
			start.ArgumentList.Add(request.Receiver ?? string.Empty);
			start.ArgumentList.Add(allowId.ToString());
			start.ArgumentList.Add(denyId.ToString());
		}

		private static string OperationArgument(ReceiverChangeRequest<IReceiverOperation> request)
		{
			switch (request.Target.Operation)
			{
				case ReceiverOperationType.InstallOption:
					return "i";
				case ReceiverOperationType.PowerDown:
					return "off";
				case ReceiverOperationType.Reset:
					return "r";
				case ReceiverOperationType.NMEAOutputApplied:
					// NMEA output to the port the receiver is connected by takes that port over.
					return request.Target.Affects(request.ConnectedPort) ? "nc" : "n";
				default:
					throw new ArgumentOutOfRangeException(nameof(request), request.Target.Operation, "No helper dialog for this operation");
			}
		}
	}
}
