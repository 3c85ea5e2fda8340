/*
 * One-way MvvmCross target binding that sets the level of one compound drawable of a TextView,
 * chosen at construction by DrawablePosition, then starts the animation a level list shows for
 * that level.
 */
using System;
using Android.Graphics.Drawables;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation.Bindings
{
    public class DrawableLevelBinding : MvxAndroidTargetBinding
    {
        readonly DrawablePosition _position;

        /// <summary>
        /// Member order matches the index order of GetCompoundDrawables (left 0, top 1, right 2,
        /// bottom 3), so a position is used directly as the array index.
        /// </summary>
        public enum DrawablePosition
        {
            Left,
            Top,
            Right,
            Bottom
        }

        public DrawableLevelBinding(TextView holder, DrawablePosition position) : base(holder)
        {
            // Rejects integers cast to the enum outside 0 to 3, which would otherwise index past
            // the four-element array on every update.
            if (!Enum.IsDefined(typeof(DrawablePosition), position))
            {
                throw new ArgumentOutOfRangeException(nameof(position), position, "Must be a member of the DrawablePosition enumeration");
            }

            _position = position;
        }

        protected override void SetValueImpl(object target, object value)
        {
            var drawable = ((TextView)target).GetCompoundDrawables()[(int)_position];
            if (drawable != null)
            {
                try
                {
                    // Convert.ToInt32 only serves as a check: a value it cannot convert, such as
                    // non-numeric text, makes the binding return with the drawable unchanged; the
                    // unboxing cast below still requires a boxed int.
                    Convert.ToInt32(value);
                }
                catch (Exception)
                {
                    return;
                }
                drawable.SetLevel((int)value);

                var listDrawable = drawable as LevelListDrawable;
                if (listDrawable != null)
                {
                    // Current is the item the new level selected, so an animation on that item is
                    // started.
                    var animation = listDrawable.Current as AnimationDrawable;
                    animation?.Start();
                }
            }
        }

        public override Type TargetType => typeof(int);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
