/*
 * On entry, raises the permission-checked callback and then moves on to InitializingManagerState.
 * Nothing returned from the callback affects which state follows.
 */
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using System;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public class LocationServicesPermissionsCheckState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        private readonly Action raisePermissionChecked;
        private IAppSettingsManager settingsManager;

        public LocationServicesPermissionsCheckState(Action raisePermissionChecked, IAppSettingsManager settingsManager)
        {
            this.raisePermissionChecked = raisePermissionChecked;
            this.settingsManager = settingsManager;
        }

        public void Entered()
        {
            string locationServicesNotRecognizedErrorMessage = Catalog.GetString("LocationServicesNotRecognizedErrorMessage", VernacularSource.CentimetrixPuckApp);

            // The callback runs before the transition is requested, so listeners hear of the check
            // before the connection attempt starts.
            raisePermissionChecked();
            Context.ChangeTo<InitializingManagerState>();
        }
    }
}
