/*
 * One-way MvvmCross target binding that sets a TextView's text colour from a bound Android Color.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation.Bindings
{
    public class TextColorBinding : MvxAndroidTargetBinding
    {
        public TextColorBinding(View holder) : base(holder)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            // Requires a TextView target and a boxed Color value; any other types make these casts
            // throw.
            var textView = (TextView) target;
            textView.SetTextColor((Color)value);
        }

        public override Type TargetType => typeof(Color);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;
    }
}
