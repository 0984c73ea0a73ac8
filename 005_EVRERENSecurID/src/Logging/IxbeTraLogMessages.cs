/*
 * Holds the fixed English texts the application logs, grouped loosely by server call and by local
 * feature. Most are complete messages. Those containing {0} are composite-format templates that
 * need one argument, for instance through LogContext's params overloads, which pass them to
 * string.Format. A template passed to an overload taking a single string is logged with "{0}" left
 * in place. Formatting a template with no argument raises a FormatException that LogContext
 * swallows, so nothing is written. The fields are static readonly rather than const, so they
 * cannot be used where a compile-time constant is required.
 */
namespace EVREREN.SecurID.Logging
{
    public static class IxbeTraLogMessages
    {
        // General
        public static readonly string ApplicationCaughtException = "Application caught exception: {0}";
        /// <summary>
        /// The one placeholder sits mid-sentence, so the argument appears before "was removed from
        /// device.".
        /// </summary>
        public static readonly string CompanyDataRemoved = "Company data for {0} was removed from device.";
        /// <summary>
        /// These two are label fragments, not complete log lines. The company label begins with a
        /// space and the user label does not, and that difference shows as is wherever they are
        /// joined with other text.
        /// </summary>
        public static readonly string EmailLogsBodyCompanyIDs = " Company IDs:";
        public static readonly string EmailLogsBodyUserIDs = "Email Addresses:";
        public static readonly string EmailLogsSubject = "EVREREN SecurID Authenticate for Windows Logs";
        /// <summary>
        /// Server calls come in groups: a "Request sent" text followed by either a success text or
        /// a failure text. The failure texts for the key, time and policy requests take no
        /// argument.
        /// </summary>
        public static readonly string GetServerPublicKeyRequest = "Request sent: Requested server public key.";
        public static readonly string GetServerPublicKeyResponseFailure = "Failed to get server public key.";
        public static readonly string GetServerPublicKeyResponseSuccess = "Response received: Server public key received.";
        public static readonly string GetServerTimeRequest = "Request sent: Requested server time.";
        public static readonly string GetServerTimeResponseFailure = "Failed to get server time.";
        public static readonly string GetServerTimeResponseSuccess = "Response received: Server time received.";
        public static readonly string GetFactorPoliciesRequest = "Request sent: Requested factor policies.";
        public static readonly string GetFactorPoliciesResponseFailure = "Failed to get factor policies.";
        public static readonly string GetFactorPoliciesResponseSuccess = "Response received: Factor policies received.";
        /// <summary>
        /// Reports one specific server answer rather than a generic failure, so it carries no
        /// reason argument.
        /// </summary>
        public static readonly string MaxDevicesEnrolledResponse = "Response received: User already has a registered device.";
        public static readonly string PushnotificationChannelIsEmpty = "Unable to get push notification channel.";
        public static readonly string PushnotificationChannelChanged = "Push notification channel has changed.";
        public static readonly string RegisterDeviceDeniedResponse = "Response received: Device registration blocked by policy.";
        public static readonly string RegisterDeviceRequest = "Request sent: Register device.";
        /// <summary>
        /// The reason is placed between "Reason: " and a closing period. For example, the argument
        /// "timeout" gives "...unsuccessful. Reason: timeout.", and an argument that already ends
        /// with a period yields two periods.
        /// </summary>
        public static readonly string RegisterDeviceResponseFailure = "Response received: Device registration unsuccessful. Reason: {0}.";
        public static readonly string RegisterDeviceResponseSuccess = "Response received: Device registration succeeded.";
        public static readonly string RetrieveStoredNotificationsRequest = "Request sent: Retrieve stored notifications.";
        public static readonly string RetrieveStoredNotificationsResponseFailure = "Response received: Retrieve stored notifications unsuccessful.";
        public static readonly string RetrieveStoredNotificationsResponseSuccess = "Response received: Retrieve stored notifications succeeded.";
        /// <summary>
        /// The Tokencode PIN texts describe local events, not server calls, so none starts with
        /// "Request sent" or "Response received".
        /// </summary>
        public static readonly string TokencodeForgotPin = "Forgot PIN option selected for Authenticate Tokencode.";
        public static readonly string TokencodePinCreated = "Authenticate Tokencode PIN created.";
        public static readonly string TokencodePinLocked = "Authenticate Tokencode PIN locked.";
        public static readonly string TokencodePinNotVerified = "Invalid PIN entered for Authenticate Tokencode.";
        /// <summary>
        /// Takes the new minimum length as its one argument; for example, 6 gives "...minimum PIN
        /// length set to 6.".
        /// </summary>
        public static readonly string TokencodePinLengthPolicyChanged = "Authenticate Tokencode settings changed: Authenticate Tokencode minimum PIN length set to {0}.";
        public static readonly string TokencodePinLengthPolicyNotSatisfied = "Authenticate Tokencode PIN does not meet length requirements.";
        /// <summary>
        /// The disabled and enabled texts form a pair that describes the same setting in its two
        /// states.
        /// </summary>
        public static readonly string TokencodePinPolicyDisabled = "Authenticate Tokencode settings changed: Additional authentication not required to view tokencode.";
        public static readonly string TokencodePinPolicyEnabled = "Authenticate Tokencode settings changed: Additional authentication required to view tokencode.";
        public static readonly string TokencodePinReset = "Authenticate Tokencode PIN reset.";
        public static readonly string TokencodePinVerified = "Authenticate Tokencode PIN verified.";
        public static readonly string UnexpectedError = "An unexpected error occurred.";
        /// <summary>
        /// The unregister texts speak of deleting a company on the hosted service. The failure
        /// variant takes a reason, like the registration failure.
        /// </summary>
        public static readonly string UnregisterDeviceRequest = "Request sent: Delete company request sent to hosted service.";
        public static readonly string UnregisterDeviceResponseFailure = "Response received: Company deletion unsuccessful. Reason: {0}.";
        public static readonly string UnregisterDeviceResponseSuccess = "Response received: Hosted service deleted company.";
        public static readonly string UpdateDeviceRequest = "Request sent: Update device request sent to hosted service.";
        public static readonly string UpdateDeviceResponseFailure = "Response received: Update device unsuccessful. Reason: {0}.";
        public static readonly string UpdateDeviceResponseSuccess = "Response received: Hosted service updated device.";
        /// <summary>
        /// The DS100 profile texts follow the same pattern as device update: a request, a success,
        /// and a failure with a reason.
        /// </summary>
        public static readonly string UpdateDS100DeviceProfileRequest = "Request sent: Update DS100 device profile request sent to hosted service.";
        public static readonly string UpdateDS100DeviceProfileResponseFailure = "Response received: Update DS100 device profile unsuccessful. Reason: {0}.";
        public static readonly string UpdateDS100DeviceProfileResponseSuccess = "Response received: Hosted service updated DS100 device profile.";
        /// <summary>
        /// The firmware texts have no request counterpart and cover three outcomes: success,
        /// failure with a reason, and cancellation.
        /// </summary>
        public static readonly string UpdateDS100FirmwareFailure = "Update DS100 firmware unsuccessful. Reason: {0}.";
        public static readonly string UpdateDS100FirmwareSuccess = "Update DS100 firmware successful.";
        public static readonly string UpdateDS100FirmwareCanceled = "Update DS100 firmware canceled.";
        public static readonly string UserNotFoundResponse = "Response received: Invalid Email Address.";
        /// <summary>
        /// Verify Approve and Verify Biometric each have three request texts, one per user choice,
        /// plus a shared pair of response texts. The caller picks the request text that matches the
        /// user's action.
        /// </summary>
        public static readonly string VerifyApproveRequestApprove = "Request sent: Verify Approve sent to hosted service. User approved request.";
        public static readonly string VerifyApproveRequestDeny = "Request sent: Verify Approve sent to hosted service. User denied request.";
        public static readonly string VerifyApproveRequestCancel = "Request sent: Verify Approve sent to hosted service. User canceled request.";
        public static readonly string VerifyApproveResponseFailure = "Response received: Verify Approve unsuccessful.";
        public static readonly string VerifyApproveResponseSuccess = "Response received: Verify Approve succeeded.";
        public static readonly string VerifyBiometricRequestVerified = "Request sent: Verify Biometric sent to hosted service. User verified request.";
        public static readonly string VerifyBiometricRequestNotVerified = "Request sent: Verify Biometric sent to hosted service. User failed to verify request.";
        public static readonly string VerifyBiometricRequestCanceled = "Request sent: Verify Biometric sent to hosted service. User canceled request.";
        public static readonly string VerifyBiometricResponseFailure = "Response received: Verify Biometric unsuccessful.";
        public static readonly string VerifyBiometricResponseSuccess = "Response received: Verify Biometric succeeded.";
        /// <summary>
        /// The four availability texts each name a distinct state of the biometric device, and none
        /// takes an argument.
        /// </summary>
        public static readonly string WindowsHelloAvailabilityDeviceBusy = "The biometric verifier device is performing an operation and is unavailable.";
        public static readonly string WindowsHelloAvailabilityDisabledByPolicy = "Group policy has disabled the biometric verifier device.";
        public static readonly string WindowsHelloAvailabilityDeviceNotPresent = "There is no biometric verifier device available.";
        public static readonly string WindowsHelloAvailabilityNotConfiguredForUser = "A biometric verifier device is not configured for this user.";
        /// <summary>
        /// The Windows Hello step-up texts cover cancel, failure and success, with no argument in
        /// any of them.
        /// </summary>
        public static readonly string WindowsHelloVerificationCancelForStepUp = "Windows Hello verification canceled for additional authentication.";
        public static readonly string WindowsHelloVerificationFailureForStepUp = "Windows Hello verification unsuccessful for additional authentication.";
        public static readonly string WindowsHelloVerificationSuccessForStepUp = "Windows Hello verification succeeded for additional authentication.";
        /// <summary>
        /// The enrollment texts repeat the request, success and failure-with-reason pattern, with
        /// "otp" in lower case in all three.
        /// </summary>
        public static readonly string EnrollDS100OtpRequest = "Request sent: Enroll DS100 otp.";
        public static readonly string EnrollDS100OtpResponseFailure = "Response received: Enroll DS100 otp unsuccessful. Reason: {0}.";
        public static readonly string EnrollDS100OtpResponseSuccess = "Response received: Enroll DS100 otp succeeded.";
    }
}
