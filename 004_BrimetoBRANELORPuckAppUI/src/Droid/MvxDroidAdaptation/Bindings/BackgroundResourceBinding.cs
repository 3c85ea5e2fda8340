/*
 * One-way MvvmCross target binding that replaces a view's background with the drawable resource
 * whose integer id is bound.
 */
using System;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation.Bindings
{
    public class BackgroundResourceBinding : MvxAndroidTargetBinding
    {
        public BackgroundResourceBinding(View holder) : base(holder)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            var v = (View)target;
            // Needs a boxed int resource id; an id of 0 removes the background, the same call
            // ClearBackground uses.
            v.SetBackgroundResource((int)value);
        }

        public override Type TargetType => typeof(int);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
