/*
 * Carries a challenge method, the challenge itself and an authenticator's unique ID, inheriting
 * the memberless base type.
 */
using EVREREN.SecurID;

namespace PrivoDor.Core.Navigation_Parameters
{
	public class RespondToAuthChallengeViewModelParameter : BaseMfaAuthViewModelParam
	{
		public ChallengeAuthMethod ChallengeAuthMethod { set; get; }
		public AuthChallenge AuthChallenge { get; set; }
		public string AuthenticatorUniqueId { get; set; }
	}
}
