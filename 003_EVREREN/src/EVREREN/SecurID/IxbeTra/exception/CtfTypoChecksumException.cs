namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the CTF string contains an incorrect checksum.
    /// </summary>
    public class CtfTypoChecksumException : SecurIDLibException
    {
        /// <summary>
        /// Thrown with a fixed message; no constructor takes an inner exception.
        /// </summary>
        internal const string CtfTypoChecksumExceptionMessage = "The CTF checksum is incorrect.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public CtfTypoChecksumException()
            : base(CtfTypoChecksumExceptionMessage)
        { 
        }
    }
}
