using System;

namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the CTF password is incorrect.
    /// </summary>
    public class CtfPasswordIncorrectException : SecurIDLibException
    {
        /// <summary>
        /// Thrown with a fixed message; it carries no inner exception.
        /// </summary>
        internal const string CtfPasswordIncorrectExceptionMessage = "The CTF password is incorrect.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public CtfPasswordIncorrectException()
            : base(CtfPasswordIncorrectExceptionMessage)
        {}
    }
}
