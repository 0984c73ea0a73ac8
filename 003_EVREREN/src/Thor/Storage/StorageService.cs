using System.Collections.Generic;
using Thor.Storage.Interfaces;
using Thor.Storage.Models;

namespace Thor.Storage;

/// <summary>
/// Facade over the local database: every member creates its own IThorDb through the factory, runs
/// one call and disposes it before returning, so no context or connection outlives a call and
/// nothing is shared between calls. Consecutive calls are therefore separate units of work; a read
/// followed by a write from the caller is not atomic.
/// </summary>
public class StorageService : IStorageService, IThorDbWithoutDispose
{
    /// <summary>
    /// The only state held; the class keeps no open context, so instances can be created freely and
    /// each call sees the current database contents.
    /// </summary>
    private readonly IThorDbFactory _thorDbFactory;

    public StorageService()
    {
        // The factory is constructed here rather than injected, so every StorageService instance
        // uses the same concrete ThorDbFactory.
        _thorDbFactory = new ThorDbFactory();
    }

    /// <summary>
    /// Creates the thor database.
    /// </summary>
    public IThorDb CreateThorDb()
    {
        // Unlike every other member, this hands the context to the caller without a using block,
        // so the caller owns it and must dispose it.
        return _thorDbFactory.CreateThorDb();
    }

