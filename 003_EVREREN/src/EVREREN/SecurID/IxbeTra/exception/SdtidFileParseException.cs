namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating a SDTID file parse error.
    /// </summary>
    public class SdtidFileParseException : SecurIDLibException
    {
        /// <summary>
        /// Fixed message, no inner exception.
        /// </summary>
        internal const string SdtidFileParseExceptionMessage = "A SDTID file parsing error occurred.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public SdtidFileParseException()
            : base(SdtidFileParseExceptionMessage)
        {}
    }
}
