using System;

namespace Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog
{
    /// <summary>
    /// An exception that is thrown when the Bluetooth adapter is not available.
    /// </summary>
    [Serializable]
    public class AdapterNotAvailableException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterNotAvailableException"/> class.
        /// </summary>
        public AdapterNotAvailableException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterNotAvailableException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">A String that describes the error. The content of message is intended to be understood by humans. The caller of this constructor is required to ensure that this string has been localized for the current system culture.</param>
        public AdapterNotAvailableException(string message) : base(message)
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="AdapterNotAvailableException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A String that describes the error. The content of message is intended to be understood by humans. The caller of this constructor is required to ensure that this string has been localized for the current system culture.</param>
        /// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public AdapterNotAvailableException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
