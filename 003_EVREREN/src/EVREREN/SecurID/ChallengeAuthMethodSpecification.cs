using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.DataAccess.Repositories;
using EVREREN.SecurID.DataAccess.Repositories.Exceptions;

namespace EVREREN.SecurID
{
    public class ChallengeAuthMethodSpecification : AuthMethodSpecification
    {
        public ChallengeAuthMethodSpecification()
        {}
    }
}
