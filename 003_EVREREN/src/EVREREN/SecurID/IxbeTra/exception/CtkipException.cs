using System;

namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Represents CT-KIP errors that occur during application execution.
    /// </summary>
    public class CtkipException : SecurIDLibException
    {
        /// <summary>
        /// Base type for all CT-KIP errors; it is itself a SecurIDLibException, so a general
        /// SecurID handler also catches these.
        /// </summary>
        internal const string CtkipExceptionMessage = "A CT-KIP exception occurred.";

        /// <summary>
        /// Initializes a new instance of the Exception class.
        /// </summary>
        public CtkipException()
            : base(CtkipExceptionMessage)
        { }

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified
        /// error message.
        /// </summary>
        /// <param name="msg">The message that describes the error.</param>
        public CtkipException(string msg)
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
        public CtkipException(string msg, Exception inner)
            : base(msg, inner)
        { 
        }

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="inner"> The exception that is the cause of the current exception, or a null 
        /// reference if no inner exception is specified.</param>
        public CtkipException(Exception inner)
            : base(CtkipExceptionMessage, inner)
        { 
        }
    }
}
