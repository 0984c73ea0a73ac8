namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the token format is not supported.
    /// </summary>
    public class UnsupportedTokenFormatException : SecurIDLibException
    {
        /// <summary>
        /// Fixed message, no inner exception.
        /// </summary>
        internal const string UnsupportedTokenFormatExceptionMessage = "The token format is not supported.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public UnsupportedTokenFormatException()
            : base(UnsupportedTokenFormatExceptionMessage)
        {}
    }
}
