using System.Text;
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json;
using Windows.ApplicationModel.Background;
using Windows.Networking.PushNotifications;
using EVREREN.SecurID;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Services;

namespace BackgroundTasks
{
    /// <summary>
    /// Run by the push trigger App registers: has the helper fetch the auth challenge the raw
    /// notification names, and shows it as a toast whose buttons App hands to
    /// NotificationService.ProcessToastActivation.
    /// </summary>
    public sealed class RawNotificationBackgroundTask : IBackgroundTask
    {
        #region IBackgroundTask

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            var notification = (RawNotification)taskInstance.TriggerDetails;
            PrivoDorHelperRequest.Send(taskInstance, "GetAuthChallenge", Encoding.UTF8.GetBytes(notification.Content),
                reply => ShowToast(JsonConvert.DeserializeObject<SerializableAuthChallenge>(Encoding.UTF8.GetString(reply.Payload))));
        }

        #endregion IBackgroundTask

        /// <summary>
        /// Offers the buttons the in-app card offers (MfaAuthenticatorsViewModel.PushNotificationState):
        /// Deny always; for UPRequired, Approve, or PromptApprove where a Choice or Input code must
        /// be given in the app; for UVRequired, PromptBiometric, as Windows Hello runs in the app.
        /// </summary>
        private static void ShowToast(SerializableAuthChallenge challenge)
        {
            bool hasCode = !string.IsNullOrEmpty(challenge.ConfirmCode);
            bool codeInApp = hasCode && (challenge.ConfirmMethod == AuthChallengeConfirmationMethod.Choice || challenge.ConfirmMethod == AuthChallengeConfirmationMethod.Input);
            ToastAction approve = challenge.AuthChallengeType != AuthChallengeType.UPRequired ? ToastAction.PromptBiometric
                : codeInApp ? ToastAction.PromptApprove : ToastAction.Approve;

            new ToastContentBuilder()
                .AddText(Resources.PushNotificationHeadingText)
                .AddText(challenge.ApplicationName)
                .AddText(codeInApp ? Resources.SecurIDPushNotificationFedRampText
                    : hasCode ? $"{Resources.SecurIDFedRampText_Label} {challenge.ConfirmCode}" : Resources.SecurIDPushNotification_Text)
                .AddButton(approve == ToastAction.PromptBiometric ? Resources.PushNotificationUseBioBtnText : Resources.PushNotificationApproveBtnText,
                    ToastActivationType.Foreground, Arguments(approve, challenge))
                .AddButton(Resources.PushNotificationRejectBtnText, ToastActivationType.Foreground, Arguments(ToastAction.Deny, challenge))
                .Show();
        }

        private static string Arguments(ToastAction action, SerializableAuthChallenge challenge)
        {
            return JsonConvert.SerializeObject(new NotificationActionArgs { Action = action, SerializableAuthChallenge = challenge });
        }
    }
}
