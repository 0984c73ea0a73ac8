using System;
using System.Linq;
using EVREREN.SecurID.DataAccess.Models;

namespace EVREREN.SecurID
{
    /// <summary>
    /// The AddAuthenticatorRequest is meant to be used as a parent class of AddMfaAuthenticatorRequest class.
    /// It provides the constructor that checks the arguments shared by all authenticator types.
    /// </summary>
    public class AddAuthenticatorRequest : AuthenticatorRequest
    {
        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        /// <value>
        /// The friendly name.
        /// </value>
        public string FriendlyName { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddAuthenticatorRequest"/> class.
        /// </summary>
        /// <param name="specification">The specification of the auth method to add.</param>
        /// <param name="friendlyName">The friendly name of the <see cref="Authenticator"/>.</param>
        /// <exception cref="System.ArgumentException">Argument cannot exceed ${MfaSecurID.FriendlyNameMaxLength} characters.</exception>
        public AddAuthenticatorRequest(AuthMethodSpecification specification, string friendlyName = null)
            : this(new[] { specification }, friendlyName)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddAuthenticatorRequest"/> class.
        /// </summary>
        /// <param name="specifications">The specifications of the auth methods to add.</param>
        /// <param name="friendlyName">The friendly name of the <see cref="Authenticator"/>.</param>
        /// <exception cref="System.ArgumentNullException">
        /// specifications
        /// </exception>
        /// <exception cref="System.ArgumentException">Argument cannot be empty - specifications
        /// or
        /// Items in array cannot be null - specifications
        /// or
        /// Argument cannot exceed ${MfaSecurID.FriendlyNameMaxLength} characters. - friendlyName</exception>
        public AddAuthenticatorRequest(AuthMethodSpecification[] specifications, string friendlyName = null)
            : base(specifications)
        {
            // Base constructor already received the array, so these checks run only after it has
            // finished.
            if (specifications == null)
                throw new ArgumentNullException(nameof(specifications));

            if (specifications.Length == 0)
                throw new ArgumentException("Argument cannot be empty", nameof(specifications));

            // One null entry anywhere rejects the whole request.
            if (specifications.Any(x => x == null))
                throw new ArgumentException("Items in array cannot be null", nameof(specifications));

            // Null is allowed and skips the length check; only a non-null name longer than
            // MfaSecurID.FriendlyNameMaxLength is rejected.
            FriendlyName = friendlyName;

            if (FriendlyName != null && FriendlyName.Length > MfaSecurID.FriendlyNameMaxLength)
                throw new ArgumentException($"Argument cannot exceed {MfaSecurID.FriendlyNameMaxLength} characters.",
                    nameof(friendlyName));
        }
    }
}
