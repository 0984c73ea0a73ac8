/*
 * Exception that carries a token Status and turns it into a readable message when constructed. The
 * constructor is internal, so only this assembly raises it, while Status stays public for callers
 * to test.
 */
using System;

namespace EVREREN.SecurID.Hardware.DS100
{
    public class StatusException : Exception
    {
        /// <summary>
        /// The status passed in, kept so handlers can branch on the code instead of parsing the
        /// message text.
        /// </summary>
        public Status Status { get; }

        #region Constructors
        /// <summary>
        /// The message is computed by the static helper before the base constructor runs, because
        /// base-constructor arguments cannot use instance members.
        /// </summary>
        internal StatusException(Status status)
            : base(StatusToString(status))
        {
            Status = status;
        }
        #endregion

        /// <summary>
        /// Maps each listed status to a fixed sentence; any other value, including Ok, falls to the
        /// default case and uses the enum member's name, or its number if the value is not a named
        /// member.
        /// </summary>
        private static string StatusToString(Status status)
        {
            switch (status)
            {
                case Status.InvalidParameter:
                    return "A parameter is invalid";
                case Status.InvalidFunction:
                    return "The function code was not recognized by the target processor";
                case Status.InvalidRequest:
                    return "A response modifier was sent instead of request";
                case Status.InvalidTarget:
                    return "An unrecognized target was specified";
                case Status.OutOfRange:
                    return "A value was specified outside the acceptable range";
                case Status.Unconfigured:
                    return "OTP credential is not configured/seeded";
                case Status.ProtocolError:
                    return "A protocol error was encountered (e.g., messages out of order)";
                case Status.ErrorCredRequest:
                    return "A credential request failed";
                case Status.ErrCredRequest_readSlot:
                    return "Failed to read a valid credential slot";
                case Status.ErrDeleteOtpCred:
                    return "Failed to delete an OTP seed or could not find the matching credential slot";
                case Status.ErrGetOtp:
                    return "A valid slot was not found";
                case Status.Unexpected:
                    return "An unexpected error occurred";
                case Status.OpAbort:
                    return "An operation was aborted";
                case Status.MsgCorrupt:
                    return "A message is corrupted";
                default:
                    return status.ToString();
            }
        }
    }
}
