using System;
using System.IO;
using System.Threading;
using Brimeto.Logging;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;

namespace Brimeto.GNSSDirectServer
{
	/// <summary>
	/// The GNSS Direct service's start:
	/// <c>GNSSDirectServer [--data &lt;folder&gt;] [--helper &lt;wpfSpecialAppInvoker.exe&gt;]</c>.
	/// Logs to the console and to GNSSDirectServer.log in the data folder (by default the user's
	/// local data folder's GNSSDirect), starts the service, prints where it listens and runs until
	/// Ctrl+C or the end of its input.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			string dataFolder = Option(args, "--data") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GNSSDirect");
			string helperPath = Option(args, "--helper") ?? Path.Combine(AppContext.BaseDirectory, "wpfSpecialAppInvoker.exe");
			Directory.CreateDirectory(dataFolder);
			ILoggerRepository repository = LogManager.GetRepository(typeof(Log).Assembly);
			ConfigureLogging(repository, Path.Combine(dataFolder, "GNSSDirectServer.log"));

			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			using (var service = new GNSSDirectService(dataFolder, helperPath, Console.Out))
			{
				service.Start();
				Console.WriteLine("GNSS Direct service running, data folder {0}; Ctrl+C or end of input stops it.", dataFolder);
				var input = new Thread(() =>
				{
					while (Console.In.ReadLine() != null)
					{
					}
					stop.Set();
				});
				input.IsBackground = true;
				input.Start();
				stop.Wait();
				Console.WriteLine("GNSS Direct service stopping.");
			}
			repository.Shutdown();
		}

		private static string Option(string[] args, string name)
		{
			int index = Array.IndexOf(args, name);
			return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
		}

		private static void ConfigureLogging(ILoggerRepository repository, string logFile)
		{
			var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
			var file = new RollingLineFileAppender { File = logFile, AppendToFile = true, Layout = layout };
			file.ActivateOptions();
			var console = new ConsoleAppender { Layout = layout, Threshold = Level.Info };
			console.ActivateOptions();
			BasicConfigurator.Configure(repository, file, console);
		}
	}
}
