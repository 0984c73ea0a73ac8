using EVREREN.SecurID.CloudServices.Models;
using System;

namespace EVREREN.SecurID
{
    /// <summary>
    ///     Wrapper class for CloudServices NotificationModel which serves as the Authentication Challenge
    /// </summary>
    public class AuthChallenge
    {
        /// <summary>
        ///     Unique identifier for the Authentication Challenge.
        /// </summary>
        public string RefId => StoredNotification.RefId;

        /// <summary>
        ///     Title of the Authentication Challenge.
        /// </summary>
        public string ApplicationName => StoredNotification.AppName;

        /// <summary>
        ///     Confirmation code for Authentication Challenge.
        /// </summary>
        public string ConfirmCode => StoredNotification.ConfirmCode;

        /// <summary>
        ///     Confirmation Method of the Authentication Challenge if any.
        /// </summary>
        public AuthChallengeConfirmationMethod confirmationMethod => StoredNotification.ConfirmCodeMethod;

        /// <summary>
        ///     Multiple Confirmation Codes of the Authentication Challenge if any.
        /// </summary>
        public string[] confirmationDisplayCodes => StoredNotification.ConfirmCodes;

        /// <summary>
        ///     Type of Authentication Challenge.
        /// </summary>
        public AuthChallengeType AuthChallengeType => StoredNotification.Factor == "BIOMETRIC" ? AuthChallengeType.UVRequired : AuthChallengeType.UPRequired;

        /// <summary>
        ///     Whether it is actionable.
        /// </summary>
        public bool Actionable => StoredNotification.Factor == "APPROVE";

        /// <summary>
        ///     Authentication Challenge timestamp (UTC).
        /// </summary>
        public DateTime Timestamp { get; }

        /// <summary>
        ///     Generic notification stored from the Cloud Anywhere server.
        /// </summary>
        internal StoredNotification StoredNotification { get; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="AuthChallenge" /> class.
        /// </summary>
        /// <param name="storedNotification">The messaging service App notification received from the cloud.</param>
        public AuthChallenge(StoredNotification storedNotification)
        {
            // The timestamp is when this wrapper is built on the device, not when the server
            // issued the challenge.
            this.StoredNotification = storedNotification ?? throw new ArgumentNullException(nameof(storedNotification));
            // UTC, so callers must convert before showing local time.
            this.Timestamp = DateTime.UtcNow;
        }
    }
}
