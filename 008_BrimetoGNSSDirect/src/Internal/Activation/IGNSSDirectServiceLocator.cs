using System;

namespace Brimeto.GNSSDirect.Internal.Activation
{
    /// <summary>
    /// Represents the GNSS Direct Service locator.
    /// </summary>
    internal interface IGNSSDirectServiceLocator : IDisposable
    {
        /// <summary>
        /// Occurs when the service URI is located.
        /// </summary>
        event Action<Uri> Located;

        /// <summary>
        /// Occurs when the service URI cannot be located.
        /// </summary>
        event Action NotLocated;

        /// <summary>
        /// Locate the service Uri.
        /// </summary>
        void Locate();
    }
}
