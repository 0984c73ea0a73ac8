namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception indicating an invalid parameter was received.
    /// </summary>
    public class InvalidParameterException : SecurIDLibException
    {
        /// <summary>
        /// Thrown by SdtidTokenParser.GetSdtidMacNodes on null arguments.
        /// </summary>
        internal const string InvalidParameterExceptionMessage = "A parameter is invalid.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public InvalidParameterException()
            : base(InvalidParameterExceptionMessage)
        {}
    }
}
