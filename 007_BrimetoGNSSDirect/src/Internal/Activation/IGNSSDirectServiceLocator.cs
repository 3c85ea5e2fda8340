/*
 * Contract for a disposable locator that reports a found Uri or failure.
 */
using System;

namespace Brimeto.GNSSDirect.Internal.Activation
{
    internal interface IGNSSDirectServiceLocator : IDisposable
    {
        event Action<Uri> Located;
        event Action NotLocated;

        void Locate();
    }
}
