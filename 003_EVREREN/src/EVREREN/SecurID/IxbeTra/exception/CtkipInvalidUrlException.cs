namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the CT-KIP URL is invalid.
    /// </summary>
    public class CtkipInvalidUrlException : CtkipException
    {
        /// <summary>
        /// Subtype of CtkipException with a fixed message.
        /// </summary>
        internal const string CtkipInvalidUrlExceptionMessage = "The CT-KIP URL is invalid.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public CtkipInvalidUrlException()
            : base(CtkipInvalidUrlExceptionMessage)
        {}
    }
}
