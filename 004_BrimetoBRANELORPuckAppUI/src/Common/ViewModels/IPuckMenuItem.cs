/*
 * Exposes a menu entry's label, icon, selected state, the MvvmCross command to run and an
 * associated Type, all read-only.
 */
using System;
using MvvmCross.Commands;
using MenuIcon = Brimeto.BRANELOR.PuckApp.UI.Common.Navigation.MenuIcon;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    public interface IPuckMenuItem
    {
        string Label { get; }

        IMvxCommand Command { get; }

        bool IsSelected { get; }

        MenuIcon Icon { get; }

        Type MenuType { get; }
    }
}
