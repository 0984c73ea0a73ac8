using System;

namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Represents SecurID errors that occur during application execution.
    /// </summary>
    public class SecurIDLibException : Exception 
    {
        /// <summary>
        /// Root of the toolkit's exception types; GetConvertedBiometricKey rethrows these unchanged
        /// and wraps any other exception in this type.
        /// </summary>
        internal const string SecurIDLibExceptionMessage = "A SecurIDLib exception occurred.";

        /// <summary>
        /// Initializes a new instance of the Exception class.
        /// </summary>
        public SecurIDLibException()
            : base(SecurIDLibExceptionMessage)
        { }

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified
        /// error message.
        /// </summary>
        /// <param name="msg">The message that describes the error.</param>
        public SecurIDLibException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified error message
        /// and a specifided inner exception.
        /// </summary>
        /// <param name="msg">The message that describes the error.</param>
        /// <param name="inner"> The exception is the cause of the current exception, or a null 
        /// reference if no inner exception is specified.</param>
        public SecurIDLibException(string msg, Exception inner)
            : base(msg, inner)
        { }

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="inner"> The exception that is the cause of the current exception, or a null 
        /// reference if no inner exception is specified.</param>
        public SecurIDLibException(Exception inner)
            : base(SecurIDLibExceptionMessage, inner)
        { }
    }
}
