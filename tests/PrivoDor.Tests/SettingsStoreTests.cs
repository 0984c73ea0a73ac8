using System;
using System.IO;
using System.Linq;
using PrivoDor.Core.Services;
using PrivoDor.Logging;
using PrivoDor.Storage.DataAccess.DataServices;
using PrivoDor.Storage.DataAccess.Models;
using Xunit;

namespace PrivoDor.Tests
{
    public class SettingsStoreTests : IDisposable
    {
        private readonly string _dbPath = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N") + ".sqlite");

        public void Dispose()
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(_dbPath);
        }

        [Fact]
        public void OrderEulaAndPushNotificationSurviveANewInstance()
        {
            using (SecurIDAccessClientDb db = new SecurIDAccessClientDb(_dbPath))
            {
                db.Initialize();
                db.UpdateStorageToAddOnBottom("soft-1");
                db.UpdateStorageToAddOnBottom("mfa-2");
                db.UpdateStorageToAddOnTop("fido-3");
                db.SetEulaSettings(new EulaModel { EulaAccepted = true });
            }

            // The helper process stores a push notification without calling Initialize.
            using (SecurIDAccessClientDb helperDb = new SecurIDAccessClientDb(_dbPath))
            {
                helperDb.AddOrUpdateNotifications(new NotificationModel { RefID = "ref-1", Tenant = "t1", UserId = "u1", ConfirmCodes = "12,34", Timestamp = DateTime.UtcNow });
            }

            using (SecurIDAccessClientDb reopened = new SecurIDAccessClientDb(_dbPath))
            {
                reopened.Initialize();
                Assert.Equal("fido-3,soft-1,mfa-2", reopened.GetAuthenticatorsList().ListOfAuthenticators);
                Assert.True(reopened.GetEulaSettings().EulaAccepted);
                NotificationModel stored = reopened.GetNotifications(false).Single();
                Assert.Equal("ref-1", stored.RefID);
                Assert.Equal("12,34", stored.ConfirmCodes);
                Assert.Equal("ref-1", reopened.GetNotification("t1", "u1").RefID);
            }
        }

        [Fact]
        public void NotificationOfAnotherTypeIsNeitherReturnedNorDeleted()
        {
            using (SecurIDAccessClientDb db = new SecurIDAccessClientDb(_dbPath))
            {
                db.Initialize();
                db.AddOrUpdateNotifications(new NotificationModel { RefID = "ref-2", Tenant = "t1", UserId = "u1", ChallangeType = 2, Timestamp = DateTime.UtcNow });

                NotificationQueue queue = new NotificationQueue(new PrivoDorLoggerFactory().GetLogger(), db);

                Assert.Null(queue.GetNotification("u1", "t1", 1));
                Assert.Equal("ref-2", db.GetNotification("t1", "u1").RefID);
            }
        }
    }
}
