using System;


namespace Brimeto.Logging
{
    /// <summary>
    /// Every ILogger in this library is created here, and each call returns a new Log4NetLogger.
    /// </summary>
    public static class LoggerFactory
    {
        /// <summary>
        /// Returns a new instance of some ILogger, initialised with the given type
        /// </summary>
        public static ILogger Create(Type type)
        {
            return new Log4NetLogger(type);
        }

        /// <summary>
        /// Returns a new instance of some ILogger, initialised with the given type
        /// </summary>
        public static ILogger Create(string type)
        {
            return new Log4NetLogger(type);
        }
    }
}
