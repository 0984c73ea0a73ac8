namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the CT-KIP URL length is invalid.
    /// </summary>
    public class CtkipInvalidUrlLengthException : CtkipException
    {
        /// <summary>
        /// Subtype of CtkipException with a fixed message.
        /// </summary>
        internal const string CtkipInvalidUrlLengthExceptionMessage = "The CT-KIP URL length is invalid.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public CtkipInvalidUrlLengthException()
            : base(CtkipInvalidUrlLengthExceptionMessage)
        {}
    }
}
