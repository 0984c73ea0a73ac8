namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the CTF format is invalid.
    /// </summary>
    public class InvalidCtfFormatException : SecurIDLibException
    {
        /// <summary>
        /// Fixed message, no inner exception.
        /// </summary>
        internal const string InvalidCtfFormatExceptionMessage = "The CTF format is invalid.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public InvalidCtfFormatException()
            : base(InvalidCtfFormatExceptionMessage)
        {}
    }
}
