
/*
 * A software token authenticator variant that adds nothing to its base class.
 */
namespace EVREREN.SecurID.DataAccess.Models
{
    class SoftwareTokenAuthenticatorModel : AuthenticatorModel
    {
    }
}
