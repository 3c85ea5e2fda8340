namespace UIFramework.WinDesk.Menu
{
    /// <summary>
    /// A view hosted in a window frame: it tells the frame its heading and which bar buttons it
    /// supports. A view that sets a flag implements the matching interface (IBackSupport,
    /// ISaveAndCancel, IEditSupport, IRefreshSupport).
    /// </summary>
    public interface IUtilityBarSupport
    {
        bool IsEditSaveCancelView { get; }

        bool IsRefresableView { get; }

        /// <summary>
        /// False for second level views, which implement IBackSupport.
        /// </summary>
        bool IsTopLevelView { get; }

        bool IsTrackingChanges { get; }

        bool IsBackSupportingView { get; }

        string PageHeading { get; }

        /// <summary>
        /// Gives the view the host it reports edit, save and visibility changes to.
        /// </summary>
        void LinkToHost(IWindowFrameHost host);

        /// <summary>
        /// The frame shows the view.
        /// </summary>
        void Start();

        /// <summary>
        /// The frame replaces the view.
        /// </summary>
        void Finish();

        /// <summary>
        /// Called before the host reads PageHeading again. The views here work their heading out on
        /// each read, so there is nothing to refresh unless a view overrides it.
        /// </summary>
        void RefreshPageHeading()
        {
        }
    }
}
