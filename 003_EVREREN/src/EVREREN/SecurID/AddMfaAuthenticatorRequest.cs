using System;
using EVREREN.SecurID.DataAccess.Models;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Class representing a request to add an MFA <see cref="Authenticator"/>.
    /// </summary>
    public class AddMfaAuthenticatorRequest : AddAuthenticatorRequest
    {
        /// <summary>
        /// Limits are counted in UTF-16 characters, not bytes: a 256-character limit allows exactly
        /// 256 characters, and 257 throws.
        /// </summary>
        private const int _appIdMaxLength = 256;
        private const int _registrationCodeMaxLength = 256;
        private const int _pushTokenMaxLength = 2048;

        ///<summary>
        ///Gets the application Identifier for SecurID cloud .
        ///</summary>
        public string AppId { get; }

        /// <summary>
        /// Gets the FCM connection token.
        /// </summary>
        public string PushToken { get; }

        /// <summary>
        /// Gets the user account.
        /// </summary>
        public UserAccount UserAccount { get; }

        /// <summary>
        /// Gets the registration code.
        /// </summary>
        public string RegistrationCode { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddMfaAuthenticatorRequest" /> class.
        /// </summary>
        /// <param name="appId">The application identifier.</param>
        /// <param name="userAccount">The user account.</param>
        /// <param name="registrationCode">The registration code.</param>
        /// <param name="pushToken">The Google Firebase Foundation (FCM) token.</param>
        /// <param name="specifications">The auth methods to add.</param>
        /// <param name="friendlyName">The friendly name.</param>
        /// <exception cref="System.ArgumentNullException">appId
        /// or
        /// registrationCode
        /// or
        /// userAccount</exception>
        /// <exception cref="System.ArgumentException">
        /// Argument cannot exceed ${AppIdMaxLength} characters. - appId
        /// or
        /// Argument cannot exceed ${RegistrationCodeMaxLength} characters. - registrationCode
        /// or
        /// Argument cannot exceed ${PushTokenMaxLength} characters. - pushToken
        /// </exception>
        public AddMfaAuthenticatorRequest(string appId, UserAccount userAccount, string registrationCode,
            string pushToken, AuthMethodSpecification[] specifications, string friendlyName)
            : base(specifications, friendlyName)
        {
            // Checks run in parameter order, so when several arguments are bad only the first
            // failure is reported.
            AppId = appId ?? throw new ArgumentNullException(nameof(appId));
            if (AppId.Length > _appIdMaxLength)
                throw new ArgumentException($"Argument cannot exceed {_appIdMaxLength} characters.", nameof(appId));

            UserAccount = userAccount ?? throw new ArgumentNullException(nameof(userAccount));

            RegistrationCode = registrationCode ?? throw new ArgumentNullException(nameof(registrationCode));
            if (RegistrationCode.Length > _registrationCodeMaxLength)
                throw new ArgumentException($"Argument cannot exceed {_registrationCodeMaxLength} characters.",
                    nameof(registrationCode));

            // The push token is optional; null passes, while an empty string also passes because
            // only its length is checked.
            PushToken = pushToken;
            if (PushToken != null && PushToken.Length > _pushTokenMaxLength)
                throw new ArgumentException($"Argument cannot exceed {_pushTokenMaxLength} characters.",
                    nameof(pushToken));
        }
    }
}
