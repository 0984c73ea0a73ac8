namespace PrivoDor.Core.Models
{
    /// <summary>
    /// Values of TokenMetadata.TokenPinType (the PIN mode of a software token, as the token
    /// parsers set it) for the tokens that need no PIN in the app. 33 is the mode where the PIN is
    /// added into the tokencode.
    /// </summary>
    public static class TokenPinType
    {
        /// <summary>
        /// The PIN is system generated, so the token is pinless.
        /// </summary>
        public const int SystemGenerated = 32;

        /// <summary>
        /// Fob style: the user types the PIN in front of the tokencode.
        /// </summary>
        public const int Fob = 31;
    }
}
