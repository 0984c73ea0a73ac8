using EVREREN.SecurID;

namespace PrivoDor.Core.Models
{
  /// <summary>
  /// Token Otp Data Model Class.
  /// </summary>
  public class TokenOtpData
  {
    /// <summary>
    /// Tokencode holds the displayed code as text; OtpOfMfa keeps the Otp object it came from.
    /// </summary>
    public string Tokencode { get; set; }
    public Otp OtpOfMfa { get; set; }
  }
}
