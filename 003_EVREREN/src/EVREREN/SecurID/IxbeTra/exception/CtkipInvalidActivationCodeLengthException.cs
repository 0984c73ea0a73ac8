namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the CT-KIP activation code length is incorrect.
    /// </summary>
    public class CtkipInvalidActivationCodeLengthException : CtkipException
    {
        /// <summary>
        /// Subtype of CtkipException, caught by handlers for the base CT-KIP type.
        /// </summary>
        internal const string CtkipInvalidActivationCodeLengthExceptionMessage = "The CT-KIP activation code length is incorrect.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public CtkipInvalidActivationCodeLengthException()
            : base(CtkipInvalidActivationCodeLengthExceptionMessage)
        {}
    }
}
