using System;

namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the SDTID password is incorrect.
    /// </summary>
    public class SdtidPasswordIncorrectException : SecurIDLibException
    {
        /// <summary>
        /// Fixed message, no inner exception.
        /// </summary>
        internal const string SdtidPasswordIncorrectExceptionMessage = "The SDTID password is incorrect.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public SdtidPasswordIncorrectException()
            : base(SdtidPasswordIncorrectExceptionMessage)
        { }
    }
}
