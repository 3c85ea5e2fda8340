/*
 * One-way MvvmCross target binding that sets an integer level on a view's background drawable and,
 * when that background is a level list whose selected item is an animation, starts that animation.
 */
using System;
using Android.Graphics.Drawables;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation.Bindings
{
    public class BackgroundDrawableLevelBinding : MvxAndroidTargetBinding
    {
        public BackgroundDrawableLevelBinding(View holder) : base(holder)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            var drawable = ((View)target).Background;
            // A view without a background ignores the value entirely; otherwise the value must be
            // a boxed int.
            if (drawable != null)
            {
                drawable.SetLevel((int)value);

                var listDrawable = drawable as LevelListDrawable;
                if (listDrawable != null)
                {
                    // Current is the item picked by the level just set, so only that item's
                    // animation is started.
                    var animation = listDrawable.Current as AnimationDrawable;
                    animation?.Start();
                }
            }
        }

        public override Type TargetType => typeof(int);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
