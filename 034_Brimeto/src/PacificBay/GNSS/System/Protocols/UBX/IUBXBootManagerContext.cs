/*
 * Gives the UBX boot states what they need: switching the current state with its data through
 * Change, raising the boot start, phase-1, completion and failure events through the Publish
 * methods, and starting or stopping a timeout timer.
 */
using System;

using Brimeto.PacificBay.Core;

using Brimeto.PacificBay.GNSS.System.GNSS.Data;

using Brimeto.PacificBay.GNSS.System.Protocols;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    internal interface IUBXBootManagerContext
    {
        //// Events.
        event ProtectedEventHandler BootStart;

        event ProtectedEventHandler<String> BootPhase1;

        event ProtectedEventHandler<IReceiverInfo, UBXReceiverCapabilities> BootComplete;

        event ProtectedEventHandler BootFailed;

        //// Properties.
        UBXBootManagerState State { get; set; }

        //// Member functions.

        void Change(UBXBootManagerState newState, UBXBootManagerStateData param);

        void PublishBootStart();

        void PublishBootPhase1(String deviceID);

        void PublishBootComplete(IReceiverInfo deviceInfo, UBXReceiverCapabilities capabilities);

        void PublishBootFailed();

        void StartTimer(Int32 timeoutPeriodMS);

        void StopTimer();
    }
}
