using System;
using System.Reflection;

namespace Brimeto.Logging
{
    /// <summary>
    /// Sends every message to two sinks: the Android system log, tagged with the calling assembly's
    /// name, and the log4net logger held by the base class.
    /// </summary>
    public class Log4NetLogger : Log4NetLoggerBase, ILogger
    {
        #region Construct
        public Log4NetLogger(Type type) : base(type)
        { }
        public Log4NetLogger(string type) : base(type)
        { }
        #endregion



        /// <summary>
        /// Used to check if Debug level messages will be handled by anything.
        /// One can only assume true if this returns true.
        /// </summary>
        public bool IsDebugEnabled
        {
            get
            {
                // Each Is*Enabled property reports only the log4net level. The methods below use
                // it to skip both sinks, so a disabled level also writes nothing to the Android
                // log.
                return Logger.IsDebugEnabled;
            }
        }

        /// <summary>
        /// Checking is Error level enabled
        /// </summary>
        public bool IsErrorEnabled
        {
            get
            {
                return Logger.IsErrorEnabled;
            }
        }

        /// <summary>
        /// Used to check if Fatal level messages will be handled by anything.
        /// One can only assume true if this returns true.
        /// </summary>
        public bool IsFatalEnabled
        {
            get
            {
                return Logger.IsFatalEnabled;
            }
        }

        /// <summary>
        /// Used to check if Info level messages will be handled by anything.
        /// One can only assume true if this returns true.
        /// </summary>
        public bool IsInfoEnabled
        {
            get
            {
                return Logger.IsInfoEnabled;
            }
        }

        /// <summary>
        /// Used to check if Warn level messages will be handled by anything.
        /// One can only assume true if this returns true.
        /// </summary>
        public bool IsWarnEnabled
        {
            get
            {
                return Logger.IsWarnEnabled;
            }
        }

        /// <summary>
        /// Used to check if Trace level messages will be handled by anything.
        /// One can only assume true if this returns true.
        /// </summary>
        public bool IsTraceEnabled
        {
            get
            {
                return Logger.IsTraceEnabled;
            }
        }

        /// <summary>
        /// Logs at Android Debug level and also the real log level.
        /// Takes an object parameter to allow the handling of complex objects.
        /// You should purge all debug logging before your production release.
        /// </summary>
        /// <param name="message"> The object to be logged</param>
        /// <param name="exception">An exception to be logged along with the debug.</param>
        public new void Debug(object message, Exception exception)
        {
            // This returns before either sink is touched. A disabled level therefore costs one
            // property read, and nothing reaches the Android log either.
            if (!IsDebugEnabled) return;

			// The Android line carries only the message and the exception's Message text. log4net
			// receives the whole exception object.
#if __ANDROID__
			Android.Util.Log.Debug(Assembly.GetCallingAssembly().GetName().Name, "{0}: {1}", message, exception.Message);
#endif
            Logger.Debug(message, exception);
        }

        /// <summary>
        /// Logs at Android Debug level and also the real log level.
        /// Takes an object parameter to allow the handling of complex objects.
        /// You should purge all debug logging before your production release.
        /// </summary>
        /// <param name="message"> The object to be logged</param>
        public new void Debug(object message)
        {
            if (!IsDebugEnabled) return;


			// Convert.ToString turns a non-string message into the text the Android log needs.
			// log4net receives the original object.
#if __ANDROID__
			Android.Util.Log.Debug(Assembly.GetCallingAssembly().GetName().Name, Convert.ToString(message));
#endif
            Logger.Debug(message);
        }

        /// <summary>
		/// <see cref="ILog.Debug(IFormatProvider,string,object[])"/> that takes an IFormatProvider as the first argument.
        /// </summary>
		public new void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (!IsDebugEnabled) return;

			// The Android log is always written before log4net for the same call, so the system
			// log shows the entry first.
#if __ANDROID__
			Android.Util.Log.Debug(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.DebugFormat(provider, format, args);
        }

