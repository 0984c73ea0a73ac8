using System;

namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Represents errors that occur while encrypting data.
    /// </summary>
    public class CryptoException : SecurIDLibException
    {
        /// <summary>
        /// Base SecurIDLibException type for failures while encrypting, hashing or deriving keys;
        /// wraps the underlying exception when one is given.
        /// </summary>
        internal const string CryptoExceptionMessage = "A cryptographic error occurred.";

        /// <summary>
        /// Initializes a new instance of the Exception class.
        /// </summary>
        public CryptoException()
            : base(CryptoExceptionMessage)
        { }

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="inner"> The exception that is the cause of the current exception, or a null 
        /// reference if no inner exception is specified.</param>
        public CryptoException(Exception inner)
            : base(CryptoExceptionMessage, inner)
        { }
    }
}
