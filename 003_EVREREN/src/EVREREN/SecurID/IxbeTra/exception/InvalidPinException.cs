namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the PIN is invalid.
    /// </summary>
    public class InvalidPinException : SecurIDLibException
    {
        /// <summary>
        /// Fixed message, no inner exception.
        /// </summary>
        internal const string InvalidPinExceptionMessage = "The PIN is invalid.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public InvalidPinException()
            : base(InvalidPinExceptionMessage)
        {}
    }
}
