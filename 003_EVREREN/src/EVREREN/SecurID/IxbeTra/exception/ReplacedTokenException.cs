namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception thrown to indicate the token already existed and has been replaced.
    /// </summary>
    public class ReplacedTokenException : SecurIDLibException
    {
        /// <summary>
        /// The replaced token's serial number is stored as given.
        /// </summary>
        internal const string ReplacedTokenExceptionMessage = "The token already existed and was replaced.";

        /// <summary>
        /// Returns the replaced token's serial number.
        /// </summary>
        public string TokenSerial { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tokenSerial">The serial number.</param>
        public ReplacedTokenException(string tokenSerial)
            : base(ReplacedTokenExceptionMessage)
        {
            TokenSerial = tokenSerial;
        }
    }
}
