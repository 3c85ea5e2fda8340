// Small replacement for MvvmCross's view model lookup by name (MvvmCross is not served by any
// registry), written from this program's calls: 004's WinDesk Setup creates one, calls
// AddAll(assembly) for each view model assembly and registers it under both interfaces.
using System;
using System.Collections.Generic;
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
    /// Holds the view model types by their name.
    /// </summary>
    public class MvxViewModelByNameLookup : IMvxViewModelByNameLookup, IMvxViewModelByNameRegistry
    {
        private readonly Dictionary<string, Type> _byName = new Dictionary<string, Type>();

        /// <summary>
        /// Adds every non-abstract IMvxViewModel type of the assembly; a later type of the same
        /// name replaces an earlier one.
        /// </summary>
        public void AddAll(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(IMvxViewModel).IsAssignableFrom(type))
                    continue;
                _byName[type.Name] = type;
            }
        }
    }
}
