/*
 * Base data for a permission request: the requesting app's name, the receiver's name, and two wait
 * handles. The permission form answers by setting AllowId or DenyId. Both start null, so the
 * creator must assign them before a form calls Set on them.
 */
using System;
using System.Threading;

namespace Brimeto.GNSSDirectUIInvoker
{
    public abstract class RequestInfo
    {
        private string requestingAppName;

        public string RequestingAppName
        {
            get { return requestingAppName; }
            set { requestingAppName = value; }
        }

        private string receiverName;

        public string ReceiverName
        {
            get { return receiverName; }
            set { receiverName = value; }
        }

        private EventWaitHandle allowId;

        public EventWaitHandle AllowId
        {
            get { return allowId; }
            set { allowId = value; }
        }

        private EventWaitHandle denyId;

        public EventWaitHandle DenyId
        {
            get { return denyId; }
            set { denyId = value; }
        }

        public RequestInfo()
        {
            // The app name starts empty, while the receiver name stays null until assigned.
            RequestingAppName = String.Empty;
            AllowId = null;
            DenyId = null;
        }
    }
}
