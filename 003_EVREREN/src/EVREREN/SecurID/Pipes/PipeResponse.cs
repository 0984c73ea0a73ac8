namespace EVREREN.SecurID.Pipes
{
    /// <summary>
    /// The answer to a PipeRequest, sent back as JSON.
    /// </summary>
    internal class PipeResponse
    {
        /// <summary>
        /// ErrorCode of a failure that is neither a CTAP, FIDO library nor device status.
        /// </summary>
        internal const int UnexpectedError = -999;

        public string Type { get; set; }

        public string Method { get; set; }

        /// <summary>
        /// 0 on success; positive for CTAP, negative for the FIDO library, -999 when unexpected;
        /// a DS100 status for IDS100AuthDevice requests.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// The serialized return value; null for methods without one.
        /// </summary>
        public string ReturnValue { get; set; }
    }
}
