namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the PIN length is invalid.
    /// </summary>
    public class InvalidPinLengthException : SecurIDLibException
    {
        /// <summary>
        /// Fixed message, no inner exception.
        /// </summary>
        internal const string InvalidPinLengthExceptionMessage = "The PIN length is invalid.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public InvalidPinLengthException()
            : base(InvalidPinLengthExceptionMessage)
        {}
    }
}
