using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brimeto.BRANELOR.PuckApp.UI.Resources
{
    /// <summary>
    /// Class for custom thumb to fix mouse issue in scrollview
    /// </summary>
    public class CustomThumb : Thumb
    {
        /// <summary>
        /// Vertical offset of the scroll viewer when the drag began; each move is applied relative
        /// to it, not to the previous move.
        /// </summary>
        double offSetScrollView;
        /// <summary>
        /// Pointer Y in scroll viewer coordinates at drag start, shared by mouse, touch and stylus,
        /// so the last device to go down sets the origin.
        /// </summary>
        double position;

        /// <summary>
        /// Only moves from the touch device that started the drag are acted on.
        /// </summary>
        int currentTouchId;
        int currentStylusId;
        /// <summary>
        /// These flags are set only when a scroll viewer is found on press and cleared on release
        /// of the same device kind.
        /// </summary>
        bool isMouseCaptured = false;
        bool isTouchCaptured = false;
        bool isStylusCaptured = false;

        #region c'tor
        /// <summary>
        /// It initialize the value of CustomThumb class
        /// </summary>
        static CustomThumb()
        {
            // Makes the thumb pick up a style keyed to CustomThumb instead of the base Thumb
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomThumb), new FrameworkPropertyMetadata(typeof(CustomThumb)));
        }

        #endregion c'tor

        #region Private Methods
        /// <summary>
        /// method to get the scrollview to which the thumb belongs
        /// </summary>
        /// <returns></returns>
        private ScrollViewer GetScrollViewer()
        {
            // TemplatedParent is the scroll bar  
            // TemplatedParent's TemplatedParent is the scrollviewer.
            var scrollBar = this.TemplatedParent as System.Windows.Controls.Primitives.ScrollBar;
            // Returns null when the thumb is not templated inside a ScrollBar that is itself
            // templated inside a ScrollViewer; every handler then does nothing.
            if (scrollBar != null)
            {
                if (scrollBar.TemplatedParent is ScrollViewer)
                    return (ScrollViewer)scrollBar.TemplatedParent;
            }
            return null;
        }
        #endregion Private Methods

        #region Event Handler
        /// <summary>
        /// Mouse down event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer != null)
            {
                isMouseCaptured = true;
                // Offset and pointer are captured together so the move handler can compute a delta
                // from one consistent origin.
                offSetScrollView = scrollViewer.VerticalOffset;
                position = e.GetPosition(scrollViewer).Y;
            }
        }
        /// <summary>
        /// Mouse up event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            isMouseCaptured = false;
        }
        /// <summary>
        /// Mouse move event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ScrollViewer scrollViewer = GetScrollViewer();
            // Mouse input is ignored while a touch or stylus drag is active, because those devices
            // also raise promoted mouse events that would apply the delta twice.
            if (scrollViewer != null && isMouseCaptured && !isTouchCaptured && !isStylusCaptured)
            {
                // The mouse delta is based on the template. You can change it to suit your needs.
                // e.GetPosition(scrollViewer).Y - position highlights the mouse movement direction and delta.
                scrollViewer.ScrollToVerticalOffset(offSetScrollView + (e.GetPosition(scrollViewer).Y - position) * scrollViewer.ExtentHeight / scrollViewer.ActualHeight);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Touch down event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            // The id is stored even when no scroll viewer is found, so later moves from this
            // device still pass the id check.
            currentTouchId = e.TouchDevice.Id;
            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer != null)
            {
                isTouchCaptured = true;
                offSetScrollView = scrollViewer.VerticalOffset;
                position = e.GetTouchPoint(scrollViewer).Position.Y;
                // Handling the touch stops it from being promoted to mouse input, which would
                // start a second drag.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Touch up event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            isTouchCaptured = false;
        }

        /// <summary>
        /// Touch move event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);

            // Touchmove is always handled event if there is no move so check for valid id
            if (e.TouchDevice.Id != currentTouchId)
                return;

            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer != null && isTouchCaptured)
            {
                // Same scaling as the mouse path; a zero ActualHeight would give an infinite or
                // NaN offset.
                scrollViewer.ScrollToVerticalOffset(offSetScrollView + (e.GetTouchPoint(scrollViewer).Position.Y - position) * scrollViewer.ExtentHeight / scrollViewer.ActualHeight);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stylus down event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            base.OnStylusDown(e);
            currentStylusId = e.StylusDevice.Id;
            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer != null)
            {
                isStylusCaptured = true;
                offSetScrollView = scrollViewer.VerticalOffset;
                position = e.GetPosition(scrollViewer).Y;
                // Handled so the stylus press is not also promoted to a mouse press.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stylus up event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStylusUp(StylusEventArgs e)
        {
            base.OnStylusUp(e);
            isStylusCaptured = false;
        }

        /// <summary>
        /// Stylus move event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStylusMove(StylusEventArgs e)
        {
            base.OnStylusMove(e);
            ScrollViewer scrollViewer = GetScrollViewer();
            // Unlike touch, stylus moves are not filtered by device id, so any stylus moves the
            // thumb while one is captured.
            if ((scrollViewer != null) && isStylusCaptured)
            {
                scrollViewer.ScrollToVerticalOffset(offSetScrollView + (e.GetPosition(scrollViewer).Y - position) * scrollViewer.ExtentHeight / scrollViewer.ActualHeight);
                e.Handled = true;
            }

        }
        #endregion Event Handler

    }
}
