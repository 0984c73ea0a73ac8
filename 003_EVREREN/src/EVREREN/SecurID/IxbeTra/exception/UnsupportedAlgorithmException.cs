namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the token algorithm is not supported.
    /// </summary>
    public class UnsupportedAlgorithmException : SecurIDLibException
    {
        /// <summary>
        /// Fixed message, no inner exception.
        /// </summary>
        internal const string UnsupportedAlgorithmExceptionMessage = "The token algorithm is not supported.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public UnsupportedAlgorithmException()
            : base(UnsupportedAlgorithmExceptionMessage)
        {}
    }
}
