/*
 * MvvmCross views container that hosts fragment views inside the activity of FrameViewModel's
 * view. For such requests the intent for the requested view is built first and then carried as the
 * CONTENT_REQUEST extra of a frame intent. GetIntentWithKeyFor goes through the same wrapping and
 * always returns request code 0.
 */
using Android.Content;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation
{
	public class FramingViewsContainer : MvxAndroidViewsContainer
	{
		public FramingViewsContainer(Context context) : base(context)
        {
        }

		public override Intent GetIntentFor(MvxViewModelRequest request) 
		{
			Log.Instance<FramingViewsContainer>(this).TraceFormat("GetIntentFor: {0}", request);
			var type = GetViewType(request.ViewModelType);

			var intent = base.GetIntentFor(request);
			// Decides by the view type's interfaces, not the view model: only views implementing
			// IMvxFragmentView are wrapped, and all other requests get the base intent unchanged.
			if (type.GetInterfaces().Contains(typeof (IMvxFragmentView)))
			{
                Log.Instance<FramingViewsContainer>(this).DebugFormat("Building frame intent for: {0}", request);

                var wrapperIntent = base.GetIntentFor(new MvxViewModelRequest<FrameViewModel>(null, null));
				wrapperIntent.PutExtra("CONTENT_REQUEST", intent);
				intent = wrapperIntent;
			}
			return intent;
		}

        public override (Intent intent, int requestCode) GetIntentWithKeyFor(IMvxViewModel viewModel, MvxViewModelRequest request)
        {
            Log.Instance<FramingViewsContainer>(this).TraceFormat("GetIntentWithKeyFor: {0}", request);
            // A null request falls back to the default request for the view model's own type.
            request = request ?? MvxViewModelRequest.GetDefaultRequest(viewModel.GetType());
            var intent = GetIntentFor(request);
            return (intent, 0);
        }
    }
}
