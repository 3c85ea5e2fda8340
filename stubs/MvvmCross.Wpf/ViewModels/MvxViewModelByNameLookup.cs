// Small replacement for MvvmCross's view model lookup by name (MvvmCross is not served by any
// registry), written from this program's calls: 004's WinDesk Setup creates one, calls
// AddAll(assembly) for each view model assembly and registers it under both interfaces.
using System.Reflection;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// The lookup side; nothing in this program looks a view model up by name.
    /// </summary>
    public interface IMvxViewModelByNameLookup
    {
    }

    public interface IMvxViewModelByNameRegistry
    {
        void AddAll(Assembly assembly);
    }

    /// <summary>
    /// Keeps no view model types: nothing looks one up by name.
    /// </summary>
    public class MvxViewModelByNameLookup : IMvxViewModelByNameLookup, IMvxViewModelByNameRegistry
    {
        public void AddAll(Assembly assembly)
        {
        }
    }
}
