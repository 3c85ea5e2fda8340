/*
 * Declares the handler signature for action bar drawer change events.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.Droid.ActionBar
{
    public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);
}
