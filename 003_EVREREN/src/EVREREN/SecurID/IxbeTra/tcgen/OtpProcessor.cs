/*
 * Turns a stored token record and a PIN into a passcode plus the seconds until it changes. GetOtp
 * and GetNextOtp both go through the private GetOtp. It checks the arguments, PIN length and
 * characters, and expiry, then obtains the seed bytes with or without SecureStorage. GetPasscode
 * then configures a new SecurIDToken from the metadata, computes the tokencode for the requested
 * interval offset, and merges the PIN according to PRNType. The pinned PIN and seed buffers are
 * disposed before these calls return.
 */
using System;
using System.Text;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.Cryptography;
using System.Linq;

namespace EVREREN.SecurID.IxbeTra.tcgen
{
    /// <summary>
    /// Provides methods for generating one time passcode (OTP) from serialized data.
    /// </summary>
    internal  static class OtpProcessor
    {
        private const long MILLISECONDS_PER_DAY = 24 * 60 * 60 * 1000; //86400000
        private const int OFFSET_ZERO = 0;
        private const int OFFSET_ONE = 1;
        private const byte ZERO_VALUE = 0x30; //"0"
        private const int ZERO_VALUE_INT = 0x30; //0

        /// <summary>
        /// Gets one time passcode (OTP).
        /// </summary>
        /// <param name="otpAuthMethodModel">OTP authentication method data.</param>
        /// <param name="pin">PIN.</param>
        /// <param name="timeInMillisec">The time in milliseconds.</param>
        /// <param name="useSecureStorage">Indicates if secure storage should be used or not.</param>
        /// <returns>OTP and number of Seconds before the Code is changed.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="otpAuthMethodModel"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="pin"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="timeInMillisec"/> is less than zero.</exception>
        /// <exception cref="InvalidPinLengthException">PIN length is invalid for current EVREREN SecurID application "<paramref name="otpAuthMethodModel"/>".</exception>
        /// <exception cref="ExpiredTokenException">EVREREN SecurID application "<paramref name="otpAuthMethodModel"/>" is expired.</exception>
        /// <exception cref="InvalidPinException">PIN is invalid for current EVREREN SecurID application "<paramref name="otpAuthMethodModel"/>".</exception>
        public static Otp GetOtp(OtpAuthMethodModel otpAuthMethodModel, SecureContainer pin, long timeInMillisec, bool useSecureStorage = true)
        {
            // Interval offset 0 gives the code for the interval containing timeInMillisec.
            return GetOtp(otpAuthMethodModel, pin, timeInMillisec, false, useSecureStorage);
        }

        /// <summary>
        /// Gets the next one time passcode (OTP).
        /// </summary>
        /// <param name="otpAuthMethodModel">OTP authentication method data.</param>
        /// <param name="pin">PIN.</param>
        /// <param name="timeInMillisec">The time in milliseconds.</param>
        /// <param name="useSecureStorage">Indicates if secure storage should be used or not.</param>
        /// <returns>OTP and number of Seconds before the Code is changed.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="otpAuthMethodModel"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="pin"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="timeInMillisec"/> is less than zero.</exception>
        /// <exception cref="InvalidPinLengthException">PIN length is invalid for current EVREREN SecurID application <paramref name="otpAuthMethodModel"/>.</exception>
        /// <exception cref="ExpiredTokenException">EVREREN SecurID application <paramref name="otpAuthMethodModel"/> is expired.</exception>
        /// <exception cref="InvalidPinException">PIN is invalid for current EVREREN SecurID application <paramref name="otpAuthMethodModel"/>.</exception>
        public static Otp GetNextOtp(OtpAuthMethodModel otpAuthMethodModel, SecureContainer pin, long timeInMillisec, bool useSecureStorage = true)
        {
            // Interval offset 1 gives the code for the interval after the one containing
            // timeInMillisec.
            return GetOtp(otpAuthMethodModel, pin, timeInMillisec, true, useSecureStorage);
        }

