/*
 * Android application class that starts MvvmCross with the shared App and its Setup. After base
 * startup it stores itself in the static Current property, so other code can reach the running
 * instance and its ReceiverWorkflow.
 */
using Android.App;
using Android.Runtime;
using MvvmCross.Platforms.Android.Views;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.UI.Common;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid
{
    [Application]
    public class GNSSStatusApplication : MvxAndroidApplication<Setup<Common.Application.App>, Common.Application.App>
    {
        private ReceiverWorkflow _receiverWorkflow;

        /// <summary>
        /// Used to track the state of the connection.
        /// </summary>
        public ReceiverWorkflow ReceiverWorkflow { get => _receiverWorkflow; set => _receiverWorkflow = value; }

        public static GNSSStatusApplication Current { get; set; }

        /// <summary>
        /// Xamarin.Android needs this constructor signature to create the managed object for an
        /// existing Java object.
        /// </summary>
        public GNSSStatusApplication(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Current = this;
        }
    }
}
