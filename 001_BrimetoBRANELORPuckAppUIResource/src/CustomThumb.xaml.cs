using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brimeto.BRANELOR.PuckApp.UI.Resources
{
    /// <summary>
    /// This custom thumb class allows us to more effectively manage the touch interaction for list 
    /// scrolling on a touch panel device.  This is necessary since the built-in behavior on number 
    /// vs. movement on the touch device vary wildly across a range of Intel based tablets.
    /// </summary>
    public class CustomThumb : Thumb
    {
        static CustomThumb()
        {
            // Points default style lookup at a style keyed by CustomThumb, so the theme must
            // define one or the thumb falls back to no template.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CustomThumb),
                new FrameworkPropertyMetadata(typeof(CustomThumb)));
        }

        /// <summary>
        /// Returns the ScrollViewer two templated-parent levels up (thumb, then ScrollBar, then
        /// ScrollViewer), or null when the thumb is used in any other template.
        /// </summary>
        private ScrollViewer GetScrollViewer()
        {
            if (this.TemplatedParent is ScrollBar && ((ScrollBar)this.TemplatedParent).TemplatedParent is ScrollViewer)
            {
                return (ScrollViewer)((ScrollBar)this.TemplatedParent).TemplatedParent;
            }

            return null;
        }

        double m_originalOffset;
        double m_originalDistance;
        int m_touchID;
        int m_stylusID;
        bool touchDown = false;

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            ScrollViewer sv = GetScrollViewer();
            // The drag only starts when the thumb sits in a ScrollBar templated into a
            // ScrollViewer; otherwise later moves do nothing.
            if (sv != null)
            {
                touchDown = true;
                m_originalOffset = sv.VerticalOffset;
                m_originalDistance = e.GetPosition(sv).Y;
            }

        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            touchDown = false;

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Handled is set even when no scrolling happens, so the move never reaches the list.
            e.Handled = true;

            ScrollViewer sv = GetScrollViewer();
            // Move events with no press recorded (touchDown false) only swallow the event and
            // never scroll.
            if (sv != null && touchDown == true)
            {
                // Displacement is measured from the press point against the offset saved at press
                // time, not accumulated per move, so missed or repeated move events do not drift
                // the scroll position.
                double displacement = e.GetPosition(sv).Y - m_originalDistance;
                // Scale finger travel by content height over viewport height so the thumb tracks
                // the pointer. For example, a 10 px drag with ExtentHeight 1000 and ActualHeight
                // 200 moves the offset by 50.
                sv.ScrollToVerticalOffset(m_originalOffset + displacement * sv.ExtentHeight / sv.ActualHeight);
            }
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            
            e.Handled = true;       // Messing with handling of the touch event is what causes the rest of this mess.  In particular 
                                    // we must not let the outer ListView get the message, or else it assumes a click even on the item was intended.
            m_touchID = e.TouchDevice.Id;
            
            ScrollViewer sv = GetScrollViewer();
            if (sv != null)
            {
                touchDown = true;
                m_originalOffset = sv.VerticalOffset;
                // Offset and press position are captured together; every later move is computed
                // relative to this pair.
                m_originalDistance = e.GetTouchPoint(sv).Position.Y;
            }
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            // Any touch lift ends the drag; the stored touch id is not compared here.
            touchDown = false;
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);

            e.Handled = true;       // Necessary so we don't cause a list change.

            ScrollViewer sv = GetScrollViewer();
            if (sv != null && touchDown == true)
            {
                // Same scaling as the mouse path, measured in ScrollViewer coordinates from the
                // recorded touch-down point.
                double displacement = e.GetTouchPoint(sv).Position.Y - m_originalDistance;
                sv.ScrollToVerticalOffset(m_originalOffset + displacement * sv.ExtentHeight / sv.ActualHeight);
            }
        }
        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            base.OnStylusDown(e);

            e.Handled = true;       // Messing with handling of the touch event is what causes the rest of this mess.  In particular 
                                    // we must not let the outer ListView get the message, or else it assumes a click even on the item was intended.
            m_stylusID = e.StylusDevice.Id;

            ScrollViewer sv = GetScrollViewer();
            if (sv != null)
            {
                touchDown = true;
                m_originalOffset = sv.VerticalOffset;
                // Stylus presses record the same anchor as touch and mouse, so whichever input
                // arrives first sets the starting point.
                m_originalDistance = e.GetPosition(sv).Y;
            }
        }

        protected override void OnStylusUp(StylusEventArgs e)
        {
            base.OnStylusUp(e);
            touchDown = false;
        }

        protected override void OnStylusMove(StylusEventArgs e)
        {
            base.OnStylusMove(e);

            e.Handled = true;       // Necessary so we don't cause a list change.

            ScrollViewer sv = GetScrollViewer();
            if (sv != null && touchDown == true)
            {
                double displacement = e.GetPosition(sv).Y - m_originalDistance;
                sv.ScrollToVerticalOffset(m_originalOffset + displacement * sv.ExtentHeight / sv.ActualHeight);
            }
        }
    }
}
