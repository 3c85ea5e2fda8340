using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Views
{
    /// <summary>
    /// An interface to provide common handling for the show/hide cycle of Android activities.
    /// </summary>
    public interface IViewLifecycle
    {
        /// <summary>
        /// To be called after the calling activity's onResume.
        /// Shows activity's content and begins to subscribe for events.
        /// </summary>
        /// <param name="workflow">
        /// Determines whether the activity is a part of a workflow or not.
        /// Some activities change their behaviors in regards the GNSS connection stages when 
        /// there is a workflow in progress.
        /// </param>
        void Show(ReceiverWorkflow workflow);

        /// <summary>
        /// To be called before the calling activity's onPause.
        /// Hides activity's content and unsubscribes from all the events.
        /// </summary>
        /// <param name="workflow">
        /// Determines whether the activity is a part of a workflow or not.
        /// Some activities change their behaviors in regards the GNSS connection stages when 
        /// there is a workflow in progress.
        /// </param>
        void Hide(ReceiverWorkflow workflow);
    }
}
