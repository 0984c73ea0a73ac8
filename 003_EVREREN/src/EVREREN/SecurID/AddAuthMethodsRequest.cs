using System;
using EVREREN.SecurID.DataAccess.Models;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Class representing a request to add any number of auth methods to an <see cref="Authenticator"/>.
    /// </summary>
    /// <seealso cref="EVREREN.SecurID.UpdateAuthenticatorRequest" />
    /// <seealso cref="EVREREN.SecurID.DataAccess.Models.AuthMethodModel" />
    public class AddAuthMethodsRequest : UpdateAuthenticatorRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddAuthMethodsRequest"/> class.
        /// </summary>
        /// <param name="specifications">The specifications of the auth methods (and optional authenticators) to add.</param>
        /// <exception cref="ArgumentNullException"><paramref name="specifications"/> is <see langword="null"/>.</exception>
        public AddAuthMethodsRequest(AuthMethodSpecification[] specifications) : base(specifications)
        {
            // The null check runs after the base constructor has already received the array, but
            // no empty check is made, so an empty array is accepted here.
            if (specifications == null)
            {
                throw new ArgumentNullException(nameof(specifications));
            }
        }
    }
}
