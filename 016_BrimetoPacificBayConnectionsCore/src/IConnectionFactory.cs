using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.PacificBay.Connections.Core.Schemes;

namespace Brimeto.PacificBay.Connections.Core
{
    /// <summary>
    /// Factory which creates <see cref="IConnection"/> instances from a <see cref="Uri"/> or
    /// <see cref="IDictionary{TKey,TValue}"/>
    ///
    /// An uri contains the information needed to create the connection ie:
    /// device://{port}?param1=value1&amp;param2=value2...
    /// 
    /// device identifies the connection (receiver, tablet, GPS, ...)
    /// 
    /// Mandatory Parameters:
    /// port = port number where device is connected
    ///
    /// Optional Parameters:
    /// baud = port speed
    /// 
    /// Device specific parameters
    /// </summary>
    public interface IConnectionFactory : IConnectionScheme
    {
        /// <summary>
        /// Create the <see cref="IConnection"/> from a <see cref="Uri"/>
        /// </summary>
        /// <param name="connectionUri">Uri containing the connection information.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">
        /// If <paramref name="connectionUri"/> is not a valid scheme for this <see cref="IConnectionFactory"/>
        /// </exception>
        IConnection Create(Uri connectionUri);

        /// <summary>
        /// Create the <see cref="IConnection"/> from a dictionary
        /// </summary>
        /// <param name="uriParameters">Dictionary containing the connection information.</param>
        /// <returns></returns>
        IConnection Create(IDictionary<string, string> uriParameters);

        /// <summary>
        /// Converts a connection <see cref="Uri"/> to an identifier key
        /// </summary>
        /// <param name="connectionUri">Uri containing the connection information</param>
        /// <returns>a <see cref="Uri"/> containing a string to identify the connection which does not change when a connection property changes</returns>
        Uri ToIdentifier(Uri connectionUri);

        /// <summary>
        /// Converts a connection dictionary to an identifier key
        /// </summary>
        /// <param name="uriParameters">Dictionary containing the connection information</param>
        /// <returns>a <see cref="Uri"/> containing a string to identify the connection which does not change when a connection property changes</returns>
        Uri ToIdentifier(IDictionary<string, string> uriParameters);

        /// <summary>
        /// Converts a connection dictionary to a user friendly description
        /// </summary>
        /// <param name="uriParameters">Dictionary containing the connection information.</param>
        /// <returns>user friendly description</returns>
        string FriendlyName(IDictionary<string, string> uriParameters);
    }
}
