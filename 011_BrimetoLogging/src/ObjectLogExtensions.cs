using System;

namespace Brimeto.Logging
{
    /// <summary>
    /// Lets an object log through its own type's logger (<see cref="Log.Instance{T}(T)"/>), as in
    /// this.DebugFormat(...).
    /// </summary>
    public static class ObjectLogExtensions
    {
        extension<T>(T source) where T : class
        {
            public bool IsInfoEnabled => source.Instance().IsInfoEnabled;

            public void Debug(object message) => source.Instance().Debug(message);

            public void DebugFormat(string format, params object[] args) => source.Instance().DebugFormat(format, args);

            public void InfoFormat(string format, params object[] args) => source.Instance().InfoFormat(format, args);

            public void Warn(object message) => source.Instance().Warn(message);

            public void WarnFormat(string format, params object[] args) => source.Instance().WarnFormat(format, args);

            public void Error(object message, Exception exception) => source.Instance().Error(message, exception);

            public void ErrorFormat(string format, params object[] args) => source.Instance().ErrorFormat(format, args);

            public void TraceFormat(string format, params object[] args) => source.Instance().TraceFormat(format, args);
        }
    }
}
