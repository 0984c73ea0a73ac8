using EVREREN.SecurID;
using EVREREN.SecurID.CloudServices.Models;
using System.Collections.Generic;

namespace PrivoDor.Core.Services
{
    /// <summary>
    /// This is a serializable object that contains the details of the authentication challenge
    /// that the server is waiting for.
    /// </summary>
    public class SerializableAuthChallenge
    {
        /// <summary>
        /// Unique Id for the device being used as a authenticator
        /// </summary>
        public string RefId { get; set; }

        /// <summary>
        /// The application that the authentication is attempting to authenticate against.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// The Confirm Code required to authenticate a software token.
        /// </summary>
        public string ConfirmCode { get; set; }

        /// <summary>
        /// The Confirm Method required to authenticate.
        /// </summary>
        public AuthChallengeConfirmationMethod ConfirmMethod { get; set; }

        /// <summary>
        /// A list of confirmation codes that will be displayed and one selected to authenticate.
        /// </summary>
        public List<string> ConfirmCodes { get; set; }

        /// <summary>
        /// This member is the type of authentication that will be required
        /// </summary>
        public AuthChallengeType AuthChallengeType { get; set; }

        /// <summary>
        /// This member tells whether the challenge is actionable
        /// </summary>
        public bool Actionable { get; set; }

        /// <summary>
        /// This member holds the original stored notification
        /// </summary>
        public StoredNotification StoredNotification { get; set; }
    }
}
