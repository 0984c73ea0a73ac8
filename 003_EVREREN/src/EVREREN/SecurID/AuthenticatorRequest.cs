/*
 * Request base carrying the specification array as given, null included.
 */
namespace EVREREN.SecurID
{
    public abstract class AuthenticatorRequest
    {
        public AuthMethodSpecification[] Specifications { get; }

        public AuthenticatorRequest(AuthMethodSpecification[] specifications)
        {
            Specifications = specifications;
        }
    }
}
