using EVREREN.SecurID;
using EVREREN.SecurID.CloudServices.Models;

namespace PrivoDorHelper
{
    /// <summary>
    /// Sent back as the JSON payload of the GetAuthChallenge response.
    /// </summary>
    class SerializableAuthChallenge
    {
        public string RefId { get; set; }

        /// <summary>
        /// Gets or sets the section of notification which would be displayed
        /// on the device in the authentication message.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets code which user needs to enter to approve authentication.
        /// </summary>
        public string ConfirmCode { get; set; }

        /// <summary>
        /// Serialized as the enum's number, because no string enum converter is set up.
        /// </summary>
        public AuthChallengeConfirmationMethod ConfirmMethod { get; set; }

        /// <summary>
        /// Never null when built by GetAuthChallenge; an empty array means there are no display
        /// codes.
        /// </summary>
        public string[] ConfirmCodes { get; set; }

        /// <summary>
        /// Gets or sets the challenge type such as APPROVE, PASSWORD or BIOMETRIC.
        /// </summary>
        public AuthChallengeType AuthChallengeType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is actionable. An actionable notification means that
        /// the user can take action on the notification such as approving or denying it.
        /// If false, then the UI will display it differently as mostly an informative notification.
        /// When a notification becomes not actionable (because its status changes in the back end), the action buttons
        /// will be hidden.
        /// </summary>
        public bool Actionable { get; set; }


        /// <summary>
        /// Carries the tenant, user, factor, token and SDK id that are also copied into the local
        /// notification record.
        /// </summary>
        public StoredNotification StoredNotification { get; set; }
         
    }
}
