namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the token has expired.
    /// </summary>
    public class ExpiredTokenException : SecurIDLibException
    {
        /// <summary>
        /// Fixed message, no inner exception.
        /// </summary>
        internal const string ExpiredTokenExceptionMessage = "The token has expired.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExpiredTokenException()
            : base(ExpiredTokenExceptionMessage)
        {  }
    }
}
