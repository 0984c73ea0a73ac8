/*
 * Marker base for the per-kind descriptions of requested methods.
 */
namespace EVREREN.SecurID
{
    public abstract class AuthMethodSpecification
    {
        protected AuthMethodSpecification()
        {}
    }
}
