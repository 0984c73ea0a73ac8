namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception thrown to indicate the token already exists.
    /// </summary>
    public class DuplicateTokenException : SecurIDLibException
    {
        /// <summary>
        /// The serial number is stored as given, including null.
        /// </summary>
        internal const string DuplicateTokenExceptionMessage = "The token already exists.";

        /// <summary>
        /// Returns the duplicate token's serial number.
        /// </summary>
        public string TokenSerial { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tokenSerial">The serial number.</param>
        public DuplicateTokenException(string tokenSerial)
            : base(DuplicateTokenExceptionMessage)
        {
            TokenSerial = tokenSerial;
        }
    }
}
