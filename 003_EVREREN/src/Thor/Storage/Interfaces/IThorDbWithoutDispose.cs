namespace Thor.Storage.Interfaces
{
    using System.Collections.Generic;
    using Thor.Storage.Models;

    /// <summary>
    /// The operations of the local Thor database, implemented by ThorDb and by the StorageService facade.
    /// </summary>
    public interface IThorDbWithoutDispose
    {
        void MigrateDatabase();
        DeviceInfoSettings GetDeviceInfoSettings();
        void SetDeviceInfoSettings(DeviceInfoSettings deviceInfoSettings);
        EulaSettings GetEulaSettings();
        void SetEulaSettings(EulaSettings eulaSettings);
        bool? GetAnalyticsOptedOutSetting();
        void SetAnalyticsOptedOutSetting(bool? optedOut);
        PushNotificationChannelUriSettings GetPushNotificationChannelUriSettings();
        void SetPushNotificationChannelUriSettings(PushNotificationChannelUriSettings pushNotificationChannelUriSettings);
        uint GetAndIncrementNextToastNotificationId();
        PinSettings GetPinSettings();
        void SetPinSettings(PinSettings pinSettings);
        string GetSerializedAppVersion();
        void SetSerializedAppVersion(string serializedAppVersion);
        bool AnyUserCompanies();
        int GetUserCompanyCount();
        IList<TenantModel> GetTenants();
        void UpdateAliasNameIfNeeded(TenantModel tenant, string aliasName);
        void UpdateTenant(TenantModel tenant);
        IList<UserCompanyModel> GetUserCompanies();
        bool UserCompanyExists(string companyId, string userId);
        bool UserCompanyWithDifferentUserExists(string companyId, string userId);
        UserCompanyModel GetUserCompany(string companyId, string userUuid);
        void AddUserCompany(UserCompanyModel userCompany);
        void UpdateUserCompany(UserCompanyModel userCompany);
        void RemoveUserCompany(UserCompanyModel userCompany);
        void UpdateFactorPolicy(UserCompanyModel userCompany);
        void AddOrUpdateNotifications(NotificationsModel notifications);
        void RemoveNotifications(NotificationsModel notifications);
        NotificationsModel GetNotifications(string tenant);
    }
}
