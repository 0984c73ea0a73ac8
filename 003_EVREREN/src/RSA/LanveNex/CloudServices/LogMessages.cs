/*
 * Holds fixed log texts as string constants; callers fill the {0} and {1} slots with
 * string.Format, as NetworkClient does with the aliasmap endpoint before appending the company ID.
 * The first group serves app events and email body labels, the second the homing-service and DNS
 * TXT lookups.
 */
namespace EVREREN.SecurID.CloudServices
{
    // external -- for log emails from app
    internal static class LogMessages
    {
        public const string AlertDisplayed = "Alert displayed: {0}";
        public const string ApplicationLaunched = "The app was started.";
        public const string ApplicationResumed = "The app was resumed.";
        public const string ApplicationSuspended = "The app was suspended.";
        /// <summary>
        /// Needs two arguments, old version first and then new; formatting it with only one
        /// argument throws FormatException.
        /// </summary>
        public const string ApplicationUpgraded = "The app was upgraded from version {0} to version {1}.";
        public const string SdkUpgraded = "The sdk was upgraded from version {0} to version {1}.";
        public const string EmailLogsBodyAppVersion = "App Version:";
        public const string EmailLogsBodyDeviceModel = "Device Model:";
        public const string EmailLogsBodyDeviceName = "Device Name:";
        public const string EmailLogsBodyNotAvailable = "[not available]";
        public const string EmailLogsBodyOSVersion = "OS Version:";

        // internal -- for log emails from sdk
        public const string HomeServiceDnsTxtRequestErrorRecordInvalid = "Response received: Requested DNS TXT record from " + "{0}" + " not received. DNS record is invalid.";
        public const string HomeServiceDnsTxtRequestErrorRecordNotFound = "Response received: Requested DNS TXT record from " + "{0}" + " not received. DNS record not found.";
        public const string HomeServiceDnsTxtRequestErrorRetrievalFailed = "Response received: Requested DNS TXT record from " + "{0}" + " not received.";
        public const string HomeServiceDnsTxtRequestErrorUnavailable = "Response received: Requested DNS TXT record from " + "{0}" + " not received. DNS unavailable.";
        public const string HomeServiceDnsTxtRequestRetrievalSuccess = "Response received: Requested DNS TXT record from " + "{0}" + " received.";
        public const string HomeServiceDnsTxtRequestRetrieve = "Request sent: Requested DNS TXT record from " + "{0}" + ".";
        public const string HomeServiceGetRequestRetrieveHomeServerUrl = "Request sent: Requested hosted service URL " + "{0}" + ".";
        public const string HomeServiceRetrievalErrorInformationRetrievalFailed = "Response received: Hosted service URL " + "{0}" + " not received.";
        public const string HomeServiceRetrievalInformationRetrievalSuccess = "Response received: Hosted service URL " + "{0}" + " received.";
        /// <summary>
        /// Declared static readonly rather than const, so it cannot be used where a constant
        /// expression is required, such as an attribute argument or a switch case label.
        /// </summary>
        public static readonly string MessageDisplayed = "Message displayed: {0}";
    }
}
