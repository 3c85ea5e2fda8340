namespace Brimeto.GNSSDirect.Server.Localization
{
    /// <summary>
    /// The change policy's log texts and the packet converter's messages, under the keys their callers use (written from the
    /// key names; {n} are the format arguments the callers pass).
    /// </summary>
    internal static class Strings
    {
        internal const string AddFor_0 = "AddFor {0}";
        internal const string Allow = "Allow";
        internal const string AllowRequest = "Answered by the user";
        internal const string Allow_MismatchedRequest_0 = "Allow: mismatched request {0}";
        internal const string And = "granted";
        internal const string And_RequestWasReset = " and the request was reset";
        internal const string But = "denied";
        internal const string CancelFor_0 = "CancelFor {0}";
        internal const string CannotRelease0For1NoneHeld = "Cannot release {0} for {1}: none held";
        internal const string CannotRelease0For1OnlyHeld = "Cannot release {0} for {1}: only {2} held";
        internal const string ChangePolicyBaseDoingNothing = "Change policy base: doing nothing";
        internal const string Curr = "current";
        internal const string Deny = "Deny";
        internal const string Deny_MismatchedRequest_0 = "Deny: mismatched request {0}";
        internal const string GNSS_Assert_InvalidParameterFormat = "Invalid parameter {0}";
        internal const string GNSS_Assert_InvalidParameterTitle = "Invalid parameter";
        internal const string GNSS_InternetServerTypeUnsupported__0 = "Unsupported internet server type {0}";
        internal const string GNSS_InternetSettingsNull = "The internet settings are null.";
        internal const string GNSS_InvalidBackupRTCSource = "Invalid backup RTC source.";
        internal const string GNSS_InvalidParameter__0 = "Invalid parameter {0}";
        internal const string GNSS_InvalidRTCSource = "Invalid RTC source.";
        internal const string GNSS_OmniSTAROverSBASNotSupported = "OmniSTAR over SBAS is not supported.";
        internal const string GNSS_OmniSTARSettingsNull = "The OmniSTAR settings are null.";
        internal const string GNSS_SBASSettingsNull = "The SBAS settings are null.";
        internal const string GNSS_SettingsMaskFormat = "Settings mask {0}";
        internal const string GNSS_UnableToParseRealtimeSettings = "Unable to parse the realtime settings";
        internal const string GNSS_UnsupportedBackupType__0 = "Unsupported backup type {0}";
        internal const string GetRequestForUserForRequest_0 = "GetRequestForUser after {0} ms for request from {1}";
        internal const string GetRequestForUserRequest_0 = "GetRequestForUser request {0}";
        internal const string HandlingReply0_Grant_1_2_FromUserInComment_3 = "Handling reply to {0} request of {1}: {2}, comment: {3}";
        internal const string HandlingResponse = "Handling response";
        internal const string InitialRequest = "InitialRequest";
        internal const string InitialRequestDesiredModification = "Initial request: desired modification";
        internal const string Method_0_2 = "ReleaseHold {0} {1}";
        internal const string Outdated = "outdated";
        internal const string ProcessRequest = "ProcessRequest";
        internal const string ProcessRequest_ChangePolicy_WasCanceled = "Change policy: the request was canceled";
        internal const string ProcessRequest_HeldRequestPending = "A held request is pending";
        internal const string ProcessRequest_NewRequest_MatchesExisting = "New request matches the existing one";
        internal const string ProcessRequest_NewRequest_NotMatching = "New request does not match the pending one";
        internal const string ProcessRequest_SameRequest = "Same requestor made a new request";
        internal const string ProcessRequest_TimeoutExpired = "Timeout expired";
        internal const string ReceivedExtraRelease = "Received an extra release from {0}";
        internal const string ResponseToRequestCommonCleanup_0 = "Response to request: common cleanup{0}";
        internal const string StartingIntitialRequestFrom_0_WithGuid_1 = "Starting request from {0} with Guid {1}";
        internal const string TimeoutReceived_Client_0_Cancel = "Timeout received: client {0} released";
        internal const string TimerExpired = "Timer expired";
        internal const string VerifyingPermissionForRequest = "Verifying permission for request";
        internal const string _0_DoingInitialCurrentRequestStart = "Starting the current request{0}";
    }
}
