namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating the CT-KIP server certificate is not trusted.
    /// </summary>
    public class CtkipUntrustedCertException : CtkipException
    {
        /// <summary>
        /// Subtype of CtkipException with a fixed message.
        /// </summary>
        internal const string CtkipUntrustedCertExceptionMessage = "The CT-KIP server certificate is not trusted.";

        /// <summary>
        /// Initializes a new instance of the Exception class.
        /// </summary>
        public CtkipUntrustedCertException()
            : base(CtkipUntrustedCertExceptionMessage)
        {
        }
    }
}