        /// <summary>
        /// <see cref="ILog.DebugFormat(string,object,object,object)"/> that takes 3 objects as args.
        /// </summary>
        public new void DebugFormat(string format, object arg0, object arg1, object arg2)
        {
            if (!IsDebugEnabled) return;

#if __ANDROID__
			Android.Util.Log.Debug(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1, arg2);
#endif
            Logger.DebugFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// <see cref="ILog.DebugFormat(string,object,object)"/> that takes 2 objects as args.
        /// </summary>
        public new void DebugFormat(string format, object arg0, object arg1)
        {
            if (!IsDebugEnabled) return;

#if __ANDROID__
			Android.Util.Log.Debug(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1);
#endif
            Logger.DebugFormat(format, arg0, arg1);
        }

        /// <summary>
        /// <see cref="ILog.DebugFormat(string,object)"/> that takes 1 object as an arg.
        /// </summary>
        public new void DebugFormat(string format, object arg0)
        {
            if (!IsDebugEnabled) return;

#if __ANDROID__
			Android.Util.Log.Debug(Assembly.GetCallingAssembly().GetName().Name, format, arg0);
#endif
            Logger.DebugFormat(format, arg0);
        }

        /// <summary>
        /// <see cref="ILog.DebugFormat(string,object[])"/> that takes a variable amount of objects as an arg.
        /// </summary>
        public new void DebugFormat(string format, params object[] args)
        {
            if (!IsDebugEnabled) return;

#if __ANDROID__
			Android.Util.Log.Debug(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.DebugFormat(format, args);
        }

        /// <summary>
        /// <see cref="ILog.Error(object,Exception)"/>
        /// </summary>
        public new void Error(object message, Exception exception)
        {
            if (!IsErrorEnabled) return;

			// Error maps to the Android Error priority. The tag comes from GetCallingAssembly, so
			// it names the assembly that called this method.
#if __ANDROID__
			Android.Util.Log.Error(Assembly.GetCallingAssembly().GetName().Name, "{0}: {1}", message, exception.Message);
#endif
            Logger.Error(message, exception);
        }

        /// <summary>
        /// <see cref="ILog.Error(object)"/>
        /// </summary>
        public new void Error(object message)
        {
            if (!IsErrorEnabled) return;

#if __ANDROID__
			Android.Util.Log.Error(Assembly.GetCallingAssembly().GetName().Name, Convert.ToString(message));
#endif
            Logger.Error(message);
        }

        /// <summary>
		/// <see cref="ILog.Error(IFormatProvider,string,object[])"/> that takes an IFormatProvider as the first argument.
        /// </summary>
		public new void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (!IsErrorEnabled) return;

#if __ANDROID__
			Android.Util.Log.Error(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.ErrorFormat(provider, format, args);
        }

        /// <summary>
        /// <see cref="ILog.ErrorFormat(string,object,object,object)"/> that takes 3 objects as args.
        /// </summary>
        public new void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            if (!IsErrorEnabled) return;

#if __ANDROID__
			Android.Util.Log.Error(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1, arg2);
#endif
            Logger.ErrorFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// <see cref="ILog.ErrorFormat(string,object,object)"/> that takes 2 objects as args.
        /// </summary>
        public new void ErrorFormat(string format, object arg0, object arg1)
        {
            if (!IsErrorEnabled) return;

#if __ANDROID__
			Android.Util.Log.Error(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1);
#endif
            Logger.ErrorFormat(format, arg0, arg1);
        }

        /// <summary>
        /// <see cref="ILog.ErrorFormat(string,object)"/> that takes 1 object as an arg.
        /// </summary>
        public new void ErrorFormat(string format, object arg0)
        {
            if (!IsErrorEnabled) return;

#if __ANDROID__
			Android.Util.Log.Error(Assembly.GetCallingAssembly().GetName().Name, format, arg0);
#endif
            Logger.ErrorFormat(format, arg0);
        }

        /// <summary>
        /// <see cref="ILog.ErrorFormat(string,object[])"/> that takes a variable amount of objects as an arg.
        /// </summary>
        public new void ErrorFormat(string format, params object[] args)
        {
            if (!IsErrorEnabled) return;

#if __ANDROID__
			Android.Util.Log.Error(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.ErrorFormat(format, args);
        }

        /// <summary>
        /// <see cref="ILog.Fatal(object,Exception)"/>
        /// </summary>
        public new void Fatal(object message, Exception exception)
        {
            if (!IsFatalEnabled) return;

			// Fatal has no Android level of its own, so it is written with Wtf.
#if __ANDROID__
			Android.Util.Log.Wtf(Assembly.GetCallingAssembly().GetName().Name, "{0}: {1}", message, exception.Message);
#endif
            Logger.Fatal(message, exception);
        }

        /// <summary>
        /// <see cref="ILog.Fatal(object)"/>
        /// </summary>
        public new void Fatal(object message)
        {
            if (!IsFatalEnabled) return;

			// Fatal maps to Wtf in every overload, and log4net still receives Fatal.
#if __ANDROID__
			Android.Util.Log.Wtf(Assembly.GetCallingAssembly().GetName().Name, Convert.ToString(message));
#endif
            Logger.Fatal(message);
        }

        /// <summary>
		/// <see cref="ILog.Fatal(IFormatProvider,string,object[])"/> that takes an IFormatProvider as the first argument.
        /// </summary>
		public new void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (!IsFatalEnabled) return;

#if __ANDROID__
			Android.Util.Log.Wtf(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.FatalFormat(provider, format, args);
        }

        /// <summary>
        /// <see cref="ILog.FatalFormat(string,object,object,object)"/> that takes 3 objects as args.
        /// </summary>
        public new void FatalFormat(string format, object arg0, object arg1, object arg2)
        {
            if (!IsFatalEnabled) return;

#if __ANDROID__
			Android.Util.Log.Wtf(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1, arg2);
#endif
            Logger.FatalFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// <see cref="ILog.FatalFormat(string,object,object)"/> that takes 2 objects as args.
        /// </summary>
        public new void FatalFormat(string format, object arg0, object arg1)
        {
            if (!IsFatalEnabled) return;

#if __ANDROID__
			Android.Util.Log.Wtf(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1);
#endif
            Logger.FatalFormat(format, arg0, arg1);
        }

        /// <summary>
        /// <see cref="ILog.FatalFormat(string,object)"/> that takes 1 object as an arg.
        /// </summary>
        public new void FatalFormat(string format, object arg0)
        {
            if (!IsFatalEnabled) return;

#if __ANDROID__
			Android.Util.Log.Wtf(Assembly.GetCallingAssembly().GetName().Name, format, arg0);
#endif
            Logger.FatalFormat(format, arg0);
        }

        /// <summary>
        /// <see cref="ILog.FatalFormat(string,object[])"/> that takes a variable amount of objects as an arg.
        /// </summary>
        public new void FatalFormat(string format, params object[] args)
        {
            if (!IsFatalEnabled) return;

#if __ANDROID__
			Android.Util.Log.Wtf(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.FatalFormat(format, args);
        }

        /// <summary>
        /// <see cref="ILog.Info(object,Exception)"/>
        /// </summary>
        public new void Info(object message, Exception exception)
        {
            if (!IsInfoEnabled) return;

			// Info maps to the Android Info priority. The text is the message followed by the
			// exception's Message text.
#if __ANDROID__
			Android.Util.Log.Info(Assembly.GetCallingAssembly().GetName().Name, "{0}: {1}", message, exception.Message);
#endif
            Logger.Info(message, exception);
        }

        /// <summary>
        /// <see cref="ILog.Info(object)"/>
        /// </summary>
        public new void Info(object message)
        {
            if (!IsInfoEnabled) return;

#if __ANDROID__
			Android.Util.Log.Info(Assembly.GetCallingAssembly().GetName().Name, Convert.ToString(message));
#endif
            Logger.Info(message);
        }

        /// <summary>
		/// <see cref="ILog.Info(IFormatProvider,string,object[])"/> that takes an IFormatProvider as the first argument.
        /// </summary>
		public new void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (!IsInfoEnabled) return;

#if __ANDROID__
			Android.Util.Log.Info(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.InfoFormat(provider, format, args);
        }

        /// <summary>
        /// <see cref="ILog.InfoFormat(string,object,object,object)"/> that takes 3 objects as args.
        /// </summary>
        public new void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            if (!IsInfoEnabled) return;

#if __ANDROID__
			Android.Util.Log.Info(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1, arg2);
#endif
            Logger.InfoFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// <see cref="ILog.InfoFormat(string,object,object)"/> that takes 2 objects as args.
        /// </summary>
        public new void InfoFormat(string format, object arg0, object arg1)
        {
            if (!IsInfoEnabled) return;

#if __ANDROID__
			Android.Util.Log.Info(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1);
#endif
            Logger.InfoFormat(format, arg0, arg1);
        }

        /// <summary>
        /// <see cref="ILog.InfoFormat(string,object)"/> that takes 1 object as an arg.
        /// </summary>
        public new void InfoFormat(string format, object arg0)
        {
            if (!IsInfoEnabled) return;

#if __ANDROID__
			Android.Util.Log.Info(Assembly.GetCallingAssembly().GetName().Name, format, arg0);
#endif
            Logger.InfoFormat(format, arg0);
        }

        /// <summary>
        /// <see cref="ILog.InfoFormat(string,object[])"/> that takes a variable amount of objects as an arg.
        /// </summary>
        public new void InfoFormat(string format, params object[] args)
        {
            if (!IsInfoEnabled) return;

#if __ANDROID__
			Android.Util.Log.Info(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.InfoFormat(format, args);
        }

        /// <summary>
        /// <see cref="ILog.Warn(object,Exception)"/>
        /// </summary>
        public new void Warn(object message, Exception exception)
        {
            if (!IsWarnEnabled) return;

			// Warn maps to the Android Warn priority. The pattern and order match the other
			// levels: Android first, then log4net.
#if __ANDROID__
			Android.Util.Log.Warn(Assembly.GetCallingAssembly().GetName().Name, "{0}: {1}", message, exception.Message);
#endif
            Logger.Warn(message, exception);
        }

        /// <summary>
        /// <see cref="ILog.Warn(object)"/>
        /// </summary>
        public new void Warn(object message)
        {
            if (!IsWarnEnabled) return;

#if __ANDROID__
			Android.Util.Log.Warn(Assembly.GetCallingAssembly().GetName().Name, Convert.ToString(message));
#endif
            Logger.Warn(message);
        }

        /// <summary>
		/// <see cref="ILog.Warn(IFormatProvider,string,object[])"/> that takes an IFormatProvider as the first argument.
        /// </summary>
		public new void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (!IsWarnEnabled) return;

#if __ANDROID__
			Android.Util.Log.Warn(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.WarnFormat(provider, format, args);
        }

        /// <summary>
        /// <see cref="ILog.WarnFormat(string,object,object,object)"/> that takes 3 objects as args.
        /// </summary>
        public new void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            if (!IsWarnEnabled) return;

#if __ANDROID__
			Android.Util.Log.Warn(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1, arg2);
#endif
            Logger.WarnFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// <see cref="ILog.WarnFormat(string,object,object)"/> that takes 2 objects as args.
        /// </summary>
        public new void WarnFormat(string format, object arg0, object arg1)
        {
            if (!IsWarnEnabled) return;

#if __ANDROID__
			Android.Util.Log.Warn(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1);
#endif
            Logger.WarnFormat(format, arg0, arg1);
        }

        /// <summary>
        /// <see cref="ILog.WarnFormat(string,object)"/> that takes 1 object as an arg.
        /// </summary>
        public new void WarnFormat(string format, object arg0)
        {
            if (!IsWarnEnabled) return;

#if __ANDROID__
			Android.Util.Log.Warn(Assembly.GetCallingAssembly().GetName().Name, format, arg0);
#endif
            Logger.WarnFormat(format, arg0);
        }

        /// <summary>
        /// <see cref="ILog.WarnFormat(string,object[])"/> that takes a variable amount of objects as an arg.
        /// </summary>
        public new void WarnFormat(string format, params object[] args)
        {
            if (!IsWarnEnabled) return;

#if __ANDROID__
			Android.Util.Log.Warn(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.WarnFormat(format, args);
        }

        /// <summary>
        /// <see cref="ILog.Trace(object,Exception)"/>
        /// </summary>
        public new void Trace(object message, Exception exception)
        {
            if (!IsTraceEnabled) return;

			// Trace has no Android level of its own, so it is written with Verbose.
#if __ANDROID__
			Android.Util.Log.Verbose(Assembly.GetCallingAssembly().GetName().Name, "{0}: {1}", message, exception.Message);
#endif
            Logger.Trace(message, exception);
        }

        /// <summary>
        /// <see cref="ILog.Trace(object)"/>
        /// </summary>
        public new void Trace(object message)
        {
            if (!IsTraceEnabled) return;

#if __ANDROID__
			Android.Util.Log.Verbose(Assembly.GetCallingAssembly().GetName().Name, Convert.ToString(message));
#endif
            Logger.Trace(message);
        }

        /// <summary>
        /// <see cref="ILog.TraceFormat(string,object)"/> that takes 1 object as an arg.
        /// </summary>
        public new void TraceFormat(string format, object arg0)
        {
            if (!IsTraceEnabled) return;

			// The format string and arguments are passed unchanged to both sinks, so each one does
			// its own formatting.
#if __ANDROID__
			Android.Util.Log.Verbose(Assembly.GetCallingAssembly().GetName().Name, format, arg0);
#endif
            Logger.TraceFormat(format, arg0);
        }

        /// <summary>
        /// <see cref="ILog.TraceFormat(string,object[])"/> that takes a variable amount of objects as an arg.
        /// </summary>
        public new void TraceFormat(string format, params object[] args)
        {
            if (!IsTraceEnabled) return;

#if __ANDROID__
			Android.Util.Log.Verbose(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.TraceFormat(format, args);
        }

        /// <summary>
		/// <see cref="ILog.TraceFormat(IFormatProvider,string,object[])"/> that takes an IFormatProvider as the first argument.
        /// </summary>
		public new void TraceFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (!IsTraceEnabled) return;

#if __ANDROID__
			Android.Util.Log.Verbose(Assembly.GetCallingAssembly().GetName().Name, format, args);
#endif
            Logger.TraceFormat(provider, format, args);
        }

        /// <summary>
        /// <see cref="ILog.TraceFormat(string,object,object)"/> that takes 2 objects as args.
        /// </summary>
        public new void TraceFormat(string format, object arg0, object arg1)
        {
            if (!IsTraceEnabled) return;

#if __ANDROID__
			Android.Util.Log.Verbose(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1);
#endif
            Logger.TraceFormat(format, arg0, arg1);
        }

        /// <summary>
        /// <see cref="ILog.TraceFormat(string,object,object,object)"/> that takes 3 objects as args.
        /// </summary>
        public new void TraceFormat(string format, object arg0, object arg1, object arg2)
        {
            if (!IsTraceEnabled) return;

#if __ANDROID__
			Android.Util.Log.Verbose(Assembly.GetCallingAssembly().GetName().Name, format, arg0, arg1, arg2);
#endif
            Logger.TraceFormat(format, arg0, arg1, arg2);
        }
    }
}
