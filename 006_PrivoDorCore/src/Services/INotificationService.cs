using EVREREN.SecurID;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Networking.PushNotifications;

namespace PrivoDor.Core.Services
{
    /// <summary>
    /// Push notifications: the channel, the pending challenges with their remaining seconds and
    /// the answers given from a toast (NotificationService).
    /// </summary>
    public interface INotificationService
    {
        bool IsPushNotificationChannelOpen { get; }
        OtpAuthPinProtectionToken OtpAuthProtectionToken { get; set; }

        void AddAuthChallangeAndSecondsRemaining(String RefId, AuthChallenge ac, int secondsRemaining);
        AuthChallenge GetAuthChallangeForRefId(String RefId, bool Remove = false);
        void AddAuthChallengeAndSecondsRemaining((string, AuthChallenge, int) refIdAuthChallengeAndSecondsRemaining);
        int GetSecondsRemainingRefId(String RefId);
        void UpdateSecondsRemainingRefId(String refId, int countSeconds);
        void OpenPushNotificationChannelIfNecessary();
        Task OpenPushNotificationChannelIfNecessaryAsync(Action<PushNotificationChannel, PushNotificationReceivedEventArgs> onPushNotificationReceivedCallback);
        Task RenewPushNotificationChannelAsync();
        string GetCurrentPushNotificatonUri();
        void RemoveNotification(String RefId);
        List<Notification> GetPendingNotifications(bool bRemoveExpired);
        void ProcessToastActivation(string toastActivation);
    }
}
