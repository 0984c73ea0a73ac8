/*
 * Keeps the authenticator's local state in a SQLite database through Entity Framework Core. ThorDb
 * owns one ThorDbContext and exposes three groups of operations: single-row user settings, user
 * companies together with their tenant and factor policy, and serialized notifications keyed by a
 * tenant string. Every user-settings call runs under a named mutex, loads or lazily creates the
 * one settings row, copies fields into or out of a small settings object, and saves before
 * releasing. The company and notification methods use the context directly, each one saving its
 * own changes. ThorDbContext decides where the database file lives, and Dispose ends the
 * instance's usable life.
 */
namespace Thor.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Threading;
    using Microsoft.EntityFrameworkCore;
    using Thor.Storage.Interfaces;
    using Thor.Storage.Models;

    /// <summary>
    /// Implementation to get access to the active SecurID generic configuration
    /// and to track the authenticator state.
    /// </summary>
    public sealed class ThorDb : IThorDb
    {
        // _dbContext is effectively readonly, but it needs to be nulled out when the database is disposed.
        private ThorDbContext _dbContext;

        /// <summary>
        /// Named system mutex, so every thread and every process that opens the same name waits on
        /// the same lock; it guards the read-modify-save cycles on the single user-settings row.
        /// </summary>
        private readonly Mutex _userSettingsMutex;

        /// <summary>
        /// Floor for the minimum PIN length returned by GetPinSettings; a factor policy can only
        /// raise it.
        /// </summary>
        private const int _defaultTokencodePinMinimumLength = 4;

        #region Constructors and Initialization

        /// <summary>
        /// Internal, so outside code obtains instances through ThorDbFactory.CreateThorDb; each
        /// instance opens its own context but shares the mutex by name.
        /// </summary>
        internal ThorDb()
        {
            _dbContext = new ThorDbContext();
            // Created without ownership; each settings method takes it with WaitOne and releases
            // it in a finally block, so an exception never leaves it held.
            _userSettingsMutex = new Mutex(initiallyOwned: false, "ThorUserSettingsMutex");
        }

        /// <summary>
        /// The mutex is left as is here; only the context is released.
        /// </summary>
        public void Dispose()
        {
            if (_dbContext != null)
            {
                _dbContext.Dispose();
                // Nulling the field makes a second Dispose a no-op; any other method called
                // afterwards fails because the context is gone.
                _dbContext = null;
            }
        }

        public void MigrateDatabase()
        {
            // Applies pending EF Core migrations to the SQLite file and creates the file if it is
            // absent, so the tables the other methods query exist.
            _dbContext.Database.Migrate();
        }

        #endregion

        #region User settings-related methods

        /// <summary>
        /// Gets the user settings. This creates an empty UserSettingsModel if one does not exist.
        /// Throws an exception if more than one UserSettingsModel exists.
        /// </summary>
        /// <returns>The user settings model.</returns>
        /// <exception cref="System.InvalidOperationException">If more than one UserSettingsModel exists.</exception>
        private UserSettingsModel GetUserSettings()
        {
            // SingleOrDefault is what enforces the one-row rule; the returned entity is tracked,
            // so callers change its properties and then call SaveChanges to persist them.
            var userSettings = _dbContext.UserSettingsModels.SingleOrDefault();
            // First use on an empty table: a default row is inserted and saved at once. Callers
            // hold the mutex, so two of them cannot both see no row and insert two, which would
            // make every later SingleOrDefault throw.
            if (userSettings == null)
            {
                userSettings = new UserSettingsModel();
                _dbContext.UserSettingsModels.Add(userSettings);
                _dbContext.SaveChanges();
            }
            return userSettings;
        }

        public DeviceInfoSettings GetDeviceInfoSettings()
        {
            _userSettingsMutex.WaitOne();
            try
            {
                var userSettings = GetUserSettings();

                // Returns a detached copy, so later edits by the caller do not reach the tracked
                // entity until SetDeviceInfoSettings is called.
                var deviceInfoSettings = new DeviceInfoSettings
                {
                    DeviceName = userSettings.DeviceName,
                    DeviceOsType = userSettings.DeviceOsType,
                    DeviceLocale = userSettings.DeviceLocale,
                };

                return deviceInfoSettings;
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        public void SetDeviceInfoSettings(DeviceInfoSettings deviceInfoSettings)
        {
            _userSettingsMutex.WaitOne();
            try
            {
                var userSettings = GetUserSettings();

                userSettings.DeviceName = deviceInfoSettings.DeviceName;
                userSettings.DeviceOsType = deviceInfoSettings.DeviceOsType;
                userSettings.DeviceLocale = deviceInfoSettings.DeviceLocale;

                // The only write; the three fields above are committed together by this single
                // save.
                _dbContext.SaveChanges();
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        public EulaSettings GetEulaSettings()
        {
            _userSettingsMutex.WaitOne();
            try
            {
                var userSettings = GetUserSettings();

                // Fields are copied out, so callers never hold the tracked settings entity.
                var eulaSettings = new EulaSettings
                {
                    EulaAccepted = userSettings.EulaAccepted,
                    EulaVersion = userSettings.EulaVersion
                };

                return eulaSettings;
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        public void SetEulaSettings(EulaSettings eulaSettings)
        {
            _userSettingsMutex.WaitOne();
            try
            {
                var userSettings = GetUserSettings();

                userSettings.EulaAccepted = eulaSettings.EulaAccepted;
                userSettings.EulaVersion = eulaSettings.EulaVersion;

                // Accepted flag and version are saved in one step, so a reader under the mutex
                // never sees one updated without the other.
                _dbContext.SaveChanges();
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        public bool? GetAnalyticsOptedOutSetting()
        {
            _userSettingsMutex.WaitOne();
            try
            {
                // Null is returned as stored; a freshly created settings row gives whatever
                // default the model defines.
                return GetUserSettings().AnalyticsOptedOut;
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        public void SetAnalyticsOptedOutSetting(bool? optedOut)
        {
            _userSettingsMutex.WaitOne();
            try
            {
                // The value, including null, is written to the tracked row and saved while the
                // mutex is still held.
                GetUserSettings().AnalyticsOptedOut = optedOut;
                _dbContext.SaveChanges();
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        public PushNotificationChannelUriSettings GetPushNotificationChannelUriSettings()
        {
            _userSettingsMutex.WaitOne();
            try
            {
                var userSettings = GetUserSettings();

                // Channel URI and its expiration are copied together, so a caller can check
                // whether the stored URI has expired.
                var pushNotificationChannelUriSettings = new PushNotificationChannelUriSettings
                {
                    Uri = userSettings.PushNotificationChannelUri,
                    ExpirationTime = userSettings.PushNotificationChannelUriExpirationTime
                };

                return pushNotificationChannelUriSettings;
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        public void SetPushNotificationChannelUriSettings(PushNotificationChannelUriSettings pushNotificationChannelUriSettings)
        {
            _userSettingsMutex.WaitOne();
            try
            {
                var userSettings = GetUserSettings();

                userSettings.PushNotificationChannelUri = pushNotificationChannelUriSettings.Uri;
                userSettings.PushNotificationChannelUriExpirationTime = pushNotificationChannelUriSettings.ExpirationTime;

                _dbContext.SaveChanges();
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Read and increment happen under one lock and one save, so two callers never receive the
        /// same ID. Example: stored value 7 returns 7 and leaves 8 for the next call.
        /// </summary>
        public uint GetAndIncrementNextToastNotificationId()
        {
            uint nextToastNotificationId;
            _userSettingsMutex.WaitOne();
            try
            {
                var userSettings = GetUserSettings();
                nextToastNotificationId = userSettings.NextToastNotificationId;
                ++userSettings.NextToastNotificationId;

                _dbContext.SaveChanges();
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
            // Returned after the finally block, so the mutex is released before the caller sees
            // the ID.
            return nextToastNotificationId;
        }

        public PinSettings GetPinSettings()
        {
            _userSettingsMutex.WaitOne();
            try
            {
                // Starts at the default and takes the largest TokencodePinMinimumLength over all
                // user companies. Example: policies requiring 6 and 3 give 6; no companies, or
                // only lower values, give 4.
                int? minimumPinLength = _defaultTokencodePinMinimumLength;
                // GetUserCompanies loads FactorPolicy with each company, which the comparison
                // below reads.
                foreach (var userCompany in GetUserCompanies())
                {
                    if (userCompany.FactorPolicy.TokencodePinMinimumLength > minimumPinLength)
                    {
                        minimumPinLength = userCompany.FactorPolicy.TokencodePinMinimumLength;
                    }
                }

                // Read after the company scan; the PIN hash and bad-count come from the settings
                // row, while the minimum length is derived afresh on every call.
                var userSettings = GetUserSettings();

                var pinSettings = new PinSettings
                {
                    ProtectedPinHash = userSettings.ProtectedPinHash,
                    BadPinCount = userSettings.BadPinCount,
                    MinimumPinLength = minimumPinLength.Value
                };

                return pinSettings;
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Only the hash and bad-count are persisted; MinimumPinLength on the argument is ignored
        /// because GetPinSettings always derives it from the factor policies.
        /// </summary>
        public void SetPinSettings(PinSettings pinSettings)
        {
            _userSettingsMutex.WaitOne();
            try
            {
                var userSettings = GetUserSettings();

                userSettings.ProtectedPinHash = pinSettings.ProtectedPinHash;
                userSettings.BadPinCount = pinSettings.BadPinCount;

                _dbContext.SaveChanges();
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        public string GetSerializedAppVersion()
        {
            _userSettingsMutex.WaitOne();
            try
            {
                // The string is returned exactly as stored; it is null until
                // SetSerializedAppVersion has saved one.
                return GetUserSettings().SerializedAppVersion;
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        public void SetSerializedAppVersion(string serializedAppVersion)
        {
            _userSettingsMutex.WaitOne();
            try
            {
                GetUserSettings().SerializedAppVersion = serializedAppVersion;
                _dbContext.SaveChanges();
            }
            finally
            {
                _userSettingsMutex.ReleaseMutex();
            }
        }

        #endregion

        #region Tenant and user company related methods

        /// <summary>
        /// Lets the database answer existence directly, without loading or counting the rows.
        /// </summary>
        public bool AnyUserCompanies()
        {
            return _dbContext.UserCompanyModels.Any();
        }

        public int GetUserCompanyCount()
        {
            return _dbContext.UserCompanyModels.Count();
        }

        /// <summary>
        /// Gets all tenants.
        /// </summary>
        /// <returns>All tenants or an empty enumeration if there are no tenants.</returns>
        public IList<TenantModel> GetTenants()
        {
            // Entities come back tracked by this context, so edits to them are written by the next
            // SaveChanges any method here performs.
            return _dbContext.TenantModels.ToList();
        }

        /// <summary>
        /// Updates the tenant's aliasName if needed, searched by commandServerUrl and companyId.
        /// </summary>
        /// <param name="tenant">Tenant to update (searched by commandServerUrl and companyId).</param>
        /// <param name="aliasName">Alias name.</param>
        public void UpdateAliasNameIfNeeded(TenantModel tenant, string aliasName)
        {
            if (tenant == null)
                throw new ArgumentNullException(nameof(tenant));

            // A tenant matches only when both command server URL and company ID are equal to the
            // argument's. Loading it without tracking keeps these lookups from clashing with
            // instances the caller may later pass to Update.
            var savedTenants = _dbContext.TenantModels
                .AsNoTracking()
                .Where(tm => tm.CommandServerUrl == tenant.CommandServerUrl && tm.CompanyId == tenant.CompanyId)
                .ToList();
            foreach (var savedTenant in savedTenants)
            {
                // Finds the user companies that point at the matched tenant by its key.
                var savedCompanies = _dbContext.UserCompanyModels
                    .AsNoTracking()
                    .Where(uc => uc.Tenant.TenantModelId == savedTenant.TenantModelId)
                    .ToList();
                foreach (var company in savedCompanies)
                {
                    // Writes only when the alias differs, saving each changed company on its own.
                    // Example: with aliases "A" and "B" and aliasName "B", only the first is
                    // updated.
                    if (company.AliasName != aliasName)
                    {
                        company.AliasName = aliasName;
                        // Update attaches the untracked copy and marks all of its columns
                        // modified.
                        _dbContext.UserCompanyModels.Update(company);
                        _dbContext.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Updates a single tenant, searched by TenantModelId.
        /// </summary>
        /// <param name="tenant">Tenant to update (searched by TenantModelId).</param>
        public void UpdateTenant(TenantModel tenant)
        {
            if (tenant == null)
                throw new ArgumentNullException(nameof(tenant));

            // Untracked existence check by key, so the caller's instance can then be attached by
            // Update without a second tracked entity with the same key.
            var savedTenant = _dbContext.TenantModels.AsNoTracking().FirstOrDefault(tm => tm.TenantModelId == tenant.TenantModelId);
            if (savedTenant == null)
                throw new InvalidOperationException("TenantModel not found");

            // Marks every column of the passed tenant as modified, so the stored row becomes an
            // exact copy of the argument.
            _dbContext.TenantModels.Update(tenant);
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Gets all UserCompanyModels.
        /// </summary>
        /// <remarks>EF DbContext shouldn't be leaked out to outside of this class.</remarks>
        /// <returns>User companies.</returns>
        public IList<UserCompanyModel> GetUserCompanies()
        {
            // Eager loading of Tenant and FactorPolicy lets callers, including GetPinSettings,
            // read both navigations on every returned company.
            var companies = _dbContext.UserCompanyModels.
                Include(uc => uc.Tenant).
                Include(uc => uc.FactorPolicy).
                ToList();
            return companies;
        }

        /// <summary>
        /// Check if userCompany for existing.
        /// </summary>
        /// <param name="companyId">Company ID.</param>
        /// <param name="userId">User ID.</param>
        /// <returns>true if user company exists.</returns>
        public bool UserCompanyExists(string companyId, string userId)
        {
            if (string.IsNullOrWhiteSpace(companyId))
                throw new ArgumentException("Argument cannot be null or white space", nameof(companyId));
            if (string.IsNullOrWhiteSpace(userId))
                throw new ArgumentException("Argument cannot be null or white space", nameof(userId));

            // Matches on the tenant's company ID and the exact UserId; both arguments must be
            // non-blank or an ArgumentException is thrown first.
            var savedUserCompanyExists = _dbContext.UserCompanyModels.Include(uc => uc.Tenant).Any(userCompany =>
                userCompany.Tenant.CompanyId == companyId && userCompany.UserId == userId
                );

            return savedUserCompanyExists;
        }

        /// <summary>
        /// Check if there's a user company with the same company ID but different userId.
        /// </summary>
        /// <param name="companyId">Company ID.</param>
        /// <param name="userId">User ID.</param>
        /// <returns>true if another user company with the same company ID exists.</returns>
        public bool UserCompanyWithDifferentUserExists(string companyId, string userId)
        {
            if (string.IsNullOrWhiteSpace(companyId))
                throw new ArgumentException("Argument cannot be null or white space", nameof(companyId));
            if (string.IsNullOrWhiteSpace(userId))
                throw new ArgumentException("Argument cannot be null or white space", nameof(userId));

            // True when any company with this company ID has a different UserId, even if one with
            // the same UserId also exists.
            var savedUserCompanyExists = _dbContext.UserCompanyModels.Include(uc => uc.Tenant).Any(userCompany =>
                userCompany.Tenant.CompanyId == companyId && userCompany.UserId != userId
                );

            return savedUserCompanyExists;
        }

        /// <summary>
        /// Returns UserCompanyModel for the specified compayId and userId.
        /// </summary>
        /// <param name="companyId">Company ID.</param>
        /// <param name="userUuid">User Uuid.</param>
        /// <returns>User Company Model.</returns>
        public UserCompanyModel GetUserCompany(string companyId, string userUuid)
        {
            if (string.IsNullOrWhiteSpace(companyId))
                throw new ArgumentException("Argument cannot be null or white space", nameof(companyId));
            if (string.IsNullOrWhiteSpace(userUuid))
                throw new ArgumentException("Argument cannot be null or white space", nameof(userUuid));

            // Matches on UserUuid rather than UserId and returns null when nothing matches; with
            // several matches FirstOrDefault returns one of them.
            var userCompany = _dbContext.UserCompanyModels
                .Include(uc => uc.Tenant)
                .Include(uc => uc.FactorPolicy)
                .FirstOrDefault(userCompany =>
                    userCompany.Tenant.CompanyId == companyId && userCompany.UserUuid == userUuid
                );

            return userCompany;
        }

        /// <summary>
        /// Add a single UserCompanyModel.
        /// </summary>
        /// <param name="userCompany">User company to add.</param>
        public void AddUserCompany(UserCompanyModel userCompany)
        {
            if (userCompany == null)
                throw new ArgumentNullException(nameof(userCompany));

            // "tenant" has unique index on CompanyId so it's causing issues if tenant exists already in DB - need to bail out
            UserCompanyModel savedUserCompany = _dbContext.UserCompanyModels
                .Include(uc => uc.Tenant)
                .FirstOrDefault(uc => uc.Tenant.CompanyId == userCompany.Tenant.CompanyId && uc.UserId == userCompany.UserId);
            // A duplicate is rejected before Add, so SaveChanges is never reached and nothing is
            // written.
            if (savedUserCompany != null)
                throw new InvalidOperationException("UserCompanyModel already exists");

            // Adding the company also adds any new Tenant and FactorPolicy attached to it, all in
            // one save.
            _dbContext.UserCompanyModels.Add(userCompany);
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Update a single UserCompanyModel, searched by Tenant CompanyId and UserId, or UserUuid.
        /// </summary>
        /// <param name="userCompany">User company to update (searched by Tenant CompanyId and UserId, or UserUuid).</param>
        public void UpdateUserCompany(UserCompanyModel userCompany)
        {
            if (userCompany == null)
                throw new ArgumentNullException(nameof(userCompany));

            // Untracked lookups, so Update below attaches the caller's instance without a key
            // clash with a loaded copy.
            UserCompanyModel savedUserCompany = _dbContext.UserCompanyModels
                .AsNoTracking()
                .Include(uc => uc.Tenant)
                .FirstOrDefault(uc => uc.Tenant.CompanyId == userCompany.Tenant.CompanyId && uc.UserId == userCompany.UserId);
            if (savedUserCompany == null)
            {
                // UserId can be changed by the server, for example if the alias changes
                // So, fallback to UUID
                savedUserCompany = _dbContext.UserCompanyModels
                    .AsNoTracking()
                    .Include(uc => uc.Tenant)
                    .FirstOrDefault(uc => uc.Tenant.CompanyId == userCompany.Tenant.CompanyId && uc.UserUuid == userCompany.UserUuid);
            }
            // Found by neither UserId nor UserUuid: nothing is written and the caller gets an
            // exception.
            if (savedUserCompany == null)
                throw new InvalidOperationException("UserCompanyModel not found");

            // Writes the whole graph reachable from the argument, as the caller supplied it, in
            // one save.
            _dbContext.UserCompanyModels.Update(userCompany);
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Removes a single UserCompanyModel.
        /// </summary>
        /// <param name="userCompany">User company to remove (searched by Tenant CompanyId and UserId).</param>
        public void RemoveUserCompany(UserCompanyModel userCompany)
        {
            if (userCompany == null)
                throw new ArgumentNullException(nameof(userCompany));

            // Both navigations are included so the tenant and the factor policy are loaded and can
            // be deleted along with the company.
            UserCompanyModel savedUserCompany = _dbContext.UserCompanyModels
                .Include(uc => uc.Tenant)
                .Include(uc => uc.FactorPolicy)
                .FirstOrDefault(uc => uc.Tenant.CompanyId == userCompany.Tenant.CompanyId && uc.UserId == userCompany.UserId);
            if (savedUserCompany == null)
                // Do not throw exception because other instances of the application
                // may have run earlier and removed the userCompany. Race condition.
                return;

            // The company's tenant and policy are removed with it; all three deletions are
            // committed by the single save below.
            if (savedUserCompany.Tenant != null)
            {
                _dbContext.TenantModels.Remove(savedUserCompany.Tenant);
            }
            if (savedUserCompany.FactorPolicy != null)
            {
                _dbContext.FactorPolicyModels.Remove(savedUserCompany.FactorPolicy);
            }
            _dbContext.UserCompanyModels.Remove(savedUserCompany);
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Update a single FactorPolicyModel, searched by FactorPolicyModelId.
        /// </summary>
        /// <param name="userCompany">User company whose's FactorPolicy to update (searched by FactorPolicyModel FactorPolicyModelId).</param>
        public void UpdateFactorPolicy(UserCompanyModel userCompany)
        {
            if (userCompany == null)
                throw new ArgumentNullException(nameof(userCompany));

            // Only the policy entity is written; nothing checks that it already exists in the
            // database.
            if (userCompany.FactorPolicy == null)
                throw new ArgumentException("FactorPolicy property cannot be null", nameof(userCompany));

            _dbContext.FactorPolicyModels.Update(userCompany.FactorPolicy);
            _dbContext.SaveChanges();
        }

        #endregion

        #region Notifications related methods

        /// <summary>
        /// Adds NotificationsModel. Removes the previous NotificationsModel for the same tenant, if it exists.
        /// </summary>
        /// <param name="notifications">Notifications to add.</param>
        public void AddOrUpdateNotifications(NotificationsModel notifications)
        {
            if (notifications == null)
                throw new ArgumentNullException(nameof(notifications));

            // Notifications are keyed by the Tenant string, so at most one row per tenant is kept
            // by this method.
            NotificationsModel savedNotifications = _dbContext.NotificationsModels.FirstOrDefault(n => n.Tenant == notifications.Tenant);

            // We're performing update as recreate
            if (savedNotifications != null)
                RemoveNotifications(savedNotifications);

            _dbContext.NotificationsModels.Add(notifications);
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Removes a single NotificationsModel.
        /// </summary>
        /// <param name="notifications">Notifications to remove (searched by Tenant).</param>
        public void RemoveNotifications(NotificationsModel notifications)
        {
            if (notifications == null)
                throw new ArgumentNullException(nameof(notifications));

            // No matching row is not an error; the method simply returns without writing.
            NotificationsModel savedNotifications = _dbContext.NotificationsModels.FirstOrDefault(n => n.Tenant == notifications.Tenant);
            if (savedNotifications == null)
                return;

            _dbContext.NotificationsModels.Remove(savedNotifications);
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Returns NotificationsModel for the specified tenant.
        /// </summary>
        /// <param name="tenant">Tenant to search for.</param>
        /// <returns>Notifications.</returns>
        public NotificationsModel GetNotifications(string tenant)
        {
            if (string.IsNullOrWhiteSpace(tenant))
                throw new ArgumentException("Argument cannot be null or white space", nameof(tenant));

            // Returns null when no row exists for the tenant; a blank tenant is rejected with an
            // ArgumentException before any query.
            var notificationsModel = _dbContext.NotificationsModels.FirstOrDefault(n => n.Tenant == tenant);

            return notificationsModel;
        }

        #endregion
    }

    public class ThorDbContext : DbContext
    {
        /// <summary>
        /// One table per set; these are the tables MigrateDatabase creates and ThorDb queries.
        /// </summary>
        public DbSet<FactorPolicyModel> FactorPolicyModels { get; set; }
        public DbSet<TenantModel> TenantModels { get; set; }
        public DbSet<UserSettingsModel> UserSettingsModels { get; set; }
        public DbSet<UserCompanyModel> UserCompanyModels { get; set; }
        public DbSet<NotificationsModel> NotificationsModels { get; set; }

        /// <summary>
        /// Runs each time a context is configured, so the file path is worked out per ThorDb
        /// instance.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Microsoft Hack: EntityFrameworkCore.Sqlite probably doesn't distingush bewteen ApplicationData.Current.LocalFolder and ApplicationData.Current.LocalCacheFolder
            // because the local file directory is always the same in Windows.Storage.ApplicationData. Using ApplicationData.Current.LocalFolder for storing mutable user data.
            // https://docs.microsoft.com/en-us/uwp/api/windows.storage.applicationdata.localcachefolder
            // https://docs.microsoft.com/en-us/uwp/api/windows.storage.applicationdata.localfolder
            string databaseFilenameModifier;
            if (EVREREN.SecurID.Utils.DesktopBridgeHelper.IsRunningAsStoreApp())
            {
                databaseFilenameModifier = System.IO.Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "Thor.db");
            }
            else
            {
                // Outside the store-app case the file sits in the process's current working
                // directory, so its location depends on where the process was started.
                databaseFilenameModifier = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Thor.db");
            }
            string connectionString = $"Filename={databaseFilenameModifier}";
            // SQLite opens the file named in the connection string; the path is chosen above.
            optionsBuilder.UseSqlite(connectionString);
        }
    }
}
