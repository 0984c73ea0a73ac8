using System;
using System.Linq;

namespace PrivoDor.BusinessLogic.PinMangement
{
    public enum PinValidationStatus
    {
        ValidPin,
        PinNotNumeric,
        PinLengthInvalid,
        PinLengthIsLong,
        PinsDontMatch,
        PinConsecutive,
        PinReverseConsecutive,
        PinRepeating
    }

    public class PinValidation
    {
        private int _maxPinLength = 10;
        /// <summary>
        /// Checks are ordered, and the first failing one decides the status returned. Null inputs
        /// are not handled here.
        /// </summary>
        public PinValidationStatus ValidatePins(string pin, string confirmPin, int minPinLength)
        {
            //pin should be numeric
            if (!pin.All(char.IsDigit) || !confirmPin.All(char.IsDigit))
            {
                return PinValidationStatus.PinNotNumeric;
            }

            // An empty PIN passes the digit check, so only minPinLength keeps it from reaching
            // pin[0] below.
            int pinLength = pin.Length;

            //pin length should be greater than or equal to minPinLength
            if (pinLength < minPinLength)
            {
                return PinValidationStatus.PinLengthInvalid;
            }
            //pin length should be less than or equal to maxPinLength
            if (pinLength > _maxPinLength)
            {
                return PinValidationStatus.PinLengthIsLong;
            }

            //New pin and confirm pin should be same
            if (!pin.Equals(confirmPin))
            {
                return PinValidationStatus.PinsDontMatch;
            }
            //repeating digits are not allowed, so following pins are not allowed, 11111 22222 33333 44444 55555 66666 77777 88888 99999 00000
            if (pin.All(ch => ch == pin[0]))
            {
                return PinValidationStatus.PinRepeating;
            }

            //consecutive digits are not allowed, so following pins are not allowed, 12345 23456 34567 45678 56789
            bool consecutive = true;
            // Steps the char code up by one per position, so "3456" is caught while "3457" or
            // "890" is not.
            char temp = pin[0];
            for (int rIndex = 1; rIndex < pinLength; rIndex++)
            {
                temp++;
                if (!pin[rIndex].Equals(temp))
                {
                    consecutive = false;
                    break;
                }
            }
            if (consecutive)
            {
                return PinValidationStatus.PinConsecutive;
            }

            bool iSReverseConsecutive = true;
            // Same walk counting down, so "6543" is rejected.
            char temp1 = pin[0];
            for (int rIndex = 1; rIndex < pinLength; rIndex++)
            {
                temp1--;
                if (!pin[rIndex].Equals(temp1))
                {
                    iSReverseConsecutive = false;
                    break;
                }
            }
            if (iSReverseConsecutive)
            {
                return PinValidationStatus.PinReverseConsecutive;
            }
            return PinValidationStatus.ValidPin;
        }

        /// <summary>
        /// The current pin is checked only for digits and maximum length, never against
        /// minPinLength or the other rules.
        /// </summary>
        public PinValidationStatus ValidateChangePin(string pin, string newPin, string confirmPin, int minPinLength)
        {
            //pin should be numeric
            if (!pin.All(char.IsDigit) || !newPin.All(char.IsDigit) || !confirmPin.All(char.IsDigit))
            {
                return PinValidationStatus.PinNotNumeric;
            }

            int pinLength = pin.Length;
            int newPinLength = newPin.Length;
            int confirmPinLength = confirmPin.Length;

            //New pin and confirm pin should be same
            if (!newPin.Equals(confirmPin))
            {
                return PinValidationStatus.PinsDontMatch;
            }

            //pin length should be greater than or equal to minPinLength
            if (newPinLength < minPinLength || confirmPinLength < minPinLength)
            {
                return PinValidationStatus.PinLengthInvalid;
            }

            //pin length should be less than or equal to maxPinLength
            if (pinLength > _maxPinLength || newPinLength > _maxPinLength || confirmPinLength > _maxPinLength)
            {
                return PinValidationStatus.PinLengthIsLong;
            }

            //repeating digits are not allowed, so following pins are not allowed, 11111 22222 33333 44444 55555 66666 77777 88888 99999 00000
            if (newPin.All(ch => ch == newPin[0]))
            {
                return PinValidationStatus.PinRepeating;
            }

            //consecutive digits are not allowed, so following pins are not allowed, 12345 23456 34567 45678 56789
            bool consecutive = true;
            // An empty newPin passes the earlier checks when minPinLength is zero or less, and
            // then indexing here throws.
            char temp = newPin[0];
            for (int rIndex = 1; rIndex < newPinLength; rIndex++)
            {
                temp++;
                if (!newPin[rIndex].Equals(temp))
                {
                    consecutive = false;
                    break;
                }
            }
            if (consecutive)
            {
                return PinValidationStatus.PinConsecutive;
            }

            bool isReverseConsecutive = true;
            char temp1 = newPin[0];
            for (int rIndex = 1; rIndex < newPinLength; rIndex++)
            {
                temp1--;
                if (!newPin[rIndex].Equals(temp1))
                {
                    isReverseConsecutive = false;
                    break;
                }
            }
            if (isReverseConsecutive)
            {
                return PinValidationStatus.PinReverseConsecutive;
            }
            return PinValidationStatus.ValidPin;
        }

        /// <summary>
        /// Single PIN check with no confirmation and none of the repeating or consecutive rules.
        /// </summary>
        public PinValidationStatus ValidatePin(string pin, int minPinLength)
        {
            //pin should be numeric
            if (!pin.All(char.IsDigit))
            {
                return PinValidationStatus.PinNotNumeric;
            }

            int pinLength = pin.Length;

            //pin length should be greater than or equal to minPinLength
            if (pinLength < minPinLength)
            {
                return PinValidationStatus.PinLengthInvalid;
            }
            //pin length should be less than or equal to maxPinLength
            if (pinLength > _maxPinLength)
            {
                return PinValidationStatus.PinLengthIsLong;
            }
            return PinValidationStatus.ValidPin;
        }
    }
}
