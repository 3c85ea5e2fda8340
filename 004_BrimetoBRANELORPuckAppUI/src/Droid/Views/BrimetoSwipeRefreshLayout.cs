using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Util;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    public class BrimetoSwipeRefreshLayout : SwipeRefreshLayout
    {
        public BrimetoSwipeRefreshLayout(Context context) : base(context) { }
        public BrimetoSwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected BrimetoSwipeRefreshLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Every exception type is swallowed and nothing is logged, so a failed detach leaves no
        /// trace.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            try
            {
                base.OnDetachedFromWindow();            
            }
            catch (Exception)
            {
                // there are cases where the base class will throw here,
                // however this is not critical and is safe to ignore. 
            }
        }
    }
}
