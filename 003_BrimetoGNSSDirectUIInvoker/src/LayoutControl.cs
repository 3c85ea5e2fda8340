/*
 * A user control that exposes its named layout rectangles as properties and serves as its own
 * binding source, so bindings can read the laid-out rectangles. Some properties alias the same
 * rectangle: TextBlock and SectionHeading, and LargeVerticalMargin and BodyLevelTwo. On every size
 * change it raises PropertyChanged for Heading only.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Brimeto.GNSSDirectUIInvoker
{
    public partial class LayoutControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The backing delegate for PropertyChanged. It changes only through the lock-free
        /// accessors below.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        public Rectangle Heading => HeadingArea;

        public Rectangle TopMargin => TopMarginArea;

        public Rectangle MainContentRow => MainContentRowArea;

        public Rectangle BottomMargin => BottomMarginArea;

        public Rectangle LeftMargin => LeftMarginArea;

        public Rectangle MainContent => MainContentArea;

        public Rectangle RightMargin => RightMarginArea;

        public Rectangle TextBlock => ThirtyStarArea;

        public Rectangle Button => FiftyStarArea;

        public Rectangle VerticalMargin => TenStarArea;

        public Rectangle LargeVerticalMargin => TwentyStarArea;

        public Rectangle SmallVerticalMargin => FiveStarArea;

        public Rectangle LeftButtonMargin => LeftButtonMarginArea;

        public Rectangle LeftButton => LeftButtonArea;

        public Rectangle BetweenButtonMargin => BetweenButtonMarginArea;

        public Rectangle RightButton => RightButtonArea;

        public Rectangle RightButtonMargin => RightButtonMarginArea;

        public Rectangle BodyLevelTwo => TwentyStarArea;

        public Rectangle SectionHeading => ThirtyStarArea;

        public bool IsAppLandscape => ActualWidth > ActualHeight;

        /// <summary>
        /// Add and remove use a compare-exchange loop. Each combines or removes against a snapshot
        /// and publishes only if the field still holds that snapshot; otherwise it retries with the
        /// newer value. This way concurrent subscriptions are not lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
                PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
                    propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChanged, value2, propertyChangedEventHandler2);
                }
                while (propertyChangedEventHandler != propertyChangedEventHandler2);
            }
            remove
            {
                PropertyChangedEventHandler propertyChangedEventHandler = propertyChanged;
                PropertyChangedEventHandler propertyChangedEventHandler2;
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
                    propertyChangedEventHandler = Interlocked.CompareExchange(ref propertyChanged, value2, propertyChangedEventHandler2);
                }
                while (propertyChangedEventHandler != propertyChangedEventHandler2);
            }
        }

        public LayoutControl()
        {
            // The control is its own data context, so bindings with no explicit source resolve
            // against these properties.
            base.DataContext = this;
            base.SizeChanged += OnLayoutSizeChanged;
            InitializeComponent();
        }

        private void OnLayoutSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Only Heading is announced. This event does not refresh bindings to the other
            // rectangles or to IsAppLandscape.
            OnPropertyChanged("Heading");
        }

        /// <summary>
        /// Copies the delegate to a local, so a concurrent removal between the null check and the
        /// call cannot leave a null to invoke. A null name means all properties changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChanged;
            if (propertyChangedEventHandler != null)
            {
                propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
