/*
 * Abstract activity base that adds up navigation, service binding and background cleanup to
 * MvxAppCompatActivity. The Home button builds an intent for the subclass's UpTarget through the
 * registered views container and either rebuilds the task stack or navigates up within it. Between
 * OnStart and OnStop, a view model implementing IViewLifecycle is connected to GNSSStatusService
 * through a ReceiverWorkflowServiceConnection, which is unsubscribed and unbound on stop. On
 * destroy every background in the content tree is cleared.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.Views;
using Brimeto.BRANELOR.PuckApp.UI.Droid.Views;
using Activity = Android.Support.V7.App.AppCompatActivity;
using Intent = Android.Content.Intent;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation
{
	public abstract class PuckActivity : MvxAppCompatActivity
	{
		ReceiverWorkflowServiceConnection _connection;

		/// <summary>
		/// Request for the screen the Home button leads to; each subclass supplies its own.
		/// </summary>
		protected abstract MvxViewModelRequest UpTarget { get; }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Log.Instance<PuckActivity>(this).Trace("OnCreate");
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home)
            {
                Log.Instance<PuckActivity>(this).Trace("Home tapped");
                // The registered container is cast to the Android one; when FramingViewsContainer
                // is registered, a fragment target comes back wrapped in a frame intent.
                var viewsContainer = Mvx.Resolve<IMvxViewsContainer>() as IMvxAndroidViewsContainer;
                var upIntent = viewsContainer.GetIntentFor(UpTarget); 
                Log.Instance<PuckActivity>(this).DebugFormat("UpIntent created is {0}", upIntent);
                // ShouldUpRecreateTask is true when the up target belongs to another task; then a
                // new back stack with the target's parent activities is started instead of
                // navigating within this task.
                if (ShouldUpRecreateTask(upIntent))
                {
                    Log.Instance<PuckActivity>(this).Debug("Recreating task stack");
                    TaskStackBuilder.Create(this).AddNextIntentWithParentStack(upIntent).StartActivities();
                }
                else
                {
                    Log.Instance<PuckActivity>(this).Debug("Performing simple up navigation.");
                    NavigateUpTo(upIntent);
                }

                return true;
            }

			return base.OnOptionsItemSelected(item);
		}

        protected override void OnStart()
        {
            base.OnStart();

            var vmAsViewLifecycle = ViewModel as IViewLifecycle;
            if (vmAsViewLifecycle != null)
            {
                // A fresh connection each start, so one from an earlier start and stop cycle is
                // never reused.
                _connection = new ReceiverWorkflowServiceConnection(vmAsViewLifecycle, this);

                var serviceIntent = new Intent(this, typeof(GNSSStatusService));
                // AutoCreate creates the service if it is not running, and it stays alive while
                // bound.
                BindService(serviceIntent, _connection, Bind.AutoCreate);
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Unsubscribes the view model before unbinding, then drops the connection so the next
            // OnStart builds a new one.
            if (_connection != null)
            {
                _connection.Unsubscribe();
                UnbindService (_connection);
            }
            _connection = null;
        }

        protected override void OnDestroy()
        {
            // The content view is the root of the activity's own layout; clearing runs before
            // base.OnDestroy while the view tree still exists.
            var view = Window.DecorView.FindViewById(Android.Resource.Id.Content);
            ClearBackground(view);

            base.OnDestroy();
        }

        /// <summary>
        /// Recurses depth first through every ViewGroup, setting each background resource to 0,
        /// which removes the drawable.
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
