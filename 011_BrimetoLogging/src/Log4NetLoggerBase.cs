using System;
using System.Linq;


namespace Brimeto.Logging
{
    /// <summary>
    /// Holds the log4net logger that every logging method in the derived classes writes to.
    /// </summary>
    public abstract class Log4NetLoggerBase
    {
        #region Properties

        protected log4net.ILog Logger { get; private set; }
        #endregion

        #region Construct

        /// <summary>
        /// Constructor that takes a type param as a type and related to Logger.
        /// </summary>
        protected Log4NetLoggerBase(Type type)
        {
            // A null logger is rejected here, so derived classes can use Logger without checking
            // it.
            Logger = log4net.LogManager.GetLogger(type);
            if (Logger == null) throw new ArgumentNullException();

        }

        /// <summary>
        /// Constructor that takes a type param as a string and creates a Type 
        /// from it and binds that to Logger.
        /// </summary>
        protected Log4NetLoggerBase(string type)
        {
            // The string is resolved with Type.GetType before log4net is asked for a logger.
            Logger = log4net.LogManager.GetLogger(System.Type.GetType(type));
            if (Logger == null) throw new ArgumentNullException();
        }
        #endregion
    }
}
