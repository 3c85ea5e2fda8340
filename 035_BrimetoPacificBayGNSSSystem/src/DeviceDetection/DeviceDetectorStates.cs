/*
 * Defines the concrete states of the detection state machine, each doing its work in Change and
 * moving on by calling context.Change with the next state and the shared Param.
 * StartDetectionState logs the recognisers and hands over to BeginAttemptState. BeginAttemptState
 * starts every recogniser and, when the connection can send data, an attempt timer. A timeout
 * leads to AttemptTimeoutState, which stops them and then either retries or gives up. The result
 * states stop the timer and publish one outcome through the context. Any state that finds its data
 * missing diverts to UnexpectedEndOfConnectionState, which stops the recognisers and ends in
 * AbortedState.
 */
using System.Linq;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.DeviceDetection
{
    /// <summary>
    /// Initial state. Lists the installed recognisers and moves on to
    /// the first detection attempt.
    /// </summary>
    public class StartDetectionState : DeviceDetectorState
    {
        /// <summary>
        /// This state only logs and moves on. Its one check is Param, which StartStateMachine sets
        /// on the initial state before calling Change.
        /// </summary>
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<StartDetectionState>(this).Debug("[StartDetectionState] Start");

            if (Param == null)
            {
                Log.Instance<StartDetectionState>(this).Debug("[StartDetectionState] Stop");
                // Param is null here, so UnexpectedEndOfConnectionState also receives null and, as
                // written, stops nothing and makes no further transition.
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }

            Log.Instance<StartDetectionState>(this).Debug("[StartDetectionState] Installed Recognisers:");
            foreach (IDeviceRecogniser r in Param.Recognisers)
            {
                Log.Instance<StartDetectionState>(this).Debug("[StartDetectionState] " + r.Description);
            }

            // move on to begin attempting
            Log.Instance<StartDetectionState>(this).Debug("[StartDetectionState] Stop");
            context.Change(new BeginAttemptState(), Param);
        }
    }

    /// <summary>
    /// State that activates the recogniser
    /// </summary>
    public class BeginAttemptState : DeviceDetectorState
    {
        /// <summary>
        /// Runs once per attempt, starting from the same shared Param each time, so the attempt
        /// count carries over between attempts.
        /// </summary>
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<BeginAttemptState>(this).Debug("[BeginAttemptState] Start");

            if (Param == null || Param.Detector == null)
            {
                Log.Instance<BeginAttemptState>(this).Debug("[BeginAttemptState] Stop");
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }

            // An exhausted budget goes straight to NotDetectedState without starting any
            // recogniser.
            if (Param.AttemptsRemaining == 0)
            {
                Log.Instance<BeginAttemptState>(this).Debug("[BeginAttemptState] Stop");
                context.Change(new NotDetectedState(), Param);
                return;
            }

            // Every recogniser is restarted on every attempt, and before each restart after the
            // first, AttemptTimeoutState has called OnStop on it.
            foreach (IDeviceRecogniser recogniser in Param.Recognisers)
            {
                Log.Instance<BeginAttemptState>(this).Debug("[BeginDetectionState] OnStart: " + recogniser.Description);
                recogniser.OnStart();
            }

            IConnection connection = Param.Detector.Connection;
            // -1 stands for "no timeout" and is the value kept when the connection is null or
            // cannot send data.
            int maxAttemptTime = -1;
            // The timeout is the largest MinAttemptTimeMS over all recognisers, read through the
            // context's current state, so each recogniser gets at least its own minimum. For
            // example, minimums of 500 and 2000 ms give a 2000 ms timer. Max needs a non-empty
            // list, and StartStateMachine refuses to start with no recognisers installed.
            if (connection != null && connection.CanSendData)
            {
                // attempt timeouts are only raised when the connection can send data
	            maxAttemptTime = context.State.Param.Recognisers.Max(x => x.MinAttemptTimeMS);
            }

            // Without a timer this method returns with no transition, leaving the attempt open
            // until the context is changed by some other route.
            if (maxAttemptTime > -1)
            {
                // wait for something to happen from the above recognisers, with a timeout
                context.StartAttemptTimer(maxAttemptTime);
            }

            Log.Instance<BeginAttemptState>(this).Debug("[BeginAttemptState] Stop");
        }
    }

    /// <summary>
    /// State that handles attempt timeout
    /// </summary>
    public class AttemptTimeoutState : DeviceDetectorState
    {
        /// <summary>
        /// The recognisers are stopped before the count is lowered, so none keep running into the
        /// next attempt or into NotDetectedState.
        /// </summary>
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<AttemptTimeoutState>(this).Debug("[AttemptTimeoutState] Start");
            if (Param == null)
            {
                Log.Instance<AttemptTimeoutState>(this).Debug("[AttemptTimeoutState] Stop");
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }

            foreach (IDeviceRecogniser recogniser in Param.Recognisers)
            {
                Log.Instance<AttemptTimeoutState>(this).Debug("[BeginDetectionState] OnStop: " + recogniser.Description);
                recogniser.OnStop();
            }

            // With the starting budget of three, the first and second timeouts take the count from
            // 3 to 2 and from 2 to 1, each looping back to BeginAttemptState. The third timeout
            // takes it from 1 to 0 and ends detection, so there are three attempts in all.
            Param.AttemptsRemaining--;
            if (Param.AttemptsRemaining == 0)
            {
                Log.Instance<AttemptTimeoutState>(this).Debug("[AttemptTimeoutState] Stop");
                context.Change(new NotDetectedState(), Param);
                return;
            }

            Log.Instance<AttemptTimeoutState>(this).Debug("[AttemptTimeoutState] Stop");
            context.Change(new BeginAttemptState(), Param);
        }
    }

    /// <summary>
    /// Device detected state. Publish the detected event.
    /// </summary>
    public class DetectedState : DeviceDetectorState
    {
        /// <summary>
        /// The timer is stopped before publishing, so a pending timeout cannot move the machine on
        /// after a detection.
        /// </summary>
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<DetectedState>(this).Debug("[DetectedState] Start");
            if (Param == null || Param.DeviceInfo == null)
            {
                Log.Instance<DetectedState>(this).Debug("[DetectedState] Stop");
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }

            context.StopAttemptTimer();
            // The detector subscribes OnDetected to the context's Detected event. That handler,
            // like the others, publishes only the first outcome and suspends the connection before
            // raising DetectionCompleted.
            context.PublishDetected(Param.DeviceInfo);

            Log.Instance<DetectedState>(this).Debug("[DetectedState] Stop");
        }
    }

    /// <summary>
    /// Device not detected state. Publish the not detected event.
    /// </summary>
    public class NotDetectedState : DeviceDetectorState
    {
        /// <summary>
        /// Recognisers are not stopped here. On the timeout path, AttemptTimeoutState has already
        /// stopped them, and when BeginAttemptState finds no attempts left, none were started.
        /// </summary>
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<NotDetectedState>(this).Debug("[NotDetectedState] Start");
            if (Param == null || Param.DeviceInfo == null)
            {
                Log.Instance<NotDetectedState>(this).Debug("[NotDetectedState] Stop");
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }

            context.StopAttemptTimer();
            context.PublishNotDetected(Param.DeviceInfo);

            Log.Instance<NotDetectedState>(this).Debug("[NotDetectedState] Stop");
        }
    }

    /// <summary>
    /// Device not supported state. Publish the not supported event.
    /// </summary>
    public class NotSupportedState : DeviceDetectorState
    {
        /// <summary>
        /// The order is timer, then every recogniser, then publish, so nothing is left running once
        /// the result is out.
        /// </summary>
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<NotSupportedState>(this).Debug("[NotSupportedState] Start");
            if (Param == null || Param.DeviceInfo == null)
            {
                Log.Instance<NotSupportedState>(this).Debug("[NotSupportedState] Stop");
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }

            context.StopAttemptTimer();

            foreach (IDeviceRecogniser recogniser in Param.Recognisers)
            {
                Log.Instance<NotSupportedState>(this).Debug("[NotSupportedState] OnStop: " + recogniser.Description);
                recogniser.OnStop();
            }

            context.PublishNotSupported(Param.DeviceInfo);

            Log.Instance<NotSupportedState>(this).Debug("[NotSupportedState] Stop");
        }
    }

    /// <summary>
    /// Device failed firmware check state. Publish the failed firmware check event.
    /// </summary>
    public class FailedFirmwareCheckState : DeviceDetectorState
    {
        /// <summary>
        /// Follows the same order as NotSupportedState, publishing whatever DeviceInfo the shared
        /// data holds at this point.
        /// </summary>
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<FailedFirmwareCheckState>(this).Debug("[FailedFirmwareCheckState] Start");

            if (Param == null || Param.DeviceInfo == null)
            {
                Log.Instance<FailedFirmwareCheckState>(this).Debug("[FailedFirmwareCheckState] Stop");
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }

            context.StopAttemptTimer();

            foreach (IDeviceRecogniser recogniser in Param.Recognisers)
            {
                Log.Instance<FailedFirmwareCheckState>(this).Debug("[FailedFirmwareCheckState] OnStop: " + recogniser.Description);
                recogniser.OnStop();
            }

            context.PublishFailedFirmwareCheck(Param.DeviceInfo);

            Log.Instance<FailedFirmwareCheckState>(this).Debug("[FailedFirmwareCheckState] Stop");
        }
    }

    /// <summary>
    /// Aborted device detection state
    /// </summary>
    public class AbortedState : DeviceDetectorState
    {
        /// <summary>
        /// Abort can arrive at any point, so this state does not rely on its own Param. It reads
        /// the context's current state instead and copes with that state, or its Param, being null.
        /// </summary>
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<AbortedState>(this).Debug("[AbortedState] Start");

            // since abort can be invoked at any time, including after a normal detection / not found
            // we have to have check at 1 or more places to ensure nothign is left hanging around
            context.StopAttemptTimer();

            // This stays null when no state data is reachable, in which case PublishAborted
            // receives null.
            IDeviceInfo deviceInfo = null;
            DeviceDetectorState state = context.State;
            // check for existence of param and recognisers
            if (state != null && state.Param != null)
            {
                foreach (IDeviceRecogniser recogniser in state.Param.Recognisers)
                {
                    Log.Instance<AbortedState>(this).Debug("[AbortedState] OnStop: " + recogniser.Description);
                    recogniser.OnStop();
                }

                deviceInfo = state.Param.DeviceInfo;
            }
            

            // abort callers state machine, no matter how far we got
            context.PublishAborted(deviceInfo);
            Log.Instance<AbortedState>(this).Debug("[AbortedState] Stop");
        }
    }

    /// <summary>
    /// The responsibility is to terminate a state machine when EOC
    /// received
    /// </summary>
    public class UnexpectedEndOfConnectionState : DeviceDetectorState
    {
        /// <summary>
        /// This is the common exit for every state that found its Param or its contents missing.
        /// </summary>
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<UnexpectedEndOfConnectionState>(this).Debug("[UnexpectedEndOfConnectionState] Start");

            // With a null Param, nothing is stopped and no AbortedState follows, so this path
            // publishes no outcome.
            if (Param != null)
            {
                // stop all of the recogniser processors
                foreach (IDeviceRecogniser recogniser in Param.Recognisers)
                {
                    Log.Instance<UnexpectedEndOfConnectionState>(this).Debug("[UnexpectedEndOfConnectionState] OnStop: " + recogniser.Description);
                    recogniser.OnStop();
                }

                // abort with error published later on
                Log.Instance<UnexpectedEndOfConnectionState>(this).Debug("[UnexpectedEndOfConnectionState] Stop");
                // The same Param goes on to AbortedState, which stops the recognisers it finds
                // through the context's current state.
                context.Change(new AbortedState(), Param);
            }
        }
    }
}
