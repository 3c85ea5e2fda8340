using System;
using System.Globalization;
using log4net;
using log4net.Core;

namespace Brimeto.Logging
{
    /// <summary>
    /// The Trace level that log4net's ILog lacks, written through its ILogger at Level.Trace.
    /// </summary>
    public static class ILogTraceExtensions
    {
        extension(ILog log)
        {
            public bool IsTraceEnabled => log.Logger.IsEnabledFor(Level.Trace);

            public void Trace(object message, Exception exception = null)
            {
                log.Logger.Log(typeof(ILogTraceExtensions), Level.Trace, message, exception);
            }

            public void TraceFormat(string format, params object[] args)
            {
                log.TraceFormat(CultureInfo.InvariantCulture, format, args);
            }

            public void TraceFormat(IFormatProvider provider, string format, params object[] args)
            {
                if (log.IsTraceEnabled) log.Trace(string.Format(provider, format, args));
            }
        }
    }
}
