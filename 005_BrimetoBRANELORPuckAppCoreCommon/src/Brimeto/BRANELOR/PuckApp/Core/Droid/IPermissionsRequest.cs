/*
 * Describes a pending permission request: the code it was issued under, and a blocking wait,
 * either untimed or limited to a timeout in milliseconds, that returns a bool.
 */
using Android.Content.PM;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Droid
{
    public interface IPermissionsRequest
    {
        #region ---------- Properties ----------

        /// <summary>
        /// LocationServicesPermissionsCheckState compares this code with its own constant to ignore
        /// completions of other requests.
        /// </summary>
        int RequestCode { get; }

        #endregion

        #region ---------- Methods ----------

        bool Wait();

        bool Wait(int timeoutMS);

        #endregion
    }
}
