using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PrivoDor.Logging;
using PrivoDor.Storage.DataAccess.Data;
using PrivoDor.Storage.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrivoDor.Storage.DataAccess.DataServices
{
    /// <summary>
    /// The app's local settings file (SecurIDAccessClient.sqlite, beside IxbeTra.sqlite). Each
    /// operation opens its own context on the file and returns detached models, so several
    /// instances and processes can use the file at once.
    /// </summary>
    public class SecurIDAccessClientDb : ISecurIDAccessClientDb
    {
        #region Fields

        internal const string DbFileName = "SecurIDAccessClient.sqlite";

        private readonly string _connectionString;
        private bool _isInitialized;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Store-packaged apps keep the file in the package's LocalFolder, other runs in the
        /// current working directory, like the SDK database.
        /// </summary>
        public SecurIDAccessClientDb() : this(DefaultDbPath()) { }

        internal SecurIDAccessClientDb(string dbPath)
        {
            _connectionString = new SqliteConnectionStringBuilder { DataSource = dbPath }.ToString();
        }

        private static string DefaultDbPath()
        {
            if (DesktopBridgeHelper.IsRunningAsStoreApp())
            {
                return Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, DbFileName);
            }

            return Path.Combine(Directory.GetCurrentDirectory(), DbFileName);
        }

        #endregion Constructors

        #region Initialize and Dispose

        /// <summary>
        /// Creates the file and its tables when they do not exist yet. Every other method calls it
        /// first, so a caller that skips it still finds the schema.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            using (var context = new SecurIDAccessClientDbContext(_connectionString))
            {
                context.Database.EnsureCreated();
            }

            _isInitialized = true;
        }

        /// <summary>
        /// Releases the pooled connections to the file, so it is not held open after use.
        /// </summary>
        public void Dispose()
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                SqliteConnection.ClearPool(connection);
            }
        }

        private SecurIDAccessClientDbContext OpenContext()
        {
            Initialize();
            return new SecurIDAccessClientDbContext(_connectionString);
        }

        #endregion Initialize and Dispose

        #region Authenticators order

        /// <summary>
        /// Returns the stored order, or a model with an empty list when none is stored.
        /// </summary>
        public AuthenticatorsListModel GetAuthenticatorsList()
        {
            using (var context = OpenContext())
            {
                return context.AuthenticatorsList.AsNoTracking().FirstOrDefault() ?? new AuthenticatorsListModel();
            }
        }

        public void SetAuthenticatorsList(AuthenticatorsListModel authenticatorsListModel)
        {
            using (var context = OpenContext())
            {
                var existing = context.AuthenticatorsList.FirstOrDefault();
                if (existing == null)
                {
                    context.AuthenticatorsList.Add(new AuthenticatorsListModel { ListOfAuthenticators = authenticatorsListModel.ListOfAuthenticators });
                }
                else
                {
                    existing.ListOfAuthenticators = authenticatorsListModel.ListOfAuthenticators;
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Puts the ID first in the order; an ID already in the list keeps its place.
        /// </summary>
        public void UpdateStorageToAddOnTop(string uniqueId)
        {
            AddToAuthenticatorsList(uniqueId, onTop: true);
        }

        /// <summary>
        /// Puts the ID last in the order; an ID already in the list keeps its place.
        /// </summary>
        public void UpdateStorageToAddOnBottom(string uniqueId)
        {
            AddToAuthenticatorsList(uniqueId, onTop: false);
        }

        private void AddToAuthenticatorsList(string uniqueId, bool onTop)
        {
            var authenticatorsListModel = GetAuthenticatorsList();
            var uniqueIds = (authenticatorsListModel.ListOfAuthenticators ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (uniqueIds.Contains(uniqueId))
            {
                return;
            }

            if (onTop)
            {
                uniqueIds.Insert(0, uniqueId);
            }
            else
            {
                uniqueIds.Add(uniqueId);
            }

            authenticatorsListModel.ListOfAuthenticators = string.Join(",", uniqueIds);
            SetAuthenticatorsList(authenticatorsListModel);
        }

        #endregion Authenticators order

        #region EULA

        public EulaModel GetEulaSettings()
        {
            using (var context = OpenContext())
            {
                return context.EulaSettings.AsNoTracking().FirstOrDefault() ?? new EulaModel();
            }
        }

        public void SetEulaSettings(EulaModel eulaModel)
        {
            using (var context = OpenContext())
            {
                var existing = context.EulaSettings.FirstOrDefault();
                if (existing == null)
                {
                    context.EulaSettings.Add(new EulaModel { EulaAccepted = eulaModel.EulaAccepted });
                }
                else
                {
                    existing.EulaAccepted = eulaModel.EulaAccepted;
                }

                context.SaveChanges();
            }
        }

        #endregion EULA

        #region PIN policy and PIN state

        /// <summary>
        /// Returns the stored policy, or a model with no UniqueId when none is stored.
        /// </summary>
        public DbUpdatePolicyModel GetLastPolicyUpdate()
        {
            using (var context = OpenContext())
            {
                return context.LastPolicyUpdate.AsNoTracking().FirstOrDefault() ?? new DbUpdatePolicyModel();
            }
        }

        public void SetLastPolicyUpdateTime(DbUpdatePolicyModel dbUpdatePolicyModel)
        {
            using (var context = OpenContext())
            {
                var existing = context.LastPolicyUpdate.FirstOrDefault();
                if (existing == null)
                {
                    existing = new DbUpdatePolicyModel();
                    context.LastPolicyUpdate.Add(existing);
                }

                existing.UniqueId = dbUpdatePolicyModel.UniqueId;
                existing.MinPinLength = dbUpdatePolicyModel.MinPinLength;
                existing.LastPolicyUpdateTime = dbUpdatePolicyModel.LastPolicyUpdateTime;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes the stored policy of the given authenticator; nothing happens when none matches.
        /// </summary>
        public void RemoveLastPolicyUpdateTime(DbUpdatePolicyModel dbUpdatePolicyModel)
        {
            using (var context = OpenContext())
            {
                var stored = context.LastPolicyUpdate.Where(x => x.UniqueId == dbUpdatePolicyModel.UniqueId).ToList();
                context.LastPolicyUpdate.RemoveRange(stored);
                context.SaveChanges();
            }
        }

        public DbPinManagementModel GetDbPinManagementModel()
        {
            using (var context = OpenContext())
            {
                return context.PinManagement.AsNoTracking().FirstOrDefault() ?? new DbPinManagementModel();
            }
        }

        public void SetDbPinManagementModel(DbPinManagementModel dbPinManagementModel)
        {
            using (var context = OpenContext())
            {
                var existing = context.PinManagement.FirstOrDefault();
                if (existing == null)
                {
                    existing = new DbPinManagementModel();
                    context.PinManagement.Add(existing);
                }

                existing.BadPinCount = dbPinManagementModel.BadPinCount;
                existing.ChangePinRequired = dbPinManagementModel.ChangePinRequired;
                context.SaveChanges();
            }
        }

        #endregion PIN policy and PIN state

        #region Push notification channel

        /// <summary>
        /// Returns the stored channel, or a model with no Uri when none is stored, so that the
        /// first channel opened is saved.
        /// </summary>
        public PushNotificationChannelModel GetPushNotificationChannel()
        {
            using (var context = OpenContext())
            {
                return context.PushNotificationChannel.AsNoTracking().FirstOrDefault() ?? new PushNotificationChannelModel();
            }
        }

        public void SetPushNotificationChannel(PushNotificationChannelModel pushNotificationChannelModel)
        {
            using (var context = OpenContext())
            {
                var existing = context.PushNotificationChannel.FirstOrDefault();
                if (existing == null)
                {
                    existing = new PushNotificationChannelModel();
                    context.PushNotificationChannel.Add(existing);
                }

                existing.Uri = pushNotificationChannelModel.Uri;
                existing.ExpirationTime = pushNotificationChannelModel.ExpirationTime;
                context.SaveChanges();
            }
        }

        #endregion Push notification channel

        #region Push notifications

        /// <summary>
        /// Returns null when no notification has this RefID.
        /// </summary>
        public NotificationModel GetNotificationByRefId(string refId)
        {
            using (var context = OpenContext())
            {
                return context.Notifications.AsNoTracking().FirstOrDefault(n => n.RefID == refId);
            }
        }

        /// <summary>
        /// Returns the newest notification of the user in the tenant, or null.
        /// </summary>
        public NotificationModel GetNotification(string tenant, string userUuid)
        {
            using (var context = OpenContext())
            {
                return context.Notifications.AsNoTracking()
                    .Where(n => n.Tenant == tenant && n.UserId == userUuid)
                    .OrderByDescending(n => n.Id)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the stored notifications, oldest first. Expiry is decided by NotificationQueue,
        /// the only caller, which asks without removeExpired.
        /// </summary>
        public IEnumerable<NotificationModel> GetNotifications(bool removeExpired)
        {
            using (var context = OpenContext())
            {
                return context.Notifications.AsNoTracking().OrderBy(n => n.Id).ToList();
            }
        }

        /// <summary>
        /// Stores the notification, replacing the stored one with the same RefID.
        /// </summary>
        public void AddOrUpdateNotifications(NotificationModel notificationModel)
        {
            using (var context = OpenContext())
            {
                var existing = context.Notifications.FirstOrDefault(n => n.RefID == notificationModel.RefID);
                if (existing == null)
                {
                    existing = new NotificationModel();
                    context.Notifications.Add(existing);
                }

                existing.RefID = notificationModel.RefID;
                existing.Timestamp = notificationModel.Timestamp;
                existing.UserEmail = notificationModel.UserEmail;
                existing.ChallangeType = notificationModel.ChallangeType;
                existing.Tenant = notificationModel.Tenant;
                existing.ConfirmMethod = notificationModel.ConfirmMethod;
                existing.ConfirmCodes = notificationModel.ConfirmCodes;
                existing.AppName = notificationModel.AppName;
                existing.ConfirmCode = notificationModel.ConfirmCode;
                existing.Factor = notificationModel.Factor;
                existing.SdkId = notificationModel.SdkId;
                existing.Token = notificationModel.Token;
                existing.UserId = notificationModel.UserId;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes the stored notification with the model's RefID; nothing happens when none
        /// matches.
        /// </summary>
        public void RemoveNotifications(NotificationModel notificationModel)
        {
            using (var context = OpenContext())
            {
                var stored = context.Notifications.Where(n => n.RefID == notificationModel.RefID).ToList();
                context.Notifications.RemoveRange(stored);
                context.SaveChanges();
            }
        }

        #endregion Push notifications
    }
}
