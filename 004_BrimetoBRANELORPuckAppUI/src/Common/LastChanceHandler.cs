/*
 * Logs an unhandled-exception event as fatal, then raises UnhandledExceptionOccurred and kills the
 * current process. If an OutOfMemoryException appears anywhere in the exception chain, the logged
 * message becomes a low-memory message. A flag limits the notify-and-kill step to the first call,
 * while every call still logs.
 */
using System;
using System.Diagnostics;
using Brimeto.Logging;

namespace Brimeto.BRANELOR.PuckApp.UI.Common
{
    public class LastChanceHandler
    {
        bool _hadUnhandledException;

        public event Action UnhandledExceptionOccurred;

        public void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string uiMessage = "The application has encountered a critical error and must close.";

            var ex = e.ExceptionObject as Exception;
            if (ex == null)
            {
                Log.Instance(this).FatalFormat("Unhandled exception (that we cannot cast to Exception), killing application: {0}", e.ExceptionObject);
            }
            else
            {
                // Walks the exception and each InnerException in turn, so an exception wrapping an
                // OutOfMemoryException also gets the memory message.
                for (Exception appException = ex; appException != null; appException = appException.InnerException)
                    if (appException is OutOfMemoryException)
                    {
                        uiMessage = "Program memory is critically low and the application must close.";
                        break;
                    }

                Log.Instance(this).Fatal(uiMessage, ex);
            }

            // prevent multiple handler threads from doing this, they already logged the message.
            if (_hadUnhandledException)
            {
                return;
            }

            // The flag is set before subscribers run, so a call made during their work stops at
            // the check above.
            _hadUnhandledException = true;

            if (UnhandledExceptionOccurred != null)
            {
                UnhandledExceptionOccurred();
            }

            Process.GetCurrentProcess().Kill();
        }
    }
}
