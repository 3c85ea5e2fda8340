/*
 * A Button subclass that acts on a mouse or stylus press only when the press both starts and ends
 * inside its own bounds, measured in the enclosing Window's coordinates and scaled by any parent
 * Viewbox. Down handlers store whether the press landed inside. Up handlers repeat the check,
 * raise InputUp and InputUpWithArgs, run Command, then reset the flags and clear focus. Space or
 * Enter key-up raises the same events and command straight away.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brimeto.Logging;
using UIFramework.WinDesk.Util;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.UserControls
{
    /// <summary>
    /// Custom Button control for support X1
    /// </summary>
    public class FrameworkButton : Button
    {
        #region Events

        /// <summary>
        /// Raised before Command runs, on any accepted mouse, stylus or keyboard release.
        /// </summary>
        public event Action InputUp;

        public event Action<RoutedEventArgs> InputUpWithArgs;

        #endregion

        #region Fields
        ILog _logger = LogManager.GetLogger(typeof(FrameworkButton));

        /// <summary>
        /// Set by the matching down handler only when the press was inside the bounds, and cleared
        /// by ResetState after a release that passed the early-return guard.
        /// </summary>
        bool _isMouseDown;
        bool _isStylusDown;
        #endregion

        #region Properties
        UIElement _contentHost;
        UIElement ContentHost
        {
            get { return _contentHost; }
            set { _contentHost = value; }
        }
        #endregion

        #region Constructor
        public FrameworkButton()
        {
            ContentHost = this.FindParent<Window>();
        }
        #endregion

        #region Methods
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            _logger.Debug("OnMouseDown");
            base.OnMouseDown(e);
            // The down position is taken against the same ContentHost that the up position is
            // compared with, so both checks share one coordinate space.
            var position = e.GetPosition(ContentHost);

            _isMouseDown = FrameworkButtonIsTappedCheck(position);
            _logger.DebugFormat("Is mouse down? {0}", _isMouseDown);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            _logger.Debug("OnMouseUp");
            base.OnMouseUp(e);
            if (!_isMouseDown) // Execute only if OnMouseDown happened first
                return;

            var upPosition = e.GetPosition(ContentHost); // Check to see if the up event is within the control ContentHost
            if (FrameworkButtonIsTappedCheck(upPosition) && _isMouseDown)
            {
                _logger.Debug("OnMouseUp, position check passed");
                ExecuteActions(e); // Update any interested subscribers
                ExecuteCommand();
            }

            // Runs whether or not the release was inside, so a press dragged off the button cannot
            // be completed by a later release.
            ResetState();
            ClearFocusedElement();
        }

        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            _logger.Debug("OnStylusDown");
            base.OnStylusDown(e);
            var position = e.GetPosition(ContentHost);
            _isStylusDown = FrameworkButtonIsTappedCheck(position);
            _logger.DebugFormat("Is stylus down? {0}", _isStylusDown);
        }

        protected override void OnStylusUp(StylusEventArgs e)
        {
            _logger.Debug("OnStylusUp");
            base.OnStylusUp(e);
            if (!_isStylusDown) // Execute only if OnStylusDown happened first
                return;

            var upPosition = e.GetPosition(ContentHost);
            if (FrameworkButtonIsTappedCheck(upPosition) && _isStylusDown)
            {
                _logger.Debug("OnStylusUp, position check passed");
                ExecuteActions(e);
                ExecuteCommand();
            }

            ResetState();
            ClearFocusedElement();
        }

        /// <summary>
        /// Keys other than Space and Enter pass through untouched and are not marked handled.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
                case Key.Enter:
                    e.Handled = true; // This ensures the button command is not fired twice (due to keyboard and mouse/stylus)
                    ExecuteActions(e);
                    ExecuteCommand();
                    break;
            }
        }

        void ResetState()
        {
            _logger.Debug("Resetting state");
            _isStylusDown = false;
            _isMouseDown = false;
        }

        void ExecuteCommand()
        {
            _logger.Debug("Executing command");
            // A null Command, or one whose CanExecute returns false, is skipped silently, but the
            // events from ExecuteActions have already fired.
            if (Command != null && Command.CanExecute(Command))
                Command.Execute(Command);
        }

        void ExecuteActions(RoutedEventArgs obj)
        {
            if (InputUp != null)
                InputUp();

            if (InputUpWithArgs != null)
                InputUpWithArgs(obj);
            // Clearing keyboard focus here means the keyboard path drops focus too, while the
            // pointer paths also clear the FocusManager focused element afterwards.
            Keyboard.ClearFocus();
        }

        void ClearFocusedElement()
        {
            FocusManager.SetFocusedElement(this, null);
        }

        /// <summary>
        /// Checks if a position (relative to the app window) is within the bounds of this button.
        /// </summary>
        /// <param name="position">The point where the press occurred</param>
        /// <returns><c>true</c> if the position is contained by this button, <c>false</c> otherwise</returns>
        bool FrameworkButtonIsTappedCheck(Point position)
        {
            // Looks up the Window again when ContentHost is still null, for example when the
            // constructor's lookup ran before the button had a Window parent.
            if (ContentHost == null)
                ContentHost = this.FindParent<Window>();

            Point thisPoint;
            try
            {
                // TransformToAncestor throws when ContentHost is not an ancestor of this button;
                // the catch then falls back to the origin (0,0).
                thisPoint = TransformToAncestor(ContentHost).Transform(new Point(0, 0));
            }
            catch (Exception exception)
            {
                _logger.Error(exception.Message, exception);
                thisPoint = new Point();
            }

            var viewbox = this.FindParent<Viewbox>();
            double scaleX = 1.0, scaleY = 1.0;
            if (viewbox != null)
            {
                // The Viewbox's first visual child is a ContainerVisual whose Transform holds the
                // scale applied to its content, so ActualWidth and ActualHeight are multiplied by
                // it below.
                var scaleTransform = (VisualTreeHelper.GetChild(viewbox, 0) as ContainerVisual).Transform as ScaleTransform;
                if (scaleTransform != null)
                {
                    scaleX = scaleTransform.ScaleX;
                    scaleY = scaleTransform.ScaleY;
                }
            }
            // The bounds are strict. With the button at (100,50), ActualWidth 80 and scaleX 1.5, X
            // must lie between 100 and 220, so a point at exactly 220 counts as outside.
            if (position.X > thisPoint.X
                && position.X < thisPoint.X + (ActualWidth * scaleX)
                && position.Y > thisPoint.Y
                && position.Y < thisPoint.Y + (ActualHeight * scaleY))
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
