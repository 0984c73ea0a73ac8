/*
 * Moves profiles from an older authenticator app's local databases into this app's SecurID store,
 * once, and only from app version 3.6. MigrateAuthenticateAppData reads each stored profile,
 * re-protects its client private key, and builds an authenticator with tenant, account, PIN policy
 * and auth methods. It writes the authenticators only after every profile is built, then records
 * the migrated version in client info. Each token seed is recovered through a chain of calls: the
 * token database row is unprotected, its AES-GCM key comes from a key database, and that key is in
 * turn decrypted with a PBKDF2 key derived from a hash of the device identifier.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.IxbeTra;
using EVREREN.SecurID.IxbeTra.exception;
using Thor.BusinessLogic;
using Thor.Storage;
using Thor.Storage.Models;
using Windows.Storage;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.DataProtection;
using EVREREN.SecurID.Logging;
using AesGcm = EVREREN.SecurID.Cryptography.AesGcm;


namespace EVREREN.SecurID.DataAccess
{
    /// <summary>
    /// The purpose of this class is to migrate data from the Authenticate app.
    /// The Authenticate app is sometimes referred to as "Thor", in particular here in the code.
    /// </summary>
    internal class ThorDataMigrator : LoggableObject
    {

        /// <summary>
        /// The base class receives the factory and exposes the Logger and LoggerFactory used by the
        /// migration below.
        /// </summary>
        public ThorDataMigrator(ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
        }


        /// <summary>
        /// Runs the whole migration synchronously and never throws. Every early return and every
        /// caught exception leaves client info untouched, so a later call tries again.
        /// </summary>
        public void MigrateAuthenticateAppData()
        {
            using (var logContext = new LogContext(Logger, typeof(ThorDataMigrator), nameof(MigrateAuthenticateAppData)))
            {
                try
                {
                    // The old app's database sits in the same local folder, so its absence simply
                    // means there is nothing to migrate.
                    var storageFilePath = Path.Combine(ApplicationData.Current.LocalFolder.Path, "Thor.db");
                    if (!File.Exists(storageFilePath))
                    {
                        logContext.LogVerbose("No previous Authenticate app database found.");
                        return;
                    }

                    // This code handles migration from version 3.6 only
                    AppVersion expectedAppVersion = new AppVersion()
                    {
                        Major = 3,
                        Minor = 6,
                        Build = 0
                    };

                    // Create the database if it does not already exist
                    StorageService storageService = new StorageService();
                    // Called before any read so that the storage service's queries have a database
                    // schema to work against.
                    storageService.CreateThorDb();

                    // Get the version of the app for which data was stored
                    var serializedAppVersion = storageService.GetSerializedAppVersion();
                    // The raw JSON string is kept as well, because later steps compare and store
                    // that exact text rather than the parsed object.
                    var storedAppVersion = JsonConvert.DeserializeObject<AppVersion>(serializedAppVersion);

                    // Ensure that migration for this version is supported
                    if (!storedAppVersion.Equals(expectedAppVersion))
                    {
                        // Any stored version other than 3.6.0 ends the migration here without
                        // changing any data.
                        logContext.LogInfo($"Migration of data from Authenticate app version {storedAppVersion} is not supported.");
                        return;
                    }

                    // Get a SecurIDDb instance
                    SecurIDDbFactory securIDDbFactory = new SecurIDDbFactory(LoggerFactory);
                    // This store is the destination: authenticators and the updated client info
                    // are written to it.
                    var securIDDb = securIDDbFactory.GetSecurIDDbInstance();

                    // Get the existing record of data that has already been migrated (if any)
                    var clientInfo = securIDDb.GetClientInfo();

                    // If data has already been migrated from this app version, then exit
                    if ((clientInfo.SerializedDataMigratedFromVersion != null) && (serializedAppVersion == clientInfo.SerializedDataMigratedFromVersion))
                    {
                        logContext.LogVerbose($"Data has already been migrated from Authenticate app version {storedAppVersion}.");
                        return;
                    }

                    // Get the push notification channel URI info
                    var pushNotificationChannelUriSettings = storageService.GetPushNotificationChannelUriSettings();

                    // Counts only the profiles that produced an authenticator; profiles skipped
                    // for a missing token are not counted.
                    int authenticatorCount = 0;
                    var migratedAuthenticators = new List<MfaAuthenticatorModel>();

                    // Process each Thor user company (i.e. profile)
                    foreach (UserCompanyModel userCompany in storageService.GetUserCompanies())
                    {
                        // Tenant and factor policy supply the tenant model and PIN policy; the
                        // profile itself supplies the account fields and the token serial.
                        var thorTenant = userCompany.Tenant;
                        var thorFactorPolicy = userCompany.FactorPolicy;

                        // not used by SDK
                        var cmsClientCertificate = thorTenant.CmsClientCertificate;
                        var cmsClientId = thorTenant.CmsClientId;
                        var serverCertificate = thorTenant.CmsServerCertificate;
                        var commandServerUrl = thorTenant.CommandServerUrl;
                        var companyId = thorTenant.CompanyId;

                        // Reprotect the private key using the SDK's account name
                        byte[] protectedCmsClientPrivateKey = thorTenant.ProtectedCmsClientPrivateKey;
                        byte[] unprotectedCmsClientPrivateKey;
                        byte[] protectedPrivateKeyInfoBytes = null;
                        // Wait blocks until the asynchronous unprotect finishes and the captured
                        // variables are filled in. Running the await on the thread pool keeps its
                        // continuation off the calling thread, and any failure surfaces as an
                        // exception caught at the method's outer catch.
                        Task.Run(async () =>
                        {
                            // For unprotect calls the provider takes no descriptor, because the
                            // protected blob carries its own.
                            var unprotectedPrivateKeyInfoBuffer = await new DataProtectionProvider().UnprotectAsync(protectedCmsClientPrivateKey.AsBuffer());
                            unprotectedCmsClientPrivateKey = unprotectedPrivateKeyInfoBuffer.ToArray();

                            // Convert PrivateKeyInfo to PKCS #8 PrivateKeyInfo format
                            var privateKeyInfo = RSAKeyUtils.DecodePrivateKeyInfo(unprotectedCmsClientPrivateKey);
                            // Passing true includes the private exponent and CRT values, which the
                            // PKCS #8 encoding needs.
                            var rsaParameters = privateKeyInfo.ExportParameters(true);
                            var privateKeyPkcs8Bytes = RSAKeyUtils.PrivateKeyToPKCS8(rsaParameters);

                            // Reprotect the private key
                            protectedPrivateKeyInfoBytes = DataProtector.ProtectData(privateKeyPkcs8Bytes);
                        }).Wait();

                        // The parsed certificate provides both the public key and the raw DER
                        // bytes stored on the tenant.
                        X509Certificate serverCertX509 = new X509Certificate(serverCertificate);

                        // The Cms fields of the old tenant are copied into the Mas fields of the
                        // new model, and the private key stored here is the re-protected PKCS #8
                        // form.
                        Models.TenantModel tenant = new Models.TenantModel()
                        {
                            CompanyId = thorTenant.CompanyId,
                            CommandServerUrl = thorTenant.CommandServerUrl,
                            MasClientCertificate = thorTenant.CmsClientCertificate,
                            MasClientId = thorTenant.CmsClientId,
                            ServerPublicKey = serverCertX509.GetPublicKey(),
                            ServerCertificate = serverCertX509.GetRawCertData(),
                            ProtectedMasClientPrivateKey = protectedPrivateKeyInfoBytes
                        };

                        UserAccountModel userAccount = new UserAccountModel()
                        {
                            Email = userCompany.UserId,
                            UserUuid = userCompany.UserUuid,
                            TenantAlias = userCompany.AliasName
                        };

                        // PIN policy values come straight from the old factor policy; this is the
                        // only policy attached to the authenticator.
                        AuthenticatorPinPolicyModel authenticatorPinPolicy = new AuthenticatorPinPolicyModel()
                        {
                            PinRequired = thorFactorPolicy.PinRequiredToViewTokencode,
                            PinMinLength = thorFactorPolicy.TokencodePinMinimumLength
                        };

                        List<AuthenticatorPolicyModel> authenticatorPolicies = new List<AuthenticatorPolicyModel>
                        {
                            authenticatorPinPolicy
                        };

                        List<AuthMethodModel> authMethods = new List<AuthMethodModel>();
                        // The challenge method is added first, so it precedes the imported token
                        // in the authenticator's method list.
                        authMethods.Add(new ChallengeAuthMethodModel());

                        string serialNumber = userCompany.TokenSn;
                        // Returns null when no row in the token database carries this serial. A
                        // found seed is decrypted using the key-database chain below.
                        var tokenSeed = GetTokenSeedFromThorSecurIdDatabase(serialNumber);
                        if (tokenSeed == null)
                        {
                            logContext.LogError("Token with serial number " + serialNumber + " not found in token database.");
                            // The profile is skipped, but the run still completes and marks the
                            // version as migrated, so this profile is not retried later.
                            continue;
                        }

                        // Produces uppercase hex with no separators. For example, bytes 0x0A and
                        // 0xFF give "0A-FF", which becomes "0AFF".
                        string tokenSeedHex = BitConverter.ToString(tokenSeed.Value).Replace("-", "");
                        
                        // Fields used to encrypt token seed on the backend
                        var iv = 8;
                        var tag = 60;

                        // The seed hex and the two integer values above are passed as given; the
                        // returned token becomes the second auth method.
                        var token = SecurIDLib.ImportTokenFromNGX(serialNumber, tokenSeedHex, iv, tag, true);
                        authMethods.Add(token);

                        // Each migrated authenticator gets a fresh GUID, and all of them share the
                        // one push channel URI read before the loop.
                        MfaAuthenticatorModel authenticator = new MfaAuthenticatorModel
                        {
                            UniqueId = Guid.NewGuid().ToString(),
                            FriendlyName = userCompany.AliasName,
                            UserAccount = userAccount,
                            Tenant = tenant,
                            PushToken = pushNotificationChannelUriSettings.Uri
                        };
                        authenticator.AuthMethods.AddRange(authMethods);
                        authenticator.AuthenticatorPolicies.AddRange(authenticatorPolicies);

                        // Each authenticator is collected here and stored only after every profile
                        // has been built, so a failure in the loop stores none of them.
                        migratedAuthenticators.Add(authenticator);
                        ++authenticatorCount;
                    }

                    foreach (var migratedAuthenticator in migratedAuthenticators)
                    {
                        // Writes happen only after the loop finishes, so any exception raised
                        // while building the profiles means none of these calls run.
                        securIDDb.AddAuthenticator(migratedAuthenticator);
                    }

                    // Client info is updated last, which makes it the marker that this migration
                    // completed.
                    logContext.LogInfo($"Update clientInfo with info from from Authenticate app version {storedAppVersion}.");

                    // Update client info
                    var deviceInfoSettings = storageService.GetDeviceInfoSettings();
                    clientInfo.DeviceLocale = deviceInfoSettings.DeviceLocale;
                    clientInfo.DeviceName = deviceInfoSettings.DeviceName;
                    clientInfo.DeviceOsType = deviceInfoSettings.DeviceOsType;
                    clientInfo.SerializedAppVersion = serializedAppVersion;
                    // Setting this makes the check near the top of the method return early on
                    // every later call.
                    clientInfo.SerializedDataMigratedFromVersion = serializedAppVersion;
                    securIDDb.SetClientInfo(clientInfo);

                    logContext.LogInfo($"{authenticatorCount} Authenticator(s) migrated from Authenticate app version {storedAppVersion}.");
                }
                catch (Exception ex)
                {
                    // Catches everything, including AggregateException from the Wait calls, and
                    // reduces it to a log entry.
                    Logger.LogError($"Exception occurred: {ex}");
                }
            }
        }


        /// <summary>
        /// This method gets the the token seed from the Thor database.
        /// </summary>
        private PinnedByteArray GetTokenSeedFromThorSecurIdDatabase(string tokenSerialNumber)
        {
            // Declared outside the try so the finally block can dispose whatever was created
            // before a failure.
            SqliteConnection sqliteConnection = null;
            SqliteCommand tokenCommand = null;
            SqliteDataReader tokenReader = null;

            PinnedByteArray securIdDbEncryptionKey = null;
            PinnedByteArray tokenSeedAndNonce = null;
            PinnedByteArray nonce = null;

            try
            {
                var storageFilePath = Path.Combine(ApplicationData.Current.LocalFolder.Path, "RSATokenDB.sqlite");
                sqliteConnection = new SqliteConnection("Data Source=" + storageFilePath);

                sqliteConnection.Open();

                // Scans every row in the table and matches the serial in code instead of filtering
                // in SQL; the first matching row wins.
                tokenCommand = new SqliteCommand("SELECT * FROM Token", sqliteConnection);
                tokenReader = tokenCommand.ExecuteReader();

                // Column positions in the Token table: the serial is read as a string and the
                // protected seed as a blob.
                const int SERIAL_NUMBER = 0;
                const int TOKEN_SEED = 7;

                while (tokenReader.Read())
                {
                    if (tokenReader.GetString(SERIAL_NUMBER) == tokenSerialNumber)
                    {
                        // The blob is protected twice: first by Windows data protection, and
                        // inside that by AES-GCM.
                        byte[] protectedTokenData = tokenReader.GetFieldValue<byte[]>(TOKEN_SEED);

                        byte[] unprotectedTokenData = null;
                        Task.Run(async () =>
                        {
                            var unprotectedDataBuffer = await new DataProtectionProvider().UnprotectAsync(protectedTokenData.AsBuffer());
                            unprotectedTokenData = unprotectedDataBuffer.ToArray();
                        }).Wait();

                        // unprotectedTokenData is structured as follows: <non-secret nonce data><secret encrypted token data>
                        // The length of the non-secret nonce data is specified by the AES-GCM standard to be 12 bytes.  We use
                        // this information to split the encrypted token data into its respective elements below.
                        byte[] nonceData = new byte[12];
                        // With a 60-byte unprotected blob, for example, bytes 0–11 become the
                        // nonce and bytes 12–59 become the 48-byte remainder passed to decryption.
                        // A blob shorter than 12 bytes makes the array size negative and throws.
                        System.Buffer.BlockCopy(unprotectedTokenData, 0, nonceData, 0, nonceData.Length);

                        byte[] tokenSeedAndNonceData = new byte[unprotectedTokenData.Length - nonceData.Length];
                        System.Buffer.BlockCopy(unprotectedTokenData, nonceData.Length, tokenSeedAndNonceData, 0, tokenSeedAndNonceData.Length);

                        // The database key is fetched only once a matching row is found, so an
                        // unknown serial never touches the key database.
                        securIdDbEncryptionKey = GetThorSecurIDDatabaseKey();
                        tokenSeedAndNonce = new PinnedByteArray(tokenSeedAndNonceData);
                        nonce = new PinnedByteArray(nonceData);

                        // Decrypt the token
                        AesGcm aesGcm = new AesGcm();
                        // The returned buffer is new and belongs to the caller. The finally block
                        // disposes only the key, the ciphertext wrapper and the nonce, after the
                        // decryption has already produced its result.
                        return aesGcm.DecryptBlock(securIdDbEncryptionKey, tokenSeedAndNonce, nonce);
                    }
                }

                // Not found
                return null;
            }
            finally
            {
                // Runs on both the found and the not-found paths.
                sqliteConnection?.Dispose();
                tokenCommand?.Dispose();
                tokenReader?.Dispose();

                securIdDbEncryptionKey?.Dispose();
                tokenSeedAndNonce?.Dispose();
                nonce?.Dispose();
            }
        }


        /// <summary>
        /// This method gets the Thor SecurID database key.
        /// </summary>
        private PinnedByteArray GetThorSecurIDDatabaseKey()
        {
            SqliteConnection sqliteConnection = null;
            SqliteCommand keyCommand = null;
            SqliteDataReader keyReader = null;

            PinnedByteArray salt = null;
            PinnedByteArray encDbKey = null;
            PinnedByteArray encDbKeyAndNonce = null;
            PinnedByteArray nonce = null;

            try
            {                
                // A separate database from the token store; it holds the protected AES key and its
                // salt.
                var storageFilePath = Path.Combine(ApplicationData.Current.LocalFolder.Path, "RSAKeyDataDB.sqlite");
                sqliteConnection = new SqliteConnection("Data Source=" + storageFilePath);
                sqliteConnection.Open();

                keyCommand = new SqliteCommand("SELECT * FROM Key", sqliteConnection);
                keyReader = keyCommand.ExecuteReader();

                // Only the first row is used. If the table is empty, the field reads below throw,
                // and that ends the migration through the outer catch.
                keyReader.Read();

                const int PROTECTED_KEY = 1;
                const int PROTECTED_SALT = 2;

                // Column 1 holds the protected key and column 2 holds the protected salt; both are
                // unprotected in the same background task.
                byte[] protectedKeyData = keyReader.GetFieldValue<byte[]>(PROTECTED_KEY);
                byte[] protectedSaltData = keyReader.GetFieldValue<byte[]>(PROTECTED_SALT);

                byte[] unprotectedKeyData = null;
                byte[] unprotectedSaltData = null;
                Task.Run(async () =>
                {
                    var dataProtectionProvider = new DataProtectionProvider();
                    var unprotectedKeyBuffer = await dataProtectionProvider.UnprotectAsync(protectedKeyData.AsBuffer());
                    unprotectedKeyData = unprotectedKeyBuffer.ToArray();
                    var unprotectedSaltBuffer = await dataProtectionProvider.UnprotectAsync(protectedSaltData.AsBuffer());
                    unprotectedSaltData = unprotectedSaltBuffer.ToArray();
                }).Wait();

                // unprotectedKeyData is structured as follows: <non-secret nonce data><secret encrypted key data>
                // The length of the non-secret nonce data is specified by the AES-GCM standard to be 12 bytes.  We use
                // this information to split the encrypted key data into its respective elements below.
                byte[] nonceData = new byte[12];
                // Uses the same layout as the token blob: a 12-byte nonce, then the ciphertext
                // that the decryptor receives.
                System.Buffer.BlockCopy(unprotectedKeyData, 0, nonceData, 0, nonceData.Length);

                byte[] encDbKeyAndNonceData = new byte[unprotectedKeyData.Length - nonceData.Length];
                System.Buffer.BlockCopy(unprotectedKeyData, nonceData.Length, encDbKeyAndNonceData, 0, encDbKeyAndNonceData.Length);
                
                // The salt must turn out to be exactly 16 bytes, or GetThorDBEncryptionKey throws.
                salt = new PinnedByteArray(unprotectedSaltData);

                // This derived key decrypts the stored database key, which in turn decrypts each
                // token seed.
                encDbKey = GetThorDBEncryptionKey(salt);

                encDbKeyAndNonce = new PinnedByteArray(encDbKeyAndNonceData);
                nonce = new PinnedByteArray(nonceData);

                // Decrypt the database key
                AesGcm aesGcm = new AesGcm();
                // The result is owned by the caller; the salt, the derived key, the ciphertext and
                // the nonce are all disposed in the finally block.
                return aesGcm.DecryptBlock(encDbKey, encDbKeyAndNonce, nonce);
            }
            finally
            {
                sqliteConnection?.Dispose();
                keyCommand?.Dispose();
                keyReader?.Dispose();

                salt?.Dispose();
                encDbKey?.Dispose();
                encDbKeyAndNonce?.Dispose();
                nonce?.Dispose();
            }
        }


        /// <summary>
        /// This method gets a database encryption key.
        /// </summary>
        private PinnedByteArray GetThorDBEncryptionKey(PinnedByteArray salt)
        {
            // Key length and iteration count must match the values used when the old data was
            // encrypted, or AES-GCM decryption will fail.
            const int ENCRYPTION_KEY_BYTE_LENGTH = 16;
            const int PBKDF2_ITERATIONS = 3000;

            if (salt == null)
            {
                throw new ArgumentNullException(nameof(salt));
            }
            if (salt.Value == null)
            {
                throw new ArgumentException("Value property must not be null", nameof(salt));
            }

            // The salt length check shares the 16 constant with the output key length.
            if (salt.Value.Length != ENCRYPTION_KEY_BYTE_LENGTH)
            {
                throw new ArgumentException($"Value property must have length {ENCRYPTION_KEY_BYTE_LENGTH}", nameof(salt));
            }

            // The device-derived hash acts as the PBKDF2 password and is disposed as soon as the
            // key is derived.
            using (var dbKey = GetConvertedBiometricKey())
            {
                // This constructor overload uses HMAC-SHA1.
                var derivedBytes = new Rfc2898DeriveBytes(dbKey.Value, salt.Value, PBKDF2_ITERATIONS);

                try
                {
                    // Takes the first 16 bytes of output; any failure here is rethrown wrapped in
                    // CryptoException.
                    return new PinnedByteArray(derivedBytes.GetBytes(ENCRYPTION_KEY_BYTE_LENGTH));
                }
                catch (Exception e)
                {
                    throw new CryptoException(e);
                }
            }
        }


        /// <summary>
        /// This method gets a converted biometric key. 
        /// </summary>
        /// <returns>the converted biometric key value.</returns>
        private PinnedByteArray GetConvertedBiometricKey()
        {
            // Derives the key material from the device identifier alone, so it can be reproduced
            // only on the same device.
            string deviceId = GetThorDeviceIdUsedForBiometricKey().ToUpper();

            PinnedByteArray deviceIdBytes = null;
            PinnedByteArray combinedBytes = null;
            PinnedByteArray hashedCombinedBytes = null;
            PinnedByteArray firstHash = null;
            PinnedByteArray hashedBytes = null;

            try
            {
                // Convert the deviceID from string to bytes
                // UTF-8 encoding is used because UTF-16 encoding causes an encoding issue when converting the combined bytes from AES hash 128
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(deviceId);

                // Copies the encoded id into a pinned buffer; the buffer length equals the byte
                // count, which is 32 for the 32-character hex id.
                deviceIdBytes = new PinnedByteArray(new byte[byteArray.Length]);
                System.Buffer.BlockCopy(byteArray, 0, deviceIdBytes.Value, 0, byteArray.Length);

                // Hash the deviceId
                AesHash128 hash128 = new AesHash128();

                // This hash is round one of three: h1 = H(id), then h2 = H(id || h1), then the
                // result is H(id || h2).
                firstHash = hash128.Hash(deviceIdBytes.Value);

                // Combine the deviceID with the hash value
                hashedCombinedBytes = new PinnedByteArray(new byte[firstHash.Value.Length + deviceIdBytes.Value.Length]);
                // The id bytes come first and the hash is appended after them; this order must
                // match the old app, or the final key will differ.
                System.Buffer.BlockCopy(deviceIdBytes.Value, 0, hashedCombinedBytes.Value, 0, deviceIdBytes.Value.Length);
                System.Buffer.BlockCopy(firstHash.Value, 0, hashedCombinedBytes.Value, deviceIdBytes.Value.Length, firstHash.Value.Length);

                // Hash the combined bytes
                hashedBytes = hash128.Hash(hashedCombinedBytes.Value);

                // Generate bytes for a final hash
                combinedBytes = new PinnedByteArray(new byte[hashedBytes.Value.Length + deviceIdBytes.Value.Length]);
                System.Buffer.BlockCopy(deviceIdBytes.Value, 0, combinedBytes.Value, 0, deviceIdBytes.Value.Length);
                System.Buffer.BlockCopy(hashedBytes.Value, 0, combinedBytes.Value, deviceIdBytes.Value.Length, hashedBytes.Value.Length);

                // The returned hash belongs to the caller, and the using statement in
                // GetThorDBEncryptionKey disposes it. All the intermediate buffers are disposed in
                // the finally block.
                return hash128.Hash(combinedBytes.Value);
            }
            catch (SecurIDLibException)
            {
                // Library exceptions pass through unchanged, while any other exception is wrapped
                // once.
                throw;
            }
            catch (Exception ex)
            {
                throw new SecurIDLibException(ex);
            }
            finally
            {
                deviceIdBytes?.Dispose();
                combinedBytes?.Dispose();
                hashedCombinedBytes?.Dispose();
                firstHash?.Dispose();
                hashedBytes?.Dispose();
            }
        }


        /// <summary>
        /// This method gets the Thor device ID used for biometric key.
        /// </summary>
        private string GetThorDeviceIdUsedForBiometricKey()
        {     
            // The 16 GUID bytes, in ToByteArray order, are rendered as 32 uppercase hex characters
            // with the dashes removed.
            return BitConverter.ToString(new EasClientDeviceInformation().Id.ToByteArray()).Replace("-", "");
        }

    }


}
