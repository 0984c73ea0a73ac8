using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using Microsoft.Data.Sqlite;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess.Legacy.DesktopToken.Exceptions;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.IxbeTra.util;
using EVREREN.SecurID.Logging;
using AesGcm = EVREREN.SecurID.Cryptography.AesGcm;

namespace EVREREN.SecurID.DataAccess.Legacy.DesktopToken
{
    /// <summary>
    /// Moves the software tokens of the older desktop token app (4.x, found through
    /// DesktopTokenAppInfo) into this app's database.
    /// The desktop database is read as an SQLite file with two tables:
    ///   UserProfile(Sid TEXT, PasswordProtected INTEGER, Salt BLOB, SessionSecret BLOB)
    ///   Token(Sid TEXT, SerialNumber TEXT, Name TEXT, Seed BLOB, Digits INTEGER, Interval INTEGER,
    ///         PinMode INTEGER, ExpirationDate INTEGER [ms since 1970])
    /// Each user's seeds are AES-GCM encrypted (12-byte nonce, then cipher text and tag) with the
    /// user's 16-byte session secret. The session secret is DPAPI protected, or, for a password
    /// protected profile, AES-GCM encrypted the same way with PBKDF2(password, Salt, 3000, 16 bytes).
    /// </summary>
    public class DesktopTokenDataMigrator : LoggableObject
    {
        private const int SupportedMajorVersion = 4;
        private const int NonceSize = 12;
        private const int KeySize = 16;
        private const int Pbkdf2Iterations = 3000;

        private static DesktopTokenDataMigrator _desktopTokenDataMigrator;
        private static readonly object _staticLockObj = new object();

        private readonly ISecurIDDbFactory _securIDDbFactory;

        #region Private Classes
        private class UserProfile
        {
            internal bool PasswordProtected { get; set; }
            internal byte[] Salt { get; set; }
            internal byte[] SessionSecret { get; set; }
        }
        #endregion

        private DesktopTokenDataMigrator(ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _securIDDbFactory = new SecurIDDbFactory(loggerFactory);
        }

        /// <summary>
        /// Returns the single migrator. Creating it reads nothing, so it is safe without a desktop
        /// token app.
        /// </summary>
        internal static DesktopTokenDataMigrator GetInstance(ILoggerFactory loggerFactory)
        {
            lock (_staticLockObj)
            {
                if (_desktopTokenDataMigrator == null)
                {
                    _desktopTokenDataMigrator = new DesktopTokenDataMigrator(loggerFactory);
                }
            }

            return _desktopTokenDataMigrator;
        }

