using PrivoDor.Storage.DataAccess.Models;
using System;
using System.Collections.Generic;

namespace PrivoDor.Storage.DataAccess.DataServices
{
    /// <summary>
    /// The app's local settings: tile order, licence acceptance, last PIN policy, PIN state, the
    /// push channel and the pending push notifications. A Get of a single setting returns an
    /// empty model when nothing is stored yet.
    /// </summary>
    public interface ISecurIDAccessClientDb : IDisposable
    {
        void Initialize();

        AuthenticatorsListModel GetAuthenticatorsList();
        void SetAuthenticatorsList(AuthenticatorsListModel authenticatorsListModel);
        void UpdateStorageToAddOnTop(string uniqueId);
        void UpdateStorageToAddOnBottom(string uniqueId);

        EulaModel GetEulaSettings();
        void SetEulaSettings(EulaModel eulaModel);

        DbUpdatePolicyModel GetLastPolicyUpdate();
        void SetLastPolicyUpdateTime(DbUpdatePolicyModel dbUpdatePolicyModel);
        void RemoveLastPolicyUpdateTime(DbUpdatePolicyModel dbUpdatePolicyModel);

        DbPinManagementModel GetDbPinManagementModel();
        void SetDbPinManagementModel(DbPinManagementModel dbPinManagementModel);

        PushNotificationChannelModel GetPushNotificationChannel();
        void SetPushNotificationChannel(PushNotificationChannelModel pushNotificationChannelModel);

        NotificationModel GetNotificationByRefId(string refId);
        NotificationModel GetNotification(string tenant, string userUuid);
        IEnumerable<NotificationModel> GetNotifications(bool removeExpired);
        void AddOrUpdateNotifications(NotificationModel notificationModel);
        void RemoveNotifications(NotificationModel notificationModel);
    }
}
