/*
 * Reports problems on Windows by showing the log file locations in an alert; subject and
 * description are ignored.
 */
using System.Collections.Generic;
using Brimeto.BRANELOR.PuckApp.UI.Common;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Alerts;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk
{

    public class ProblemReporter : IProblemReporter
    {
        private readonly IAlertService _alert;

        public ProblemReporter(IAlertService alert)
        {
            _alert = alert;
        }

        /// <summary>
        /// Paths are joined with single spaces.
        /// </summary>
        public void Send(string subject, string description, IEnumerable<string> logFileAbsolutePaths)
        {
            //no email on windows, just show the location of logs to the user
            _alert.Show("logs", $"logs located in {string.Join(" ", logFileAbsolutePaths)}");
        }
    }
}
