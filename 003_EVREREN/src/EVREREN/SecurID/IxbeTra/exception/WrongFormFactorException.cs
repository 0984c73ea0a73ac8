namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the token form factor is not suppored.
    /// </summary>
    public class WrongFormFactorException : SecurIDLibException
    {        
        /// <summary>
        /// Fixed message, no inner exception.
        /// </summary>
        internal const string WrongFormFactorExceptionMessage = "The token form factor is not supported.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public WrongFormFactorException()
            : base(WrongFormFactorExceptionMessage)
        {}
    }
}
