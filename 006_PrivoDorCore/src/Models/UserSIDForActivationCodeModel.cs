/*
 * Carries a list of software tokens, a CTKIP URL with its validity flag, and flags for user-SID
 * activation and unexpired credentials, all as unchecked settable properties.
 */
using EVREREN.SecurID;
using System.Collections.Generic;

namespace PrivoDor.Core.Models
{
  public class UserSIDForActivationCodeModel
  {
    public List<SoftwareTokenAuthenticator> ListOfSoftwareTokens { get; set; }
    public bool IsCtkipUrlIsValid { get; set; }
    public bool IsUserSIDAsActivationCodeEnabled { get; set; }
    public string CtkipUrl { get; set; }
    public bool IsSoftwareCredentialsAreNotExpired { get; set; }
  }
}
