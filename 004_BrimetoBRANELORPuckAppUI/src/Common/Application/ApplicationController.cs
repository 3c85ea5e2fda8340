/*
 * Holds app-wide state in a single instance: the constructor records itself in a static field and
 * throws if one already exists, so only the first construction succeeds. It tracks whether the app
 * is in the foreground. A flag set by StartingExternalActivity makes the next background
 * transition be ignored, and the next foreground transition clears that flag. IsOkToExit defers to
 * an optional CheckOnExit callback.
 */
using System;
using System.IO;

using MvvmCross;
using TinyIoC;

using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using System.Reflection;
using Brimeto.Logging;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Application
{
	public class ApplicationController
	{
		private static ApplicationController _instance;
		private Version _appVersion;
		private bool _appIsInForeground;
		private bool _isRunningAnExternalActivity;

		/// <summary>
		/// Optional exit check; when it is null, IsOkToExit returns true.
		/// </summary>
		public Func<bool> CheckOnExit { get; set; }
	
		public ApplicationController()
		{
			// A second construction throws, so Instance keeps referring to the first object
			// created.
			if (_instance != null)
				throw new Exception("ApplicationController instance already exists");

			_instance = this;
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			_appVersion = Assembly.GetExecutingAssembly().GetName().Version;
			Log.Instance(this).InfoFormat("GNSS Status v{0}", _appVersion);

		}

		public static ApplicationController Instance
		{
			get { return _instance; }
		}

		public Version AppVersion
		{
			get { return _appVersion; }
		}

		public Boolean AppIsInForeground
		{
			get { return _appIsInForeground; }
		}

		public static String DataFolder
		{
			get
			{
				// Builds a path under the platform's Personal folder; no directory is created
				// here.
				return Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.Personal), "PuckApp");
			}
		}

		public void StartingExternalActivity()
		{
			_isRunningAnExternalActivity = true;
		}

		public void InitApplication()
		{
			Log.Instance(this).Info("ApplicationController.InitApplication() complete.");
		}

		public void TerminateApplication()
		{
			Log.Instance(this).Info("ApplicationController.TerminateApplication() called");
		}

		public void AppIsGoingToBackground()
		{
			Log.Instance(this).Info("ApplicationController.AppIsGoingToBackground() called");
			// While an external activity is marked as running, backgrounding leaves
			// _appIsInForeground unchanged.
			if (_isRunningAnExternalActivity)
				return;
			try
			{
				Log.Instance(this).Info("Suspending...");
			}
			catch (Exception e)
			{
				Log.Instance(this).Error(e.Message);
			}
			finally
			{
				_appIsInForeground = false;
			}
		}

		public void AppIsComingToForeground()
		{
			Log.Instance(this).Info("ApplicationController.AppIsComingToForeground() called");

			// Clearing the flag here lets a later background transition be handled normally.
			_isRunningAnExternalActivity = false;
			
			// Only a change from the background logs the resume; repeated foreground calls just
			// clear the external activity flag.
			if (!_appIsInForeground)
			{
				try
				{
					Log.Instance(this).Info("Resuming...");
				}
				catch (Exception e)
				{
					Log.Instance(this).Error(e.Message, e);
				}
				finally
				{
					_appIsInForeground = true;
				}
			}
		}

		public Boolean IsOkToExit()
		{
			return CheckOnExit == null || CheckOnExit();
		}
	}
}
