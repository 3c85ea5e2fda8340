using System;
using System.IO;
using System.Linq;
using Brimeto.Logging;
using log4net;
using Level = log4net.Core.Level;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Brimeto.Tests
{
	public class LoggingTests
	{
		private class LoggedThroughRollingFile { }
		private class RolledOverLimit { }

		private static RollingLineFileAppender AttachAppender(Type loggerType, string file)
		{
			var appender = new RollingLineFileAppender
			{
				File = file,
				MaximumFileSizeMB = 1,
				AppendToFile = true,
				Layout = new PatternLayout("%level %message%newline"),
			};
			appender.ActivateOptions();
			var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Log).Assembly);
			var logger = (Logger)hierarchy.GetLogger(loggerType.FullName);
			logger.Additivity = false;
			logger.Level = Level.All;
			logger.RemoveAllAppenders();
			logger.AddAppender(appender);
			hierarchy.Configured = true;
			return appender;
		}

		[Theory]
		[InlineData(false)]
		// A file named without a directory goes in the current directory.
		[InlineData(true)]
		public void LogInstanceWritesEveryLevelThroughLog4Net(bool bareFileName)
		{
			string name = Guid.NewGuid().ToString("N") + ".txt";
			string file = bareFileName ? name : Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
			var appender = AttachAppender(typeof(LoggedThroughRollingFile), file);

			ILogger log = Log.Instance(typeof(LoggedThroughRollingFile));
			log.Info("info line");
			log.TraceFormat("trace {0}", 7);
			log.ErrorFormat("error {0} {1}", "a", "b");
			appender.Close();

			string[] lines = File.ReadAllLines(file);
			if (bareFileName)
				File.Delete(file);
			Assert.Equal(new[] { "INFO info line", "TRACE trace 7", "ERROR error a b" }, lines);
		}

		[Theory]
		[InlineData('x')]
		// A character of two bytes in UTF-8: the lines trimmed away are counted in bytes.
		[InlineData('\u00e9')]
		public void RollingFileDropsOldestLinesToStayUnderLimit(char pad)
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "log.txt");
			ILogger log = Log.Instance<RolledOverLimit>();
			string padding = new string(pad, 90);
			// The second run appends to the file the first one left, as a restarted program does.
			for (int run = 0; run < 2; run++)
			{
				var appender = AttachAppender(typeof(RolledOverLimit), file);
				for (int i = run * 15000; i < 15000 + run * 3000; i++)
					log.InfoFormat("{0:D6} {1}", i, padding);
				appender.Close();
			}

			var info = new FileInfo(file);
			Assert.True(info.Length <= 1024 * 1024, $"file is {info.Length} bytes");
			string[] lines = File.ReadAllLines(file);
			Assert.StartsWith("INFO 017999 ", lines.Last());
			// Whole lines only: the oldest were cut at a line boundary.
			Assert.All(lines, l => Assert.Matches($@"^INFO \d{{6}} {pad}{{90}}$", l));
			// No line is lost between the runs: the file holds the newest lines in order, from the
			// first run's tail, without the oldest.
			int[] numbers = lines.Select(l => int.Parse(l.Substring(5, 6))).ToArray();
			Assert.Equal(Enumerable.Range(numbers[0], lines.Length), numbers);
			Assert.InRange(numbers[0], 1, 14999);
		}
	}
}