        private static Otp GetOtp(
             OtpAuthMethodModel otpAuthMethodModel,
             SecureContainer pin,
             long timeInMillisec,
             bool isNextCode,
             bool useSecureStorage)
        {
            if (otpAuthMethodModel is null)
            {
                throw new ArgumentNullException(nameof(otpAuthMethodModel));
            }

            if (pin is null)
            {
                throw new ArgumentNullException(nameof(pin));
            }

            if (timeInMillisec < 0)
            {
                throw new ArgumentException("Argument cannot be less than zero", nameof(timeInMillisec));
            }

            using (var pinHolder = pin.GetData())
            {
                // Same 4–8 bounds as the token's Pin setter, checked on the raw bytes before any
                // seed work.
                if (pinHolder.Value.Length > 8 || pinHolder.Value.Length < 4)
                {
                    throw new InvalidPinLengthException();
                }

                DateTime testDate = new DateTime(2035, 12, 31);
                // ExpirationDate is read as Unix milliseconds; dto.DateTime is its calendar date
                // at offset zero.
                System.DateTimeOffset dto = DateTimeOffset.FromUnixTimeMilliseconds((long)otpAuthMethodModel.Metadata.ExpirationDate);
                DateTime expirationDate = dto.DateTime;
                // Expiry is enforced unless that date falls on the same year, month and day as
                // testDate. In that case no time is treated as expired.
                if ((expirationDate.Year != testDate.Year || expirationDate.Month != testDate.Month || expirationDate.Day != testDate.Day) && timeInMillisec > (long)otpAuthMethodModel.Metadata.ExpirationDate)
                {
                    throw new ExpiredTokenException();
                }

                // Other PRNType values get no character check.
                switch (otpAuthMethodModel.Metadata.PRNType)
                {
                    // Numeric PIN
                    case 33:
                        if (!ValidateNumericString(pinHolder.Value))
                        {
                            throw new InvalidPinException();
                        }

                        break;
                    // Alphanumeric PIN
                    case 31:
                        if (!ValidateAlphaNumericString(pinHolder.Value))
                        {
                            throw new InvalidPinException();
                        }

                        break;
                    default: break;
                }
            }

            int nextCodeOffset = isNextCode ? OFFSET_ONE : OFFSET_ZERO;

            if (useSecureStorage)
            {
                var secureStorage = new SecureStorage(new LoggerFactory(() => new EmptyLogger()));
                // The stored checksum must match a hash recomputed from the metadata. If it does
                // not, the method throws before the seed is decrypted.
                if (!secureStorage.ComputeTokenHash(otpAuthMethodModel.Metadata).SequenceEqual(otpAuthMethodModel.Metadata.Checksum))
                {
                    throw new CryptoException();
                }

                // Two layers are removed: DataProtector.UnprotectData first, then
                // SecureStorage.DecryptData. Both pinned results are disposed by the using blocks.
                using (var encryptedSeedHolder = new PinnedByteArray(DataProtector.UnprotectData(otpAuthMethodModel.Seed)))
                {
                    using (var seedHolder = secureStorage.DecryptData(encryptedSeedHolder))
                    {
                        var otpString = GetPasscode(new SecureContainer(seedHolder), otpAuthMethodModel.Metadata, pin, nextCodeOffset, timeInMillisec);
                        var secondsRemaining = GetSecondsRemaining(timeInMillisec, otpAuthMethodModel.Metadata.PRNDuration);
                        return new Otp(otpString, secondsRemaining);
                    }
                }
            }

            // Without secure storage, the unprotected bytes are passed to GetPasscode as the seed.
            using (var encryptedSeedHolder = new PinnedByteArray(DataProtector.UnprotectData(otpAuthMethodModel.Seed)))
            {
                var otpString = GetPasscode(new SecureContainer(encryptedSeedHolder), otpAuthMethodModel.Metadata, pin, nextCodeOffset, timeInMillisec);
                var secondsRemaining = GetSecondsRemaining(timeInMillisec, otpAuthMethodModel.Metadata.PRNDuration);
                return new Otp(otpString, secondsRemaining);
            }
        }

