using System;
using System.IO;
using System.Linq;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using Xunit;

namespace PrivoDor.Tests
{
    public class SecurIDDbTests : IDisposable
    {
        private readonly string _dbPath = Path.Combine(Path.GetTempPath(), "securid-" + Guid.NewGuid().ToString("N") + ".sqlite");

        public void Dispose()
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(_dbPath);
        }

        [Fact]
        public void AuthenticatorIsStoredWithItsMethodsAndDeletedWithThem()
        {
            SecurIDDb db = new SecurIDDb(_dbPath);
            db.Initialize();

            MfaAuthenticatorModel mfa = new MfaAuthenticatorModel { UniqueId = "mfa-1", FriendlyName = "Work" };
            mfa.AuthMethods.Add(new ChallengeAuthMethodModel());
            mfa.AuthMethods.Add(new OtpAuthMethodModel
            {
                Seed = new byte[] { 1, 2, 3 },
                Metadata = new TokenMetadataModel { TokenSerial = "000123456789", PRNLength = 8, PRNDuration = 60 }
            });
            mfa.UserAccount = new UserAccountModel { Email = "user@example.test", UserUuid = "u-1" };
            db.AddAuthenticator(mfa);

            MfaAuthenticatorModel stored = Assert.IsType<MfaAuthenticatorModel>(db.GetAuthenticators().Single());
            Assert.Equal("Work", stored.FriendlyName);
            Assert.Equal("user@example.test", stored.UserAccount.Email);
            OtpAuthMethodModel otp = stored.AuthMethods.OfType<OtpAuthMethodModel>().Single();
            Assert.Equal("000123456789", otp.Metadata.TokenSerial);
            Assert.Single(stored.AuthMethods.OfType<ChallengeAuthMethodModel>());

            db.DeleteAuthenticator(stored);

            Assert.Empty(db.GetAuthenticators());
            using (Microsoft.Data.Sqlite.SqliteConnection connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + _dbPath))
            {
                connection.Open();
                foreach (string table in new[] { "AuthMethods", "TokenMetadataSet", "UserAccounts" })
                {
                    Microsoft.Data.Sqlite.SqliteCommand count = connection.CreateCommand();
                    count.CommandText = "SELECT COUNT(*) FROM " + table;
                    Assert.Equal(0L, (long)count.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void UpdateOfAStoredCopyKeepsTheOtpMetadata()
        {
            SecurIDDb db = new SecurIDDb(_dbPath);
            db.Initialize();

            MfaAuthenticatorModel mfa = new MfaAuthenticatorModel { UniqueId = "mfa-1", FriendlyName = "Work", Tenant = new TenantModel { CompanyId = "c-1" } };
            mfa.AuthMethods.Add(new OtpAuthMethodModel { Seed = new byte[] { 1, 2, 3 }, Metadata = new TokenMetadataModel { TokenSerial = "000123456789" } });
            mfa.AuthenticatorPolicies.Add(new AuthenticatorPinPolicyModel());
            db.AddAuthenticator(mfa);

            // As the callers do: change the copy read back earlier, then store it.
            MfaAuthenticatorModel stored = db.GetMfaAuthenticators().Single();
            stored.FriendlyName = "Home";
            stored.AuthMethods.OfType<OtpAuthMethodModel>().Single().Seed = new byte[] { 4, 5, 6 };
            db.UpdateAuthenticator(stored);

            MfaAuthenticatorModel updated = db.GetMfaAuthenticators().Single();
            Assert.Equal("Home", updated.FriendlyName);
            OtpAuthMethodModel otp = updated.AuthMethods.OfType<OtpAuthMethodModel>().Single();
            Assert.Equal(new byte[] { 4, 5, 6 }, otp.Seed);
            Assert.Equal("000123456789", otp.Metadata.TokenSerial);
        }
    }
}
