/*
 * Asks Windows Hello to confirm the user before an authentication request for a named app is
 * answered, and turns the outcome into approve or deny. The method checks that a verifier is
 * available, prompts the user, logs the outcome, then clears the dialog and restores the refresh
 * button. When no verifier is available, it marks the notification as still processing, sets the
 * Windows-Hello-not-set flag and shows a dialog with a settings action button.
 */
using MvvmCross.Plugin.Messenger;
using EVREREN.SecurID;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Logging;
using System;
using System.Threading.Tasks;
using PrivoDor.Core.Lang;
using GongSolutions.Wpf.DragDrop;
using System.Windows;
using MvvmCross;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
	{
		private async Task<AuthChallengeResponse> VerifyBiometric(string appName, DateTime timeStamp)
		{
			using (var logContext = new PrivoDorLogContext(_logger, GetType(), "VerifyBiometric"))
			{
				// Starts as Canceled so that an unavailable verifier or an early exception falls
				// through to Deny at the end.
				var result = Windows.Security.Credentials.UI.UserConsentVerificationResult.Canceled;
				try
				{
					var availability = await Windows.Security.Credentials.UI.UserConsentVerifier.CheckAvailabilityAsync();
					if (availability == Windows.Security.Credentials.UI.UserConsentVerifierAvailability.Available)
					{
						// The prompt formats the resource with appName as the first argument and
						// the timestamp, converted to local time, as the second.
						result = await Windows.Security.Credentials.UI.UserConsentVerifier.RequestVerificationAsync(String.Format(Resources.Bio_Metric_Prompt, appName, timeStamp.ToLocalTime()));
						// Each case only logs; result is left as returned and alone decides the
						// value returned below.
						switch (result)
						{
							case Windows.Security.Credentials.UI.UserConsentVerificationResult.Verified:
								logContext.LogInfo("Windows Hello verification is success");
								break;
							case Windows.Security.Credentials.UI.UserConsentVerificationResult.DeviceBusy:
								logContext.LogInfo("Biometric device is busy");
								break;
							case Windows.Security.Credentials.UI.UserConsentVerificationResult.DeviceNotPresent:
								logContext.LogInfo("No biometric device found.");
								break;
							case Windows.Security.Credentials.UI.UserConsentVerificationResult.DisabledByPolicy:
								logContext.LogInfo("Biometric verification is disabled by policy.");
								break;
							case Windows.Security.Credentials.UI.UserConsentVerificationResult.NotConfiguredForUser:
								logContext.LogInfo("The user has no fingerprints registered. Please add a fingerprint to the  fingerprint database and try again.");
								break;
							case Windows.Security.Credentials.UI.UserConsentVerificationResult.RetriesExhausted:
								logContext.LogInfo("There have been too many failed attempts. Fingerprint authentication canceled.");
								break;
							case Windows.Security.Credentials.UI.UserConsentVerificationResult.Canceled:
								logContext.LogInfo("Windows Hello verification is canceled");
								break;
							default:
								logContext.LogInfo("Windows Hello verification is success");
								break;
						}
						// Cleared for every outcome once a verifier has answered, whether or not
						// the user was verified.
						_isNotificationStillProcessing = false;
						this.ClearDialogandRestoreRefreshButton();
					}
					else
					{
						// Set to true here, unlike the available branch, before the settings
						// dialog is shown.
						_isNotificationStillProcessing = true;
						this.ClearDialogandRestoreRefreshButton();
						logContext.LogInfo("Windows Hello is not setup for the machine");
						_isWindowsHelloNotSet = true;
						var param = new DialogNavigateParameter
						{
							Title = Resources.Set_Windows_Pin_Header,
							Message = Resources.Set_Windows_Pin_Message,
							ActionButtonText = Resources.Go_to_Settings_Btn_Txt,
							IsDialogServiceWithActionVisible = true,
						};
						this.UpdateDialogText(param);
					}
				}
				catch (Exception ex)
				{
					// Only the stack trace is logged; a throw before a Verified result is stored
					// leaves result as Canceled, giving Deny.
					logContext.LogError("Caught exception: " + ex.StackTrace);
					this.ClearDialogandRestoreRefreshButton();
				}

				// Only Verified maps to Approve; any other result, such as DeviceBusy or
				// RetriesExhausted, gives Deny.
				return (result == Windows.Security.Credentials.UI.UserConsentVerificationResult.Verified) ? AuthChallengeResponse.Approve : AuthChallengeResponse.Deny;
			}

		}
	}
}
