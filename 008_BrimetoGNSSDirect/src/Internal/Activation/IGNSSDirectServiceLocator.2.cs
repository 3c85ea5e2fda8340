/*
 * Locate reports its outcome through events: Located carrying a Uri, or NotLocated.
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