    /// <summary>
    /// Migrates the database.
    /// </summary>
    public void MigrateDatabase()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // Runs in its own short-lived context; any later call opens a fresh one, so it sees
            // the migrated schema.
            sdkDbContext.MigrateDatabase();
        }
    }

    /// <summary>
    /// Gets the device information settings.
    /// </summary>
    /// <returns>The device information settings.</returns>
    public DeviceInfoSettings GetDeviceInfoSettings()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // The settings object is returned after its context is disposed, so the caller gets a
            // detached value; changing it does nothing until it is passed back to
            // SetDeviceInfoSettings.
            return sdkDbContext.GetDeviceInfoSettings();
        }
    }

    /// <summary>
    /// Sets the device information settings.
    /// </summary>
    /// <param name="deviceInfoSettings">The device information settings.</param>
    public void SetDeviceInfoSettings(DeviceInfoSettings deviceInfoSettings)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // Whatever the context does with the argument, disposal follows at once, so the write
            // must be finished inside this call.
            sdkDbContext.SetDeviceInfoSettings(deviceInfoSettings);
        }
    }

    /// <summary>
    /// Gets the eula settings.
    /// </summary>
    /// <returns>The eula settings.</returns>
    public EulaSettings GetEulaSettings()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            return sdkDbContext.GetEulaSettings();
        }
    }

    /// <summary>
    /// Sets the eula settings.
    /// </summary>
    /// <param name="eulaSettings">The eula settings.</param>
    public void SetEulaSettings(EulaSettings eulaSettings)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            sdkDbContext.SetEulaSettings(eulaSettings);
        }
    }

    /// <summary>
    /// Gets the analytics opted out setting.
    /// </summary>
    public bool? GetAnalyticsOptedOutSetting()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // The nullable result passes through unchanged, keeping a third state besides opted in
            // and opted out.
            return sdkDbContext.GetAnalyticsOptedOutSetting();
        }
    }

    /// <summary>
    /// Sets the analytics opted out setting.
    /// </summary>
    /// <param name="optedOut">if set to <c>true</c> [opted out].</param>
    public void SetAnalyticsOptedOutSetting(bool? optedOut)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // Null is forwarded as is, so callers can store the unset state, not only true or
            // false.
            sdkDbContext.SetAnalyticsOptedOutSetting(optedOut);
        }
    }

    /// <summary>
    /// Gets the push notification channel URI settings.
    /// </summary>
    /// <returns>The push notification channel URI settings.</returns>
    public PushNotificationChannelUriSettings GetPushNotificationChannelUriSettings()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            return sdkDbContext.GetPushNotificationChannelUriSettings();
        }
    }

    /// <summary>
    /// Sets the push notification channel URI settings.
    /// </summary>
    /// <param name="pushNotificationChannelUriSettings">The push notification channel URI settings.</param>
    public void SetPushNotificationChannelUriSettings(PushNotificationChannelUriSettings pushNotificationChannelUriSettings)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            sdkDbContext.SetPushNotificationChannelUriSettings(pushNotificationChannelUriSettings);
        }
    }

    /// <summary>
    /// Gets the and increment next toast notification identifier.
    /// </summary>
    public uint GetAndIncrementNextToastNotificationId()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // The read and the increment happen inside one context call; splitting them into a get
            // and a set here would let two callers receive the same identifier.
            return sdkDbContext.GetAndIncrementNextToastNotificationId();
        }
    }


    /// <summary>
    /// Gets the pin settings.
    /// </summary>
    /// <returns>The pin settings.</returns>
    public PinSettings GetPinSettings()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            return sdkDbContext.GetPinSettings();
        }
    }

    /// <summary>
    /// Sets the pin settings.
    /// </summary>
    /// <param name="pinSettings">The pin settings.</param>
    public void SetPinSettings(PinSettings pinSettings)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            sdkDbContext.SetPinSettings(pinSettings);
        }
    }

    /// <summary>
    /// Gets the serialized application version.
    /// </summary>
    public string GetSerializedAppVersion()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // The version is kept as a string; parsing and comparison belong to the caller.
            return sdkDbContext.GetSerializedAppVersion();
        }
    }

    /// <summary>
    /// Sets the serialized application version.
    /// </summary>
    /// <param name="appVersion">The application version.</param>
    public void SetSerializedAppVersion(string appVersion)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            sdkDbContext.SetSerializedAppVersion(appVersion);
        }
    }

    /// <summary>
    /// Any user companies.
    /// </summary>
    public bool AnyUserCompanies()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            return sdkDbContext.AnyUserCompanies();
        }
    }

    /// <summary>
    /// Gets the user company count.
    /// </summary>
    public int GetUserCompanyCount()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            return sdkDbContext.GetUserCompanyCount();
        }
    }

    /// <summary>
    /// User company exists.
    /// </summary>
    /// <param name="companyId">The specified company identifier.</param>
    /// <param name="userId">The specified user identifier.</param>
    public bool UserCompanyExists(string companyId, string userId)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // Takes the company id and user id in that order, the same as
            // UserCompanyWithDifferentUserExists; swapping the arguments still compiles.
            return sdkDbContext.UserCompanyExists(companyId, userId);
        }
    }

    /// <summary>
    /// User company with different user exists.
    /// </summary>
    /// <param name="companyId">The specified company identifier.</param>
    /// <param name="userId">The specified user identifier.</param>
    public bool UserCompanyWithDifferentUserExists(string companyId, string userId)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            return sdkDbContext.UserCompanyWithDifferentUserExists(companyId, userId);
        }
    }

    /// <summary>
    /// Updates the name of the alias if needed.
    /// </summary>
    /// <param name="tenant">The specified tenant.</param>
    /// <param name="aliasName">Name of the alias.</param>
    public void UpdateAliasNameIfNeeded(TenantModel tenant, string aliasName)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // The tenant and alias are handed over together; whether a write is needed is decided
            // inside the context call, not here.
            sdkDbContext.UpdateAliasNameIfNeeded(tenant, aliasName);
        }
    }

    /// <summary>
    /// Gets the tenants.
    /// </summary>
    public IList<TenantModel> GetTenants()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // The list is returned after the context is disposed, so it is a detached result;
            // edits to its items reach the database only through UpdateTenant.
            return sdkDbContext.GetTenants();
        }
    }

    /// <summary>
    /// Updates the tenant.
    /// </summary>
    /// <param name="tenant">The specified tenant.</param>
    public void UpdateTenant(TenantModel tenant)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            sdkDbContext.UpdateTenant(tenant);
        }
    }

    /// <summary>
    /// Gets the user companies.
    /// </summary>
    /// <returns>The user companies.</returns>
    public IList<UserCompanyModel> GetUserCompanies()
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // Like GetTenants, the returned list is detached from any live context once this call
            // returns.
            return sdkDbContext.GetUserCompanies();
        }
    }

    /// <summary>
    /// Gets the user company.
    /// </summary>
    /// <param name="companyId">The specified company identifier.</param>
    /// <param name="userUuid">The specified user UUID.</param>
    public UserCompanyModel GetUserCompany(string companyId, string userUuid)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // The second argument is named userUuid here but userId in the Exists methods; both
            // are passed straight through as strings.
            return sdkDbContext.GetUserCompany(companyId, userUuid);
        }
    }

    /// <summary>
    /// Adds the user company.
    /// </summary>
    /// <param name="userCompany">The specified user company.</param>
    public void AddUserCompany(UserCompanyModel userCompany)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // Add, update, remove and factor-policy changes each open their own context, so a
            // sequence of them is not one transaction; a failure part way leaves the earlier calls
            // applied.
            sdkDbContext.AddUserCompany(userCompany);
        }
    }

    /// <summary>
    /// Updates the user company.
    /// </summary>
    /// <param name="userCompany">The specified user company.</param>
    public void UpdateUserCompany(UserCompanyModel userCompany)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            sdkDbContext.UpdateUserCompany(userCompany);
        }
    }

    /// <summary>
    /// Removes the user company.
    /// </summary>
    /// <param name="userCompany">The specified user company.</param>
    public void RemoveUserCompany(UserCompanyModel userCompany)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            sdkDbContext.RemoveUserCompany(userCompany);
        }
    }

    /// <summary>
    /// Updates the factor policy.
    /// </summary>
    /// <param name="userCompany">The user company.</param>
    public void UpdateFactorPolicy(UserCompanyModel userCompany)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // Takes the whole user company, not only its policy; the context call decides which
            // parts are written.
            sdkDbContext.UpdateFactorPolicy(userCompany);
        }
    }

    /// <summary>
    /// Adds the or update notifications.
    /// </summary>
    /// <param name="notifications">The specified notifications.</param>
    public void AddOrUpdateNotifications(NotificationsModel notifications)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // Insert-or-update is decided inside the context call, so callers need not check for
            // an existing entry first.
            sdkDbContext.AddOrUpdateNotifications(notifications);
        }
    }

    /// <summary>
    /// Removes the notifications.
    /// </summary>
    /// <param name="notifications">The specified notifications.</param>
    public void RemoveNotifications(NotificationsModel notifications)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            sdkDbContext.RemoveNotifications(notifications);
        }
    }

    /// <summary>
    /// Gets the notifications.
    /// </summary>
    /// <param name="tenant">The specified tenant.</param>
    public NotificationsModel GetNotifications(string tenant)
    {
        using (var sdkDbContext = _thorDbFactory.CreateThorDb())
        {
            // Looked up by the tenant string alone; the result is detached in the same way as the
            // other reads.
            return sdkDbContext.GetNotifications(tenant);
        }
    }
}
