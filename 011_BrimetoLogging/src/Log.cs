using System;


namespace Brimeto.Logging
{
    /// <summary>
    /// Entry points for getting an ILogger, either per call or cached once per type.
    /// </summary>
    public static class Log
    {
        #region LogInstance
        static class LogInstance
        {
            /// <summary>
            /// Returns an instance of a Logger that contains the Type from which the instance was called.
            /// </summary>
            /// <param name="type">The type calling this instance.</param>
            /// <returns></returns>
            public static ILogger Instance(Type type)
            {
                // Each call creates a new logger through the factory, and nothing is cached.
                return LoggerFactory.Create(type);
            }

            /// <summary>
            /// Returns an instance of a Logger that contains the Type from which the instance was called.
            /// </summary>
            /// <param name="type">The type calling this instance.</param>
            /// <returns></returns>
            public static ILogger Instance(string type)
            {
                return LoggerFactory.Create(type);
            }
        }
        #endregion

        #region Instance overrides

        /// <summary>
        /// Returns an instance of a Logger that contains the Type from which the instance was called.
        /// </summary>
        /// <param name="type">The type calling this instance.</param>
        /// <returns></returns>
        public static ILogger Instance(string type)
        {
            return LogInstance.Instance(type);
        }

        /// <summary>
        /// Returns an instance of a Logger that contains the Type from which the instance was called.
        /// </summary>
        /// <param name="type">The type calling this instance.</param>
        /// <returns></returns>
        public static ILogger Instance(Type type)
        {
            return LogInstance.Instance(type);
        }
        #endregion

        #region LogExtensions

        /// <summary>
        /// Holds one logger created for the Log type itself.
        /// </summary>
        private class LogExtensions
        {
            public static ILogger Instance
            {
                get { return _log; }
            }

            private static readonly ILogger _log = LoggerFactory.Create(typeof(Log));
        }

        /// <summary>
        /// Returns an instance of a Logger that contains the Type from which the instance was called.
        /// </summary>
        /// <param name="instance">The object calling this instance.</param>
        /// <returns></returns>
        public static ILogger Instance<T>(this T instance) // T is the type of the calling object
        {
            // T is the static type at the call site, so a variable declared as a base type gets
            // that base type's logger.
            return LogExtensions<T>.Instance;
        }

        /// <summary>
        /// Returns an instance of a Logger that contains the Type from which the instance was called.
        /// </summary>
        /// <returns></returns>
        public static ILogger Instance<T>() // T is the type of the calling object
        {
            // Returns the same cached instance on every call for the same T.
            return LogExtensions<T>.Instance;
        }

        /// <summary>
        /// A Singleton instance for the specified type 
        /// </summary>
        static class LogExtensions<T> // T is the type of the calling object
        {
            public static ILogger Instance
            {
                get { return _log; }
            }

            private static readonly ILogger _log = LoggerFactory.Create(typeof(T));
        }
        #endregion
    }
}