        #region Public Properties
        /// <summary>
        /// A 4.x desktop token app is installed.
        /// </summary>
        public bool SupportedVersionDetected
        {
            get
            {
                using (var logContext = new LogContext(Logger, typeof(DesktopTokenDataMigrator)))
                {
                    try
                    {
                        return DesktopTokenAppInfo.FileVersionInfo.FileMajorPart == SupportedMajorVersion;
                    }
                    catch (Exception ex)
                    {
                        logContext.LogVerbose($"No desktop token app detected: {ex.Message}");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// The desktop database holds a token of this user that is not stored here yet.
        /// </summary>
        public bool MigrationNeeded
        {
            get
            {
                using (var logContext = new LogContext(Logger, typeof(DesktopTokenDataMigrator)))
                {
                    try
                    {
                        var storedSerials = GetStoredTokenSerials(_securIDDbFactory.GetSecurIDDbInstance());
                        return ReadTokens(DesktopTokenAppInfo.DatabasePath, GetUserSid()).Any(t => !storedSerials.Contains(t.TokenMetadataModel.TokenSerial));
                    }
                    catch (Exception ex)
                    {
                        logContext.LogVerbose($"Desktop token database not readable: {ex.Message}");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// This user's profile in the desktop database is password protected.
        /// </summary>
        public bool DevicePasswordRequired
        {
            get
            {
                using (var logContext = new LogContext(Logger, typeof(DesktopTokenDataMigrator)))
                {
                    try
                    {
                        var profile = ReadUserProfile(DesktopTokenAppInfo.DatabasePath, GetUserSid());
                        return profile != null && profile.PasswordProtected;
                    }
                    catch (Exception ex)
                    {
                        logContext.LogVerbose($"Desktop token database not readable: {ex.Message}");
                        return false;
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Stores every token of this user from the desktop database as a software token. Tuples
        /// in the result hold (name, serial number).
        /// </summary>
        /// <param name="password">the desktop profile password, when the profile has one</param>
        public DesktopSoftwareTokenMigrationResult MigrateDesktopSoftwareTokens(string password = null)
        {
            using (var logContext = new LogContext(Logger, typeof(DesktopTokenDataMigrator), nameof(MigrateDesktopSoftwareTokens)))
            {
                var result = new DesktopSoftwareTokenMigrationResult()
                {
                    TokensMigrated = new List<Tuple<string, string>>(),
                    TokensAlreadyMigrated = new List<Tuple<string, string>>(),
                    TokensNotMigrated = new List<Tuple<string, string>>()
                };

                try
                {
                    string databasePath;
                    string sid = GetUserSid();
                    UserProfile profile;
                    List<DesktopSoftwareTokenObject> tokens;
                    try
                    {
                        databasePath = DesktopTokenAppInfo.DatabasePath;
                        profile = ReadUserProfile(databasePath, sid);
                        tokens = ReadTokens(databasePath, sid);
                    }
                    catch (Exception ex)
                    {
                        logContext.LogError($"Desktop token database not available: {ex}");
                        result.MigrationStatus = DesktopSoftwareTokenMigrationStatus.DatabaseNotFound;
                        return result;
                    }

                    if (profile == null)
                    {
                        result.MigrationStatus = DesktopSoftwareTokenMigrationStatus.NoUserProfilesFoundInDatabase;
                        return result;
                    }

                    if (tokens.Count == 0)
                    {
                        result.MigrationStatus = DesktopSoftwareTokenMigrationStatus.NoTokensFound;
                        return result;
                    }

                    PinnedByteArray sessionSecret;
                    try
                    {
                        sessionSecret = GetSessionSecret(profile, password);
                    }
                    catch (DesktopTokenDataMigratorPasswordRequiredException)
                    {
                        result.MigrationStatus = DesktopSoftwareTokenMigrationStatus.PasswordRequired;
                        return result;
                    }
                    catch (DesktopTokenDataMigratorSeedDecryptionException)
                    {
                        result.MigrationStatus = DesktopSoftwareTokenMigrationStatus.PasswordIncorrect;
                        return result;
                    }
                    catch (Exception ex)
                    {
                        logContext.LogError($"Session secret not decrypted: {ex}");
                        result.MigrationStatus = DesktopSoftwareTokenMigrationStatus.SessionSecretDecryptionFailed;
                        return result;
                    }

                    var securIDDb = _securIDDbFactory.GetSecurIDDbInstance();
                    var storedSerials = GetStoredTokenSerials(securIDDb);
                    int softwareTokenCount = storedSerials.Count;
                    bool limitReached = false;
                    int seedFailures = 0;

                    using (sessionSecret)
                    {
                        foreach (var token in tokens)
                        {
                            var metadata = token.TokenMetadataModel;
                            var nameAndSerial = new Tuple<string, string>(metadata.Nickname ?? string.Empty, metadata.TokenSerial);

                            if (storedSerials.Contains(metadata.TokenSerial))
                            {
                                result.TokensAlreadyMigrated.Add(nameAndSerial);
                                continue;
                            }

                            if (softwareTokenCount >= AuthenticatorFactory.MaxSoftwareTokenAuthenticators)
                            {
                                limitReached = true;
                                result.TokensNotMigrated.Add(nameAndSerial);
                                continue;
                            }

                            PinnedByteArray seed;
                            try
                            {
                                seed = DecryptGcm(sessionSecret, token.Seed.Value);
                            }
                            catch (Exception ex)
                            {
                                logContext.LogError($"Seed of token {metadata.TokenSerial} not decrypted: {ex.Message}");
                                seedFailures++;
                                result.TokensNotMigrated.Add(nameAndSerial);
                                continue;
                            }

                            try
                            {
                                using (seed)
                                {
                                    securIDDb.AddAuthenticator(BuildSoftwareToken(metadata, seed));
                                }
                                storedSerials.Add(metadata.TokenSerial);
                                softwareTokenCount++;
                                result.TokensMigrated.Add(nameAndSerial);
                            }
                            catch (Exception ex)
                            {
                                logContext.LogError($"Token {metadata.TokenSerial} not migrated: {ex.Message}");
                                result.TokensNotMigrated.Add(nameAndSerial);
                            }
                        }
                    }

                    foreach (var token in tokens)
                    {
                        token.Seed.Dispose();
                    }

                    if (result.TokensMigrated.Count > 0)
                    {
                        // The SDK keeps its authenticators in memory; reload them so the new ones show.
                        MfaSecurID.GetInstance().RefreshAuthenticators();
                        result.MigrationStatus = result.TokensNotMigrated.Count == 0
                            ? DesktopSoftwareTokenMigrationStatus.Success
                            : DesktopSoftwareTokenMigrationStatus.SomeTokensNotMigrated;
                    }
                    else if (limitReached)
                    {
                        result.MigrationStatus = DesktopSoftwareTokenMigrationStatus.MaximumSoftwareCredentialsReached;
                    }
                    else if (seedFailures > 0 && seedFailures == result.TokensNotMigrated.Count)
                    {
                        result.MigrationStatus = DesktopSoftwareTokenMigrationStatus.SeedDecryptionFailed;
                    }
                    else
                    {
                        result.MigrationStatus = DesktopSoftwareTokenMigrationStatus.NoApplicableCredentialsFound;
                    }

                    logContext.LogInfo($"{result.TokensMigrated.Count} desktop token(s) migrated, {result.TokensAlreadyMigrated.Count} already present, {result.TokensNotMigrated.Count} not migrated.");
                    return result;
                }
                catch (Exception ex)
                {
                    logContext.LogError($"Exception occurred: {ex}");
                    result.MigrationStatus = DesktopSoftwareTokenMigrationStatus.GeneralError;
                    return result;
                }
            }
        }
        #endregion

        #region Private Methods
        private static string GetUserSid()
        {
            return WindowsIdentity.GetCurrent().User.ToString();
        }

        private static HashSet<string> GetStoredTokenSerials(ISecurIDDb securIDDb)
        {
            return new HashSet<string>(securIDDb.GetAuthenticators()
                .OfType<SoftwareTokenAuthenticatorModel>()
                .SelectMany(a => a.AuthMethods.OfType<OtpAuthMethodModel>())
                .Select(m => m.Metadata?.TokenSerial)
                .Where(s => s != null));
        }

        private static SqliteConnection OpenDatabase(string databasePath)
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder()
            {
                DataSource = databasePath,
                Mode = SqliteOpenMode.ReadOnly
            }.ToString());
            connection.Open();
            return connection;
        }

        private static UserProfile ReadUserProfile(string databasePath, string sid)
        {
            using (var connection = OpenDatabase(databasePath))
            using (var command = new SqliteCommand("SELECT PasswordProtected, Salt, SessionSecret FROM UserProfile WHERE Sid = @sid", connection))
            {
                command.Parameters.AddWithValue("@sid", sid);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }

                    return new UserProfile()
                    {
                        PasswordProtected = reader.GetInt32(0) != 0,
                        Salt = reader.IsDBNull(1) ? null : reader.GetFieldValue<byte[]>(1),
                        SessionSecret = reader.GetFieldValue<byte[]>(2)
                    };
                }
            }
        }

        /// <summary>
        /// Reads this user's tokens; each Seed still holds the encrypted seed.
        /// </summary>
        private static List<DesktopSoftwareTokenObject> ReadTokens(string databasePath, string sid)
        {
            var tokens = new List<DesktopSoftwareTokenObject>();
            using (var connection = OpenDatabase(databasePath))
            using (var command = new SqliteCommand("SELECT SerialNumber, Name, Seed, Digits, Interval, PinMode, ExpirationDate FROM Token WHERE Sid = @sid", connection))
            {
                command.Parameters.AddWithValue("@sid", sid);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tokens.Add(new DesktopSoftwareTokenObject()
                        {
                            TokenMetadataModel = new TokenMetadataModel()
                            {
                                TokenSerial = reader.GetString(0),
                                Nickname = reader.IsDBNull(1) ? null : reader.GetString(1),
                                PRNLength = reader.GetInt32(3),
                                PRNDuration = reader.GetInt32(4),
                                PRNType = reader.GetInt32(5),
                                ExpirationDate = (ulong)reader.GetInt64(6)
                            },
                            Seed = new PinnedByteArray(reader.GetFieldValue<byte[]>(2))
                        });
                    }
                }
            }

            return tokens;
        }

        /// <summary>
        /// Unprotects the profile's session secret: with DPAPI, or with the password for a password
        /// protected profile.
        /// </summary>
        private static PinnedByteArray GetSessionSecret(UserProfile profile, string password)
        {
            if (!profile.PasswordProtected)
            {
                return new PinnedByteArray(DataProtector.UnprotectData(profile.SessionSecret));
            }

            if (password == null)
            {
                throw new DesktopTokenDataMigratorPasswordRequiredException();
            }

            using (var derivedBytes = new Rfc2898DeriveBytes(System.Text.Encoding.UTF8.GetBytes(password), profile.Salt, Pbkdf2Iterations))
            using (var passwordKey = new PinnedByteArray(derivedBytes.GetBytes(KeySize)))
            {
                try
                {
                    return DecryptGcm(passwordKey, profile.SessionSecret);
                }
                catch (CryptographicException)
                {
                    throw new DesktopTokenDataMigratorSeedDecryptionException();
                }
            }
        }

        /// <summary>
        /// Decrypts nonce (12 bytes) followed by cipher text and tag.
        /// </summary>
        private static PinnedByteArray DecryptGcm(PinnedByteArray key, byte[] data)
        {
            using (var nonce = new PinnedByteArray(data.Take(NonceSize).ToArray()))
            using (var encrypted = new PinnedByteArray(data.Skip(NonceSize).ToArray()))
            {
                return new AesGcm().DecryptBlock(key, encrypted, nonce);
            }
        }

        /// <summary>
        /// Builds the software token the way the file and CTF imports do: the seed encrypted by
        /// secure storage and DPAPI protected, the metadata checksummed and validated.
        /// </summary>
        private SoftwareTokenAuthenticatorModel BuildSoftwareToken(TokenMetadataModel metadata, PinnedByteArray seed)
        {
            var secureStorage = new SecureStorage(LoggerFactory);

            using (var encryptedSeed = secureStorage.EncryptData(seed))
            {
                metadata.Checksum = secureStorage.ComputeTokenHash(metadata);

                TokenValidator.ValidateToken(metadata, null, true);

                var model = new SoftwareTokenAuthenticatorModel()
                {
                    UniqueId = Guid.NewGuid().ToString(),
                    FriendlyName = metadata.Nickname
                };
                model.AuthMethods.Add(new OtpAuthMethodModel()
                {
                    Metadata = metadata,
                    Seed = DataProtector.ProtectData(encryptedSeed.Value)
                });

                return model;
            }
        }
        #endregion
    }
}
