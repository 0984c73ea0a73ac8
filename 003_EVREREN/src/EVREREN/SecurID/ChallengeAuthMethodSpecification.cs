/*
 * Specification asking for a challenge (approve/deny) method.
 */
using EVREREN.SecurID.DataAccess.Models;

namespace EVREREN.SecurID
{
    public class ChallengeAuthMethodSpecification : AuthMethodSpecification
    {
        public ChallengeAuthMethodSpecification()
        {}
    }
}
