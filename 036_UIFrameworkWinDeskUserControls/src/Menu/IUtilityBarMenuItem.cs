using System;

namespace UIFramework.WinDesk.Menu
{
    /// <summary>
    /// An entry of a window frame's menu.
    /// </summary>
    public interface IUtilityBarMenuItem
    {
        string Label { get; }

        object StandardIcon { get; }

        object SelectedIcon { get; }

        /// <summary>
        /// Runs when the entry is picked.
        /// </summary>
        Action OnSelected { get; }
    }
}
