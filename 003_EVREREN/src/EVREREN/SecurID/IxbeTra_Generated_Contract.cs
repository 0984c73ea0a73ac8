using System;
using System.Collections.Generic;
using System.Linq;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.Exceptions;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Represents an OtpAuthMethod auth method specification.
    /// </summary>
    /// <seealso cref="EVREREN.SecurID.AuthMethodSpecification" />
    public class OtpAuthMethodSpecification : AuthMethodSpecification
    {
        /// <summary>
        /// Gets the seed source.
        /// </summary>
        /// <value>
        /// The seed source.
        /// </value>
        public OtpSeedSource SeedSource { get; private set; }

        /// <summary>
        /// Gets the CTF string.
        /// </summary>
        /// <value>
        /// The CTF string.
        /// </value>
        public string CtfString { get; private set; }

        /// <summary>
        /// Gets the CTF password.
        /// </summary>
        /// <value>
        /// The CTF password.
        /// </value>
        public string CtfPassword { get; private set; }

        /// <summary>
        /// Gets the CTKIP URL.
        /// </summary>
        /// <value>
        /// The CTKIP URL.
        /// </value>
        public string CtkipUrl { get; private set; }

        /// <summary>
        /// Gets the CTKIP activation code.
        /// </summary>
        /// <value>
        /// The CTKIP activation code.
        /// </value>
        public string CtkipActivationCode { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the CTKIP certificate will always be accepted.
        /// </summary>
        /// <value>
        /// True if the CTKIP certificate will always be accepted, otherwise false.
        /// </value>
        public bool CtkipAcceptUntrustedCertificate { get; private set; }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        public string FilePath { get; private set; }

        /// <summary>
        /// Gets the file password.
        /// </summary>
        /// <value>
        /// The file password.
        /// </value>
        public string FilePassword { get; private set; }

        /// <summary>
        /// Private so that instances come only from the Create methods, each of which sets
        /// SeedSource together with the properties that source uses.
        /// </summary>
        private OtpAuthMethodSpecification()
        {
        }

        /// <summary>
        /// Creates an auth method from CAS.
        /// </summary>
        /// <returns>
        /// The constructed <see cref="T:EVREREN.SecurID.OtpAuthMethodSpecification" /> instance.
        /// </returns>
        public static OtpAuthMethodSpecification Create()
        {
            // The Cas source carries no extra data, so every CTF, CTKIP and file property stays
            // null on this instance.
            return new OtpAuthMethodSpecification()
            {
                SeedSource = OtpSeedSource.Cas                
            };
        }

        /// <summary>
        /// Creates an auth method from ctf string.
        /// </summary>
        /// <param name="ctfString">The ctf string.</param>
        /// <param name="password">The file password.</param>
        /// <returns>
        /// The constructed <see cref="T:EVREREN.SecurID.OtpAuthMethodSpecification" /> instance.
        /// </returns>
        public static OtpAuthMethodSpecification CreateFromCtf(string ctfString, string password)
        {
            // Only the CTF string is required; a null password is kept as given, for CTF data that
            // carries no password.
            if (ctfString == null) throw new ArgumentNullException(nameof(ctfString));

            return new OtpAuthMethodSpecification()
            {
                SeedSource = OtpSeedSource.Ctf,
                CtfString = ctfString,
                CtfPassword = password                
            };
        }

        /// <summary>
        /// Creates an auth method from ctkip url and activation code.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <param name="activationCode">The activation code.</param>
        /// <param name="acceptUntrustedCertificate">if set to <c>true</c> CTKIP will always accept the server certificate (regardless of validity).</param>
        /// <returns>
        /// The constructed <see cref="T:EVREREN.SecurID.OtpAuthMethodSpecification" /> instance.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// url
        /// or
        /// activationCode
        /// </exception>
        public static OtpAuthMethodSpecification CreateFromCtkip(string url, string activationCode, bool acceptUntrustedCertificate)
        {
            // Both the URL and the activation code are required; an empty string passes these
            // checks, and only null is rejected.
            if (url == null) throw new ArgumentNullException(nameof(url));
            if (activationCode == null) throw new ArgumentNullException(nameof(activationCode));

            // The certificate flag is stored as passed, and nothing here checks or alters it.
            return new OtpAuthMethodSpecification()
            {
                SeedSource = OtpSeedSource.Ctkip,
                CtkipUrl = url,
                CtkipActivationCode = activationCode,
                CtkipAcceptUntrustedCertificate = acceptUntrustedCertificate
            };
        }

        /// <summary>
        /// Creates an auth method from a file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="password">The file password.</param>
        /// <returns>
        /// The constructed <see cref="T:EVREREN.SecurID.OtpAuthMethodSpecification" /> instance.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">filePath</exception>
        public static OtpAuthMethodSpecification CreateFromFile(string filePath, string password)
        {
            // The file password may be null; only the path is checked, and an empty path passes
            // this check.
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            return new OtpAuthMethodSpecification()
            {
                SeedSource = OtpSeedSource.File,
                FilePath = filePath,
                FilePassword = password
            };
        }
    }

    /// <summary>
    /// An unforgeable token used to authentic the user to the OtpAuthPasswordProtection module.
    /// </summary>
    public class OtpAuthPasswordProtectionToken
    {
        #region Private Data Variables

        /// <summary>
        /// Together with ExpirationTime, the UUID is the data the MAC covers, so a fresh UUID per
        /// token gives each token its own MAC.
        /// </summary>
        private string _uuid;
        private byte[] _mac;
        /// <summary>
        /// The HMAC key is held only inside the SecureContainer; the pinned copy that comes from
        /// GenerateHmacKey is disposed when the constructor's using block ends.
        /// </summary>
        private SecureContainer _hMacKey;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the expiration time.
        /// </summary>
        /// <value>
        /// The expiration time.
        /// </value>
        public DateTime ExpirationTime { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="OtpAuthPasswordProtectionToken"/> class.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <exception cref="OtpAuthPasswordProtectionIncorrectPasswordException"></exception>
        internal OtpAuthPasswordProtectionToken(string password)
        {
            // The password is checked before any key material is derived, so a wrong password
            // throws and no token object is ever returned.
            using (new LogContext(MfaSecurID.GetLogger(), typeof(OtpAuthPasswordProtectionToken), ".ctor"))
            {
                SecureStorage secureStorage = new SecureStorage(new LoggerFactory(() => MfaSecurID.GetLogger()));

                // Is the password valid?              
                if (!secureStorage.ValidateProtectionPassword(password))
                {
                    throw new OtpAuthPasswordProtectionIncorrectPasswordException();
                }

                // Set the UUID
                _uuid = Guid.NewGuid().ToString();

                // Set the expiration time.
                ExpirationTime = DateTime.MaxValue;

                // Get the otp security data.
                var otpSecurity = secureStorage.GetOtpSecurity();

                // Generate the HMAC key from the password and salt bytes.
                using (PinnedByteArray pinnedPasswordBytes = new PinnedByteArray(System.Text.Encoding.UTF8.GetBytes(password)))
                using (PinnedByteArray pinnedSalt = new PinnedByteArray(DataProtector.UnprotectData(otpSecurity.Hkspap)))
                using (PinnedByteArray hMacKey = secureStorage.GenerateHmacKey(pinnedSalt, pinnedPasswordBytes))
                {
                    // The key must be stored before ComputeMac runs, because ComputeMac reads it
                    // back out of _hMacKey.
                    _hMacKey = new SecureContainer(hMacKey);

                    // Compute the MAC
                    _mac = ComputeMac();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the data for mac generation.
        /// </summary>
        /// <returns></returns>
        private byte[] GetDataForMacGeneration()
        {
            // ToLongTimeString holds only the time of day and follows the current culture, so two
            // expiration times with the same clock time produce the same bytes here.
            byte[] uuidBytes = System.Text.Encoding.UTF8.GetBytes(_uuid);
            byte[] expirationTimeBytes = System.Text.Encoding.UTF8.GetBytes(ExpirationTime.ToLongTimeString());      

            // The data is the UUID bytes followed directly by the time bytes, with no separator.
            // For example, 36 UUID bytes plus 8 time bytes make 44 bytes.
            byte[] data = new byte[uuidBytes.Length + expirationTimeBytes.Length];
            System.Buffer.BlockCopy(uuidBytes, 0, data, 0, uuidBytes.Length);
            System.Buffer.BlockCopy(expirationTimeBytes, 0, data, uuidBytes.Length, expirationTimeBytes.Length);

            return data;
        }

        /// <summary>
        /// Computes the mac.
        /// </summary>
        /// <returns></returns>
        private byte[] ComputeMac()
        {
            // The key is taken out of the container only for this call, and disposing the pinned
            // array ends that copy's use.
            using (PinnedByteArray hmacKeyBytes = _hMacKey.GetData())
            {
                using (var hmac = new System.Security.Cryptography.HMACSHA256(hmacKeyBytes.Value))
                {                   
                    return hmac.ComputeHash(GetDataForMacGeneration());
                }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Determines whether the password protection token is valid.
        /// </summary>
        /// <returns>
        ///   True if the password protection token is valid, otherwise false.
        /// </returns>
        internal bool IsValid()
        {
            // The MAC is recomputed from the current fields and compared with the one taken at
            // construction. Both MACs use the same stored key, so they differ only if the UUID or
            // expiration data has changed.
            bool isMacValid = System.Linq.Enumerable.SequenceEqual(ComputeMac(), this._mac);
            // ExpirationTime is DateTime.MaxValue for a password token, so this time check always
            // passes and only the MAC check decides.
            bool isTokenCurrent = DateTime.UtcNow < ExpirationTime;

            return (isMacValid && isTokenCurrent);
        }

        #endregion
    }

    /// <summary>
    /// An unforgeable token used to authentic the user to the OtpAuthPinProtection module.
    /// </summary>
    public class OtpAuthPinProtectionToken
    {
        #region Private Data Variables

        private readonly string _uuid;
        private readonly byte[] _mac;
        private readonly SecureContainer _hMacKey;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the expiration time.
        /// </summary>
        /// <value>
        /// The expiration time.
        /// </value>
        public DateTime ExpirationTime { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="OtpAuthPinProtectionToken"/> class.
        /// </summary>
        /// <param name="pin">The pin.</param>
        /// <exception cref="OtpAuthPinProtectionIncorrectPinException"></exception>
        internal OtpAuthPinProtectionToken(string pin)
        {
            // The PIN is validated before the token is built, so a wrong PIN throws
            // OtpAuthPinProtectionIncorrectPinException and no token exists.
            using (new LogContext(MfaSecurID.GetLogger(), typeof(OtpAuthPinProtectionToken), ".ctor"))
            {
                SecureStorage secureStorage = new SecureStorage(new LoggerFactory(() => MfaSecurID.GetLogger()));

                // Is the PIN valid?
                if (!secureStorage.ValidateProtectionPin(pin))
                {
                    // Unlike the password token, this one expires three minutes after it is
                    // created, measured in UTC.
                    throw new OtpAuthPinProtectionIncorrectPinException();
                }

                // Set the UUID
                _uuid = Guid.NewGuid().ToString();

                // Set the expiration time.
                ExpirationTime = DateTime.UtcNow.AddMinutes(3);

                // Get the otp security data.
                var otpSecurity = secureStorage.GetOtpSecurity();

                // Generate the HMAC key from the PIN and salt bytes.
                using (PinnedByteArray pinnedPinBytes = new PinnedByteArray(System.Text.Encoding.UTF8.GetBytes(pin)))
                using (PinnedByteArray pinnedSalt = new PinnedByteArray(DataProtector.UnprotectData(otpSecurity.Hkspip)))
                using (PinnedByteArray hMacKey = secureStorage.GenerateHmacKey(pinnedSalt, pinnedPinBytes))
                {
                    // As with the password token, the key is stored before the MAC is computed
                    // because ComputeMac reads _hMacKey.
                    _hMacKey = new SecureContainer(hMacKey);

                    // Compute the MAC
                    _mac = ComputeMac();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the data for mac generation.
        /// </summary>
        /// <returns></returns>
        private byte[] GetDataForMacGeneration()
        {
            byte[] uuidBytes = System.Text.Encoding.UTF8.GetBytes(_uuid);
            // Only the time of day of the expiry goes into the MAC data, and it is formatted with
            // the current culture.
            byte[] expirationTimeBytes = System.Text.Encoding.UTF8.GetBytes(ExpirationTime.ToLongTimeString());

            byte[] data = new byte[uuidBytes.Length + expirationTimeBytes.Length];
            System.Buffer.BlockCopy(uuidBytes, 0, data, 0, uuidBytes.Length);
            System.Buffer.BlockCopy(expirationTimeBytes, 0, data, uuidBytes.Length, expirationTimeBytes.Length);

            return data;
        }

        /// <summary>
        /// Computes the mac.
        /// </summary>
        /// <returns></returns>
        private byte[] ComputeMac()
        {
            using (PinnedByteArray hmacKeyBytes = _hMacKey.GetData())
            {
                using (var hmac = new System.Security.Cryptography.HMACSHA256(hmacKeyBytes.Value))
                {
                    return hmac.ComputeHash(GetDataForMacGeneration());
                }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Determines whether the PIN protection token is valid.
        /// </summary>
        /// <returns>
        ///   True if the PIN protection token is valid, otherwise false.
        /// </returns>
        internal bool IsValid()
        {            
            bool isMacValid = System.Linq.Enumerable.SequenceEqual(ComputeMac(), this._mac);
            // ExpirationTime was set from UtcNow, so it is compared with UtcNow here; mixing in
            // local time would shift the three-minute window.
            bool isTokenCurrent = DateTime.UtcNow < ExpirationTime;

            return (isMacValid && isTokenCurrent);
        }

        #endregion
    }

        /// <summary>
        /// An push notification received for an authentication. The message can be
        /// sent by a SecurID calling application using <see cref="MfaSecurID.NotifyPushNotificationDevice" />
        /// to be forwarded using a platform appropriate method. The message contents are forwarded with no
        /// modification to the client SDK. In the case of Android platforms, the received message is expected
        /// to be an array of <see cref="byte"/>. For iOS platforms the message is expected to be JSON string 
        /// of format {"F":"ver=0&c=aa08&e=7c95bd2c&j=j_security_check&h=230b900d748a5385077c010f",
        /// "R":"9f874328-f1ad-4ba2-ad92-7992c20ecd7b-10dd9b79d0211cc4af9b","NV":true}.
        /// </summary>
    public class PushNotification
    {
        /// <summary>
        /// The user account.
        /// </summary>
        public UserAccount UserAccount { get; }

        /// <summary>
        /// Push notification reference id.
        /// </summary>
        public string RefId { get; }

        /// <summary>
        /// True if the notification has been validate, otherwise false.
        /// </summary>
        public bool Actionable { get; }

        /// <summary>
        /// Initialize a new instance of <see cref="PushNotification" />.
        /// </summary>
        /// <param name="userAccount">The user account.</param>
        /// <param name="refId">The push notification reference id.</param>
        /// <param name="actionable">true if notification reference is valid, otherwise false.</param>
        /// <exception cref="System.ArgumentNullException">userAccount is null.</exception>
        /// <exception cref="System.ArgumentException">The refId is null or empty.</exception>
        internal PushNotification(UserAccount userAccount, string refId, bool actionable)
        {
            // Both arguments are checked before any property is assigned, so a notification never
            // holds a null account or an empty reference id.
            if (userAccount == null)
                throw new System.ArgumentNullException("userAccount");

            if (string.IsNullOrEmpty(refId))
                throw new System.ArgumentException("Argument cannot be null or empty", "refId");

            UserAccount = userAccount;
            RefId = refId;
            Actionable = actionable;
        }
    }

    /// <summary>
    /// Represents a QR code authentication method.
    /// </summary>
    /// <seealso cref="AuthMethod" />
    public class QRCodeAuthMethod : AuthMethod
    {       
        internal QRCodeAuthMethod(DataAccess.Models.QRCodeAuthMethodModel qrCodeAuthMethod, ILoggerFactory loggerFactory)
            : base(qrCodeAuthMethod, loggerFactory)
        {           
        }

        /// <summary>
        /// Creates an <see cref="AuthChallenge" /> from the specified QR code.
        /// </summary>
        /// <param name="qrCode">The QR code.</param>
        /// <returns>
        /// An <see cref="AuthChallenge" /> instance.
        /// </returns>
        /// <exception cref="ArgumentNullException">qrCode</exception>
        public static AuthChallenge ParseQRCode(string qrCode)
        {
            // The returned challenge is built from fixed literal values, so its content never
            // depends on the qrCode argument beyond the null check.
            if (qrCode == null)
                throw new ArgumentNullException(nameof(qrCode));

            // Invent a stored notification using hardcoded values
            CloudServices.Models.StoredNotification csNotification = new CloudServices.Models.StoredNotification()
            {
                TenantId = "voyager-avengers-02",
                SdkId = "7b47ab18e5c9f423335e",
                UserId = "0fc1af6a-c648-4651-94ff-46d54978df4b",
                RefId = "bdf99984-b6fb-4c77-af70-30a74909880b=ABCD",
                Token = "8906cecd-6c03-c378-7a8a-621a61f2c4d9",
                Factor = "APPROVE",
                AppName = "Example Bank",
                ConfirmCode = "ABCD"
            };

            // Every non-null input yields a challenge built from the same stored-notification
            // values.
            return new AuthChallenge(csNotification);
        }
    }

    /// <summary>
    /// Represents a QR code auth method specification.
    /// </summary>
    /// <seealso cref="AuthMethodSpecification" />
    public class QRCodeAuthMethodSpecification : AuthMethodSpecification
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QRCodeAuthMethodSpecification"/> class.
        /// </summary>
        public QRCodeAuthMethodSpecification()
        {

        }
    }

    /// <summary>
    /// Represents a request to remove auth methods.
    /// </summary>
    /// <seealso cref="UpdateAuthenticatorRequest" />
    public class RemoveAuthMethodsRequest : UpdateAuthenticatorRequest
    {
        /// <summary>
        /// Gets the auth methods.
        /// </summary>
        /// <value>
        /// The auth methods.
        /// </value>
        public AuthMethod[] AuthMethods { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveAuthMethodsRequest"/> class.
        /// </summary>
        /// <param name="authMethods">The auth methods.</param>
        /// <exception cref="System.ArgumentNullException">authMethods</exception>
        /// <exception cref="System.ArgumentException">authMethods</exception>
        public RemoveAuthMethodsRequest(AuthMethod[] authMethods)
            : base(null)
        {
            // No auth method specifications are passed to the base, so the base empty-array check
            // does not apply; the methods are checked here instead.
            if (authMethods == null)
                throw new System.ArgumentNullException("authMethods");

            // An empty array is rejected, so any request built this way names at least one auth
            // method.
            if (authMethods.Length == 0)
                throw new System.ArgumentException("Argument cannot be empty", "authMethods");

            this.AuthMethods = authMethods;
        }
    }

    /// <summary>
    /// Represents a software token authenticator.
    /// </summary>
    /// <seealso cref="Authenticator" />
    public class SoftwareTokenAuthenticator : Authenticator
    {
        #region Internal Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwareTokenAuthenticator" /> class.
        /// </summary>
        /// <param name="authenticatorModel">The authenticatorModel.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <param name="securIDDb">The securIDDb.</param>
        /// <param name="userService">The userService.</param>
        /// <param name="authenticatorFactory">The authenticatorFactory.</param>
        internal SoftwareTokenAuthenticator(DataAccess.Models.AuthenticatorModel authenticatorModel, ILoggerFactory loggerFactory, DataAccess.ISecurIDDb securIDDb, CloudServices.Interfaces.IUserService userService, CloudServices.Interfaces.IAuthenticatorFactory authenticatorFactory)
            : base(authenticatorModel, loggerFactory, securIDDb, userService, authenticatorFactory)
        {
            // The log scope is entered and left straight away, so it only marks that construction
            // took place.
            using (var context = new LogContext(this.Logger, typeof(SoftwareTokenAuthenticator), ".ctor"))
            {
            }
        }

        /// <summary>
        /// Internal constructor for setting the above four dependencies to null.
        /// </summary>
        /// <param name="loggerFactory">The loggerFactory.</param>
        internal SoftwareTokenAuthenticator(ILoggerFactory loggerFactory)
                : base(loggerFactory)
        {
            using (var context = new LogContext(this.Logger, typeof(SoftwareTokenAuthenticator), ".ctor"))
            {
            }
        }
        #endregion

        #region OtpAuthPasswordProtection

        /// <summary>
        /// Determines whether the OtpAuth methods are password protected.
        /// </summary>
        /// <returns>
        /// True if protected, otherwise false.
        /// </returns>
        public static bool IsOtpAuthPasswordProtected()
        {
            // This gives the same answer as IsOtpAuthPasswordProtectionConfigured, which it calls
            // directly.
            using (var context = new LogContext(MfaSecurID.GetLogger(), typeof(SoftwareTokenAuthenticator), nameof(IsOtpAuthPasswordProtected)))
            {
                return IsOtpAuthPasswordProtectionConfigured();
            }
        }

        /// <summary>
        /// Determines whether the OtpAuth method password protection is configured.
        /// </summary>
        /// <returns>
        /// True if configured, otherwise false.
        /// </returns>
        public static bool IsOtpAuthPasswordProtectionConfigured()
        {
            using (var context = new LogContext(MfaSecurID.GetLogger(), typeof(SoftwareTokenAuthenticator), nameof(IsOtpAuthPasswordProtectionConfigured)))
            {
                SecureStorage secureStorage = new SecureStorage(new LoggerFactory(() => MfaSecurID.GetLogger()));
                return (secureStorage.IsPasswordProtectionConfigured());
            }
        }

        /// <summary>
        /// Validates the OtpAuthPasswordProtection password requirements.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <exception cref="OtpAuthPasswordProtectionInvalidPasswordException"></exception>
        private static void ValidateOtpAuthPasswordProtectionPasswordRequirements(string password)
        {
            using (var context = new LogContext(MfaSecurID.GetLogger(), typeof(SoftwareTokenAuthenticator), nameof(ValidateOtpAuthPasswordProtectionPasswordRequirements)))
            {
                if (password == null)
                    throw new System.ArgumentNullException(nameof(password));

                // The length is counted in UTF-16 characters, and the allowed range is 1 to 20
                // inclusive. For example, a 21-character password is rejected.
                if (password.Length < OtpAuthPasswordProtectionPasswordMinLength ||
                        password.Length > OtpAuthPasswordProtectionPasswordMaxLength)
                {
                    context.LogError($"The OtpAuthPasswordProtection password does not meet the requirements. The password length must be between {OtpAuthPasswordProtectionPasswordMinLength} and {OtpAuthPasswordProtectionPasswordMaxLength}.");
                    throw new OtpAuthPasswordProtectionInvalidPasswordException();
                }
            }

        }

        /// <summary>
        /// Adds the otp authentication password protection.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <exception cref="System.ArgumentNullException">password</exception>
        public static void AddOtpAuthPasswordProtection(string password)
        {
            using (var context = new LogContext(MfaSecurID.GetLogger(), typeof(SoftwareTokenAuthenticator), nameof(AddOtpAuthPasswordProtection)))
            {
                if (password == null)
                    throw new System.ArgumentNullException(nameof(password));

                // The length rules are checked before any storage call, so an out-of-range
                // password changes nothing in storage.
                ValidateOtpAuthPasswordProtectionPasswordRequirements(password);
                
                SecureStorage secureStorage = new SecureStorage(new LoggerFactory(() => MfaSecurID.GetLogger()));
                secureStorage.ConfigureProtectionPassword(password);
            }
        }

        /// <summary>
        /// Removes the otp authentication password protection.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <exception cref="OtpAuthPasswordProtectionNotConfiguredException"></exception>
        /// <exception cref="System.ArgumentNullException">password</exception>
        public static void RemoveOtpAuthPasswordProtection(string password)
        {
            using (var context = new LogContext(MfaSecurID.GetLogger(), typeof(SoftwareTokenAuthenticator), nameof(RemoveOtpAuthPasswordProtection)))
            {
                // Configuration is checked before the password, so with nothing configured the
                // NotConfigured exception comes first, even when the password is null.
                if (!IsOtpAuthPasswordProtectionConfigured())
                    throw new OtpAuthPasswordProtectionNotConfiguredException();

                // A null or empty password is allowed only while no SoftwareTokenAuthenticator
                // holds an OtpAuthMethod. Otherwise this throws ArgumentNullException, even when
                // the password is empty rather than null.
                if (password == null || password.Length == 0)
                {
                    // Allow to pass empty passwords if OTP Auth Methods cannot be decrypted without user interaction
                    var tokens = MfaSecurID.GetInstance()
                        .GetAuthenticators()
                        .Where(a => a.GetType() == typeof(SoftwareTokenAuthenticator) && a.GetAuthMethods().Any(am => am.GetType() == typeof(OtpAuthMethod)));
                    // Count enumerates all authenticators and their auth methods once; any match
                    // means a password is required.
                    if (tokens.Count() > 0)
                        throw new System.ArgumentNullException(nameof(password));
                }

                // Storage gets the password as passed, which may still be null or empty when no
                // OTP methods exist.
                SecureStorage secureStorage = new SecureStorage(new LoggerFactory(() => MfaSecurID.GetLogger()));
                secureStorage.RemoveProtectionPassword(password);
            }
        }

        /// <summary>
        /// Updates the otp authentication password protection password.
        /// </summary>
        /// <param name="oldPassword">The old password.</param>
        /// <param name="newPassword">The new password.</param>
        /// <exception cref="OtpAuthPasswordProtectionNotConfiguredException"></exception>
        /// <exception cref="System.ArgumentNullException">
        /// oldPassword
        /// or
        /// newPassword
        /// </exception>
        public static void UpdateOtpAuthPasswordProtectionPassword(string oldPassword, string newPassword)
        {
            using (var context = new LogContext(MfaSecurID.GetLogger(), typeof(SoftwareTokenAuthenticator), nameof(UpdateOtpAuthPasswordProtectionPassword)))
            {
                // Only the new password goes through the length rules; the old one is checked only
                // for null and is left for storage to verify.
                if (!IsOtpAuthPasswordProtectionConfigured())
                    throw new OtpAuthPasswordProtectionNotConfiguredException();

                if (oldPassword == null)
                    throw new System.ArgumentNullException(nameof(oldPassword));

                if (newPassword == null)
                    throw new System.ArgumentNullException(nameof(newPassword));

                ValidateOtpAuthPasswordProtectionPasswordRequirements(newPassword);
                
                SecureStorage secureStorage = new SecureStorage(new LoggerFactory(() => MfaSecurID.GetLogger()));
                secureStorage.ReconfigureProtectionPassword(oldPassword, newPassword);
            }
        }

        /// <summary>
        /// Gets the otp authentication password protection token.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns>
        /// The token.
        /// </returns>
        /// <exception cref="OtpAuthPasswordProtectionNotConfiguredException"></exception>
        /// <exception cref="System.ArgumentNullException">password</exception>
        public static OtpAuthPasswordProtectionToken GetOtpAuthPasswordProtectionToken(string password)
        {
            using (var context = new LogContext(MfaSecurID.GetLogger(), typeof(SoftwareTokenAuthenticator), nameof(GetOtpAuthPasswordProtectionToken)))
            {
                if (!IsOtpAuthPasswordProtectionConfigured())
                    throw new OtpAuthPasswordProtectionNotConfiguredException();

                if (password == null)
                    throw new System.ArgumentNullException(nameof(password));

                // The token constructor checks the password against storage and throws if it is
                // wrong.
                return new OtpAuthPasswordProtectionToken(password);
            }
        }

        /// <summary>
        /// These bounds are used by ValidateOtpAuthPasswordProtectionPasswordRequirements. Changing
        /// them does not affect any password already stored.
        /// </summary>
        private const int OtpAuthPasswordProtectionPasswordMinLength = 1;
        private const int OtpAuthPasswordProtectionPasswordMaxLength = 20;

        #endregion
    }

    /// <summary>
    /// Token Metadata from the token's service record.
    /// </summary>
    public class TokenMetadata
    {
        private readonly EVREREN.SecurID.DataAccess.Models.TokenMetadataModel _tokenMetadata;

        /// <summary>
        /// Type of the string token serial.
        /// </summary>
        /// <value>
        /// The token serial number.
        /// </value>
        public string TokenSerialNumber
        {
            get { return _tokenMetadata.TokenSerial; }
        }

        /// <summary>
        /// Type of the int otp interval.
        /// </summary>
        /// <value>
        /// The otp interval.
        /// </value>
        public int OtpInterval
        {
            get { return _tokenMetadata.PRNDuration; }
        }

        /// <summary>
        /// Type of the int otp digits.
        /// </summary>
        /// <value>
        /// The otp digits.
        /// </value>
        public int OtpDigits
        {
            get { return _tokenMetadata.PRNLength; }
        }

        /// <summary>
        /// Type of the int token pin.
        /// </summary>
        /// <value>
        /// The type of the token PIN.
        /// </value>
        public int TokenPinType
        {
            get { return _tokenMetadata.PRNType; }
        }

        /// <summary>
        /// Type of the ulong token expiration date.
        /// </summary>
        /// <value>
        /// The token expiration date.
        /// </value>
        public ulong TokenExpirationDate
        {
            get { return _tokenMetadata.ExpirationDate; }
        }

        /// <summary>
        /// The checksum comes straight from the model; the second constructor never sets it, so on
        /// those instances it is the model's default.
        /// </summary>
        internal byte[] Checksum
        {
            get { return _tokenMetadata.Checksum; }
        }

        /// <summary>
        /// Gets a value indicating whether the token supports transaction signing.
        /// </summary>
        /// <value>
        /// True if the token supports transaction signing, false otherwise.
        /// </value>
        public bool SupportsTransactionSigning
        {
            // The transaction-signing members and Enabled return fixed values, so none of them
            // reflect the stored model.
            get { return false; }
        }

        /// <summary>
        /// Type of the int signature counter limit.
        /// </summary>
        /// <value>
        /// The signature counter limit.
        /// </value>
        public int SignatureCounterLimit
        {
            get { return 0; }
        }

        /// <summary>
        /// Type of the ulong signature date.
        /// </summary>
        /// <value>
        /// The date of the signature.
        /// </value>
        public ulong SignatureDate
        {
            get { return 0; }
        }

        /// <summary>
        /// Type of the uint signature count.
        /// </summary>
        /// <value>
        /// The count of the signature.
        /// </value>
        public uint SignatureCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TokenMetadata"/> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// A null model is rejected here, because every property reads _tokenMetadata without
        /// checking it.
        /// </summary>
        internal TokenMetadata(EVREREN.SecurID.DataAccess.Models.TokenMetadataModel tokenMetadata)
        {
            _tokenMetadata = tokenMetadata ?? throw new ArgumentNullException(nameof(tokenMetadata));
        }

        internal TokenMetadata(string tokenSerialNumber,
                        int otpInterval,
                        int otpDigits,
                        int tokenPinType,
                        ulong tokenExpirationDate)
        {
            _tokenMetadata = new DataAccess.Models.TokenMetadataModel
            {
                TokenSerial = tokenSerialNumber,
                PRNDuration = otpInterval,
                PRNLength = otpDigits,
                PRNType = tokenPinType,
                ExpirationDate = tokenExpirationDate,
            };
        }
    }

    /// <summary>
    /// Represents a request to update an authenticator.
    /// </summary>
    /// <seealso cref="AuthenticatorRequest" />
    public abstract class UpdateAuthenticatorRequest : AuthenticatorRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateAuthenticatorRequest"/> class.
        /// </summary>
        /// <param name="specifications">The specifications.</param>
        /// <exception cref="System.ArgumentException">specifications</exception>
        public UpdateAuthenticatorRequest(AuthMethodSpecification[] specifications) : base(specifications)
        {
            // Null is allowed and is what the derived requests pass; only a non-null empty array
            // is rejected.
            if (specifications != null && specifications.Length == 0)
                throw new System.ArgumentException("Argument cannot be empty", "specifications");
        }
    }

    /// <summary>
    /// Represents a request to update authenticator firmware.
    /// </summary>
    /// <seealso cref="UpdateAuthenticatorRequest" />
    public class UpdateFirmwareRequest : UpdateAuthenticatorRequest
    {
        /// <summary>
        /// Gets the firmware image bytes.
        /// </summary>
        /// <value>
        /// The firmware image bytes.
        /// </value>
        public byte[] FirmwareImageBytes { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateFirmwareRequest"/> class.
        /// If the firmwareImageBytes is null, the firmware will be updated if applicable.
        /// </summary>
        /// <param name="firmwareImageBytes">The firmware image bytes.</param>
        public UpdateFirmwareRequest(byte[] firmwareImageBytes) : base(null)
        {
            // A null image is kept as given, and per the summary it means the firmware is updated
            // if applicable.
            this.FirmwareImageBytes = firmwareImageBytes;
        }
    }

    /// <summary>
    /// Represents a request to update a friendly name.
    /// </summary>
    /// <seealso cref="UpdateAuthenticatorRequest" />
    public class UpdateFriendlyNameRequest : UpdateAuthenticatorRequest
    {
        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        /// <value>
        /// The friendly name.
        /// </value>
        public string FriendlyName { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateFriendlyNameRequest"/> class.
        /// </summary>
        /// <param name="friendlyName">Name of the friendly.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public UpdateFriendlyNameRequest(string friendlyName) : base(null)
        {
            this.FriendlyName = friendlyName;

            // A null name passes, and only names longer than MfaSecurID.FriendlyNameMaxLength are
            // rejected. The value is assigned first, but a throw leaves no object behind.
            if (this.FriendlyName != null && this.FriendlyName.Length > MfaSecurID.FriendlyNameMaxLength)
                throw new System.ArgumentException($"Argument cannot exceed {MfaSecurID.FriendlyNameMaxLength} characters.", nameof(friendlyName));
        }
    }

    /// <summary>
    /// Represents a request to update a push token.
    /// </summary>
    /// <seealso cref="UpdateAuthenticatorRequest" />
    public class UpdatePushTokenRequest : UpdateAuthenticatorRequest
    {
        /// <summary>
        /// Gets the push token.
        /// </summary>
        /// <value>
        /// The push token.
        /// </value>
        public string PushToken { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatePushTokenRequest"/> class.
        /// </summary>
        /// <param name="pushToken">The push token.</param>
        public UpdatePushTokenRequest(string pushToken) : base(null)
        {
            this.PushToken = pushToken;
        }
    }

    /// <summary>
    /// User account identifier.
    /// </summary>
    public class UserAccount : IEquatable<UserAccount>
    {
        private readonly DataAccess.Models.UserAccountModel _userAccountModel;

        private const int _tenantMaxLength = 256;
        private const int _emailMaxLength = 256;        

        /// <summary>
        /// The tenant alias.
        /// </summary>
        public string TenantAlias { get { return _userAccountModel.TenantAlias; } }

        /// <summary>
        /// The email.
        /// </summary>
        public string Email { get { return _userAccountModel.Email; } }

        /// <summary>
        /// The user uuid.
        /// </summary>
        public string UserUuid { get { return _userAccountModel.UserUuid; } }

        internal UserAccount(DataAccess.Models.UserAccountModel userAccountModel)
        {
            // Instances made from a model keep its values untrimmed, while the public constructor
            // always trims.
            this._userAccountModel = userAccountModel ?? throw new System.ArgumentNullException(nameof(userAccountModel));
        }

        /// <summary>
        /// Initialize a new instance of <see cref="UserAccount" />.
        /// </summary>
        /// <param name="tenant">The tenant name or alias.</param>
        /// <param name="email">The user email.</param>
        /// <exception cref="System.ArgumentNullException">
        /// tenant is null
        ///     - or -
        /// email is null
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// tenant is an empty string
        ///     - or -
        /// email is an empty string
        /// </exception>
        public UserAccount(string tenant, string email)
        {
            if (tenant == null)
                throw new System.ArgumentNullException(nameof(tenant));

            // Trim any whitespace.
            var trimmedTenant = tenant.Trim();
            if (trimmedTenant.Length == 0)
                throw new System.ArgumentException("Argument cannot be empty or whitespace.", nameof(tenant));
            if (trimmedTenant.Length > _tenantMaxLength)
                throw new System.ArgumentException($"Argument cannot exceed {_tenantMaxLength} characters.", nameof(tenant));

            if (email == null)
                throw new System.ArgumentNullException(nameof(email));

            var trimmedEmail = email.Trim();
            if (trimmedEmail.Length == 0)
                throw new System.ArgumentException("Argument cannot be empty or whitespace.", nameof(email));
            if (trimmedEmail.Length > _emailMaxLength)
                throw new System.ArgumentException($"Argument cannot exceed {_emailMaxLength} characters.", nameof(email));

            // UserUuid is left unset, so it is null on accounts built from a tenant and an email.
            this._userAccountModel = new DataAccess.Models.UserAccountModel
            {
                TenantAlias = trimmedTenant,
                Email = trimmedEmail,
            };
        }

        #region IEquatable implementation
        /// <summary>
        /// Performs a logical equality comparison.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as UserAccount);
        }

        /// <summary>
        /// Determines whether the specified user account has the same tenant and email, ignoring case.
        /// </summary>
        /// <returns></returns>
        public bool Equals(UserAccount other)
        {
            // Only tenant and email take part in equality, ignoring case; UserUuid plays no part.
            return other != null &&
                    string.Equals(TenantAlias, other.TenantAlias, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(Email, other.Email, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Lower-casing keeps the hash consistent with the case-insensitive Equals. This throws
            // if the tenant or email is null, which can happen only for an account built from a
            // model.
            return HashCode.Combine(TenantAlias.ToLower(), Email.ToLower());
        }

        public static bool operator ==(UserAccount left, UserAccount right)
        {
            // The default comparer handles null on either side, so two null accounts compare as
            // equal.
            return EqualityComparer<UserAccount>.Default.Equals(left, right);
        }

        public static bool operator !=(UserAccount left, UserAccount right)
        {
            return !(left == right);
        }
        #endregion
    }

    public class Version
    {
        internal Version()
        {

        }

        internal Version(int major, int minor, int patch)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }

        [Newtonsoft.Json.JsonProperty(JsonPropertyNameMajor)]
        public int Major { get; internal set; }

        [Newtonsoft.Json.JsonProperty(JsonPropertyNameMinor)]
        public int Minor { get; internal set; }

        [Newtonsoft.Json.JsonProperty(JsonPropertyNamePatch)]
        public int Patch { get; internal set; }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (obj is Version version)
            {
                return Major == version.Major &&
                    Minor == version.Minor &&
                    Patch == version.Patch;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Major, Minor, Patch);
        }

        public override string ToString()
        {
            return $"{this.Major}.{this.Minor}.{this.Patch}";
        }

        #region JSON Property Name Constants
        /// <summary>
        /// These names fix the JSON keys for serialization, so renaming them breaks compatibility
        /// with previously stored JSON.
        /// </summary>
        private const string JsonPropertyNameMajor = "major";
        private const string JsonPropertyNameMinor = "minor";
        private const string JsonPropertyNamePatch = "patch";
        #endregion
    }
}
