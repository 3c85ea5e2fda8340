/*
 * On entry, performs no check of its own and moves straight on to InitializingManagerState.
 */
using System;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public class GNSSDirectServiceCheckState : ReceiverWorkflowManagerStateBase, IStateEnterable
    {
        public GNSSDirectServiceCheckState(Action raiseCheckVersion)
        {

        }

        public void Entered()
        {
            Context.ChangeTo<InitializingManagerState>();
        }
    }
}
