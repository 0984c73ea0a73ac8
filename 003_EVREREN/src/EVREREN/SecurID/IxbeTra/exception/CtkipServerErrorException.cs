namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating a CT-KIP server error occurred.
    /// </summary>
    public class CtkipServerErrorException : CtkipException
    {
        /// <summary>
        /// Subtype of CtkipException with a fixed message.
        /// </summary>
        internal const string CtkipServerErrorExceptionMessage = "A CT-KIP server error occurred.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public CtkipServerErrorException()
            : base(CtkipServerErrorExceptionMessage)
        {}
    }
}