        private static int GetSecondsRemaining(long currentTimeMs, int otpInterval)
        {
            // A zero interval would divide by zero below.
            if (otpInterval <= 0)
            {
                throw new ArgumentException("Argument must be greater than zero", nameof(otpInterval));
            }
            var seconds = currentTimeMs % MILLISECONDS_PER_DAY / 1000;
            // Counts seconds within the current day of epoch time. Example: currentTimeMs 90500
            // gives 90 s; with a 60 s interval, 90 % 60 = 30, so 30 is returned. The result ranges
            // from 1 to otpInterval, and an exact boundary gives otpInterval.
            return otpInterval - (int)seconds % otpInterval;
        }

        private static string GetPasscode(SecureContainer seed, 
                                   TokenMetadataModel metadata, 
                                   SecureContainer pin, 
                                   int offset, 
                                   long timeInMillisec)
        {
            if (seed is null)
            {
                throw new ArgumentNullException(nameof(seed));
            }
            if (metadata is null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }
            PinnedByteArray copyPinHolder = null;
            PinnedByteArray seedHolder = null;
            try
            {
                using (var securId = new SecurIDToken())
                {
                    // PRNLength sets the tokencode digit count. SetDigits throws when it is
                    // outside 4–8.
                    int[] _userVisibleTCode = new int[metadata.PRNLength];
                    securId.SetDigits(_userVisibleTCode.Length);
                   
                    using (var pinHolder = pin.GetData())
                    {
                        // For PRNType 33, a PIN longer than the code keeps only its last digits.
                        // Example: PIN 123456 with 4 digits gives 3456, so AddPin never runs past
                        // the start of the code.
                        if (pinHolder.Value.Length > _userVisibleTCode.Length &&
                            metadata.PRNType == 33)
                        {
                            copyPinHolder = new PinnedByteArray(new byte[_userVisibleTCode.Length]);
                            Buffer.BlockCopy(pinHolder.Value, 
                                             pinHolder.Value.Length - _userVisibleTCode.Length, 
                                             copyPinHolder.Value, 
                                             OFFSET_ZERO, 
                                             _userVisibleTCode.Length);
                        }
                        else
                        {
                            copyPinHolder = new PinnedByteArray(new byte[pinHolder.Value.Length]);
                            Buffer.BlockCopy(pinHolder.Value, 
                                             OFFSET_ZERO, 
                                             copyPinHolder.Value, 
                                             OFFSET_ZERO, 
                                             pinHolder.Value.Length);
                        }
                    }

                    // Setting metadata.
                    securId.SetInterval(metadata.PRNDuration);
                    // The copy is 4–8 bytes, so the Pin setter's length check passes.
                    securId.Pin = new SecureContainer(copyPinHolder);
                    securId.Mode = EVRERENToken.MODE_TIME;
                    var _timeToComputeTcode = util.DateTimeExtensions.DateTimeEpoch.AddMilliseconds(timeInMillisec);
                    // The token's base time is the epoch time rounded to PRNDuration. Compute then
                    // adds offset times the interval.
                    _timeToComputeTcode = util.DateTimeExtensions.Round(_timeToComputeTcode, metadata.PRNDuration);
                    securId.DateTime = _timeToComputeTcode;
                    securId.Algorithm = EVRERENToken.ALG_AES;
                    securId.TimeDerivedSeeds = true;
                    // The serial number must be set before Compute, because every derivation block
                    // and input block copies its bytes.
                    securId.SetSerialNumber(metadata.TokenSerial);
                    seedHolder = seed.GetData();
                    // SetSeed copies the bytes, so seedHolder can be disposed in finally after the
                    // token is done.
                    securId.SetSeed(seedHolder.Value);

                    // Generate OTP.

                    // Read the byte array into our character buffer.
                    UTF8Encoding enc = new UTF8Encoding();
                    var tc = securId.Compute(offset);
                    byte[] tcBytes = enc.GetBytes(tc);
                    for (int i = 0; i < tcBytes.Length; i++)
                    {
                        // Each UTF-8 byte of the tokencode minus '0' gives one digit value, stored
                        // in the PRNLength-sized array.
                        _userVisibleTCode[i] = tcBytes[i] - ZERO_VALUE_INT;
                    }

                    // Now check if there is pin requirement and add the pin accordingly.
                    System.Text.StringBuilder passcode = new System.Text.StringBuilder();
                    switch (metadata.PRNType)
                    {
                        case 33:
                            // For PRNType 33 the PIN is folded into the digits instead of being
                            // shown.
                            AddPin(copyPinHolder.Value, _userVisibleTCode);
                            break;

                        case 31:
                            // For PRNType 31 the PIN is prefixed as text unless every byte is '0'.
                            if (copyPinHolder.Value.Any(x => x != ZERO_VALUE_INT))
                            {
                                string pinString = enc.GetString(copyPinHolder.Value, OFFSET_ZERO, copyPinHolder.Value.Length);
                                passcode.Append(pinString);
                            }
                            break;

                        default: break;
                    }

                    for (int i = 0; i < _userVisibleTCode.Length; ++i)
                    {
                        // Appends each int digit, so the string has one character per digit.
                        passcode.Append(_userVisibleTCode[i]);
                    }

                    return passcode.ToString();
                }
            }
            finally
            {
                // Both copies are disposed even when Compute or a setter throws.
                if (copyPinHolder != null)
                {
                    copyPinHolder.Dispose();
                }
                if (seedHolder != null)
                {
                    seedHolder.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds each PIN digit to the tokencode digit in the same position counted from the right,
        /// modulo 10. Example: code 1,2,3,4,5,6,7,8 with PIN 9999 gives 1,2,3,4,4,5,6,7. The PIN
        /// must not be longer than prn.
        /// </summary>
        private static void AddPin(byte[] pin, int[] prn)
        {
            if (pin.Length == 0)
            {
                return;
            }
            int pinIndex = pin.Length - 1;
            int prnIndex = prn.Length - 1;
            while (pinIndex >= 0)
            {
                int pinDigit = pin[pinIndex] - ZERO_VALUE_INT;
                prn[prnIndex] = (prn[prnIndex] + pinDigit) % 10;
                --pinIndex;
                --prnIndex;
            }
        }

        /// <summary>
        /// Validates if input array contain only Numeric characters.
        /// </summary>
        /// <param name="pinArray">Input PIN array </param>
        private static bool ValidateNumericString(byte[] pinArray)
        {
            bool bisValidated = true;
            for (int i = 0; i < pinArray.Length; i++)
            {
                // Accepts only bytes from '0' up to 57, the ASCII '9'.
                if (pinArray[i] < ZERO_VALUE_INT || pinArray[i] > 57)
                {
                    bisValidated = false;
                    break;
                }
            }
            return bisValidated;
        }

        /// <summary>
        /// Validates if input array contain only Alphane Numeric characters.
        /// </summary>
        /// <param name="pinArray">Input PIN array.</param>
        private static bool ValidateAlphaNumericString(byte[] pinArray)
        {
            bool bisValidated = true;
            for (int i = 0; i < pinArray.Length; i++)
            {
                // A byte is rejected only when it falls outside all three ranges: digits and the
                // two ASCII letter ranges the doc comment calls alphanumeric.
                if ((pinArray[i] < ZERO_VALUE_INT || pinArray[i] > 57)
                    && (pinArray[i] < 97 || pinArray[i] > 122)
                    && (pinArray[i] < 65 || pinArray[i] > 90))
                {
                    bisValidated = false;
                    break;
                }
            }
            return bisValidated;
        }
    }
}
