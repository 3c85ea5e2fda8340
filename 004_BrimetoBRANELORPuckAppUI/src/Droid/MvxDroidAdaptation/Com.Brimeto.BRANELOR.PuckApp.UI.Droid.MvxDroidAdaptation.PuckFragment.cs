/*
 * Fragment base that, between OnStart and OnStop, binds GNSSStatusService for a view model
 * implementing IViewLifecycle through the host activity, using the same
 * ReceiverWorkflowServiceConnection pattern as PuckActivity. It also enables an options menu,
 * offers keyboard show and hide helpers and clears backgrounds when its view is destroyed. Binding
 * and unbinding both go through Activity, so the service is bound to the host and OnStop must
 * unbind from that same activity.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Views.Fragments;
using Brimeto.BRANELOR.PuckApp.UI.Common.Views;
using Brimeto.BRANELOR.PuckApp.UI.Droid.Views;
using ActionBarDrawerToggle = Android.Support.V7.App.ActionBarDrawerToggle;
using DrawerLayout = Android.Support.V4.Widget.DrawerLayout;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation
{
    public class PuckFragment : MvxFragment
    {
        ReceiverWorkflowServiceConnection _connection;

        public override void OnStart()
        {
            base.OnStart();

            var vmAsViewLifecycle = ViewModel as IViewLifecycle;
            if (vmAsViewLifecycle != null)
            {
                // The host Activity serves as context; a fragment is attached by OnStart, so
                // Activity is set here.
                _connection = new ReceiverWorkflowServiceConnection(vmAsViewLifecycle, Activity);

                var serviceIntent = new Android.Content.Intent(Activity, typeof(GNSSStatusService));
                Activity.BindService(serviceIntent, _connection, Bind.AutoCreate);
            }
        }

        public override View OnCreateView(Android.Views.LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set before the view is built so the host asks this fragment for its options menu
            // items and their selections.
            SetHasOptionsMenu(true);
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        /// <summary>
        /// Sets the input type first so the keyboard shown matches it, for example a number pad for
        /// InputTypes.ClassNumber; flag 0 requests no special show behaviour.
        /// </summary>
        public void ShowKeyboard(EditText editView, InputTypes inputType)
        {
            editView.InputType = inputType;
            var imm = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
            imm.ShowSoftInput(editView, 0);
        }

        /// <summary>
        /// Needs the window token of a view in the focused window, such as an edit view's
        /// WindowToken.
        /// </summary>
        public void HideKeyboard(IBinder token)
        {
            var imm = (Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
            imm.HideSoftInputFromWindow(token, Android.Views.InputMethods.HideSoftInputFlags.None);
        }

        public override void OnStop()
        {
            base.OnStop();

            if (_connection != null)
            {
                // Unsubscribes first, then unbinds from the same activity that bound the service,
                // and drops the connection so the next OnStart builds a new one.
                _connection.Unsubscribe();
                Activity.UnbindService(_connection);
            }
            _connection = null;
        }

        public override void OnDestroyView()
        {
            // View is still set at this point; the base call follows so the tree is cleared before
            // it is released.
            ClearBackground(View);
            
            base.OnDestroyView();
        }

        /// <summary>
        /// Same depth-first clearing as in PuckActivity, limited to the fragment's own view tree.
        /// </summary>
        private void ClearBackground(View view)
        {
            view.SetBackgroundResource(0);
            var group = view as ViewGroup;
            if (group != null)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    ClearBackground(group.GetChildAt(i));
                }
            }
        }
    }
}
