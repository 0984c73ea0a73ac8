using System;

namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Represents errors that occur during CT-KIP communication.
    /// </summary>
    public class CtkipCommunicationException : CtkipException
    {
        /// <summary>
        /// Derives from CtkipException, so catching CtkipException also catches communication
        /// failures.
        /// </summary>
        internal const string CtkipCommunicationExceptionMessage = "A CT-KIP communication error occurred.";

        /// <summary>
        /// Initializes a new instance of the Exception class.
        /// </summary>
        public CtkipCommunicationException()
            : base(CtkipCommunicationExceptionMessage)
        { }

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified
        /// error message.
        /// </summary>
        /// <param name="msg">The message that describes the error.</param>
        public CtkipCommunicationException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="inner"> The exception that is the cause of the current exception, or a null 
        /// reference if no inner exception is specified.</param>
        public CtkipCommunicationException(Exception inner):base(CtkipCommunicationExceptionMessage,inner)
        {}
    }
}
