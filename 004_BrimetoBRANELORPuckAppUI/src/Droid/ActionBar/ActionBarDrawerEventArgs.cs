/*
 * EventArgs bundling a drawer View, a float slide offset and an integer state; all three are plain
 * settable properties with no checks of their own.
 */
using System;
using Android.Views;
using ActionBarDrawerToggle = Android.Support.V7.App.ActionBarDrawerToggle;
using DrawerLayout = Android.Support.V4.Widget.DrawerLayout;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.ActionBar
{
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public View DrawerView { get; set; }
        public float SlideOffset { get; set; }
        public int NewState { get; set; }
    }
}
