using System.Collections.Generic;

namespace Brimeto.PacificBay.Connections.Core.Schemes
{
    /// <summary>
    /// A <see cref="string"/> containing a scheme
    ///
    /// For example: "tcp://" 
    /// </summary>
    public interface IConnectionScheme
    {
        /// <summary>
        /// List of supported schemes for this <see cref="IConnectionFactory"/>
        /// </summary>
        IEnumerable<string> SupportedSchemes { get; }

        /// <summary>
        /// The most typical scheme for this <see cref="IConnectionFactory"/>
        /// </summary>
        string DefaultScheme { get; }
    }
}
