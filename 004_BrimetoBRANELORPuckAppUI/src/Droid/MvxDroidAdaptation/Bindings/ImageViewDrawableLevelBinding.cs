/*
 * One-way MvvmCross target binding that sets an integer level on an ImageView's drawable and
 * starts the animation of a level list's newly selected item.
 */
using System;
using Android.Graphics.Drawables;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation.Bindings
{
    public class ImageViewDrawableLevelBinding : MvxAndroidTargetBinding
    {
        public ImageViewDrawableLevelBinding(ImageView holder) : base(holder)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            var drawable = ((ImageView)target).Drawable;
            // An ImageView with no drawable ignores the value; otherwise the value must be a boxed
            // int.
            if (drawable != null)
            {
                drawable.SetLevel((int)value);

                var listDrawable = drawable as LevelListDrawable;
                if (listDrawable != null)
                {
                    // Current reflects the level just set, so only the selected item's animation
                    // starts.
                    var animation = listDrawable.Current as AnimationDrawable;
                    animation?.Start();
                }
            }
        }

        public override Type TargetType => typeof(int);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
