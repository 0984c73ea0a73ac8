using System;

namespace EVREREN.SecurID.IxbeTra.exception
{
    /// <summary>
    /// Exception thrown indicating the token seed hasn't been set.
    /// </summary>
    public class InvalidSecurIDTokenException : SecurIDLibException
    {
        /// <summary>
        /// The message refers to an unset seed, whatever the class name suggests.
        /// </summary>
        internal const string InvalidSecurIDTokenExceptionMessage = "The token seed has not been set.";

        /// <summary>
        /// Constructor.
        /// </summary>
        public InvalidSecurIDTokenException() 
            : base(InvalidSecurIDTokenExceptionMessage)
        { }
    }
}
