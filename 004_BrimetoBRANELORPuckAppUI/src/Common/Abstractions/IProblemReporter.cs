using System.Collections.Generic;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions
{
    /// <summary>
    /// Sends a problem report with the log files it names.
    /// </summary>
    public interface IProblemReporter
    {
        void Send(string subject, string description, IEnumerable<string> logFileAbsolutePaths);
    }
}
