/*
 * Declares a three-state idle status and an interface exposing a set of supported scheme strings
 * plus one default scheme.
 */
using System.Collections.Generic;


namespace Brimeto.PacificBay.Connections.Core
{
    #pragma warning disable 1591

    public enum IdleStatus
    {
        /// <summary>
        /// Being zero, this is what an unassigned IdleStatus holds.
        /// </summary>
        eUnknown = 0,
        Idle,
        NotIdle,
    }

}

namespace Brimeto.PacificBay.Connections.Core.Schemes
{
    #pragma warning disable 1591

    public interface IConnectionScheme
    {
        IEnumerable<string> SupportedSchemes { get; }
        string DefaultScheme { get; }
    }
}
