using System;

namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the SDTID token import has failed.
    /// </summary>
    public class TokenImportFailureException : SecurIDLibException
    {
        /// <summary>
        /// Has an inner-exception constructor so the cause of a failed import can be kept.
        /// </summary>
        internal const string TokenImportFailureExceptionMessage = "A token import error occurred.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public TokenImportFailureException()
            : base(TokenImportFailureExceptionMessage)
        { }

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="inner"> The exception that is the cause of the current exception, or a null 
        /// reference if no inner exception is specified.</param>
        public TokenImportFailureException(Exception inner)
            : base(TokenImportFailureExceptionMessage, inner)
        { }
    }
}
