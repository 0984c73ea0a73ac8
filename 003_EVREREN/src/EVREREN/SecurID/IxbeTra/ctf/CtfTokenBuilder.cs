using System;
using System.Numerics;
using System.Text;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.IxbeTra.util;

namespace EVREREN.SecurID.IxbeTra.ctf
{
    /// <summary>
    /// Builds a token from a CTF string (Compressed Token Format, the ctfData value of a CTF link).
    /// Layout of the 81 decimal digits:
    ///   digits 0-11   token serial number;
    ///   digits 12-75  a 64-digit decimal number read as 27 bytes, most significant bit first:
    ///                 bits 0-7 zero, bits 8-135 encrypted seed, bits 136-167 password check,
    ///                 bits 168-183 expiration in days since 1970-01-01, bit 184 set for 8 digits
    ///                 (else 6), bit 185 set for a 60 second interval (else 30), bits 186-187 PIN
    ///                 mode minus 30, bits 188-215 zero;
    ///   digits 76-80  typo checksum: the first two bytes of AesHash128 over digits 0-75, as a
    ///                 5-digit decimal number.
    /// The seed key is AesHash128(password bytes followed by the serial number); the password check
    /// holds the first 4 bytes of AesHash128(seed key) and the seed is AES-128-ECB encrypted with
    /// the seed key.
    /// </summary>
    internal static class CtfTokenBuilder
    {
        private const int CTF_LENGTH = 81;
        private const int SERIAL_DIGITS = 12;
        private const int PAYLOAD_DIGITS = 64;
        private const int CHECKSUM_DIGITS = 5;

        private const int PAYLOAD_BYTES = 27;
        private const int PAYLOAD_BITS = PAYLOAD_BYTES * 8;
        private const int SEED_BIT = 8;
        private const int SEED_BITS = 128;
        private const int PASSWORD_CHECK_BIT = 136;
        private const int PASSWORD_CHECK_BITS = 32;
        private const int EXPIRATION_BIT = 168;
        private const int EXPIRATION_BITS = 16;
        private const int DIGITS_BIT = 184;
        private const int INTERVAL_BIT = 185;
        private const int PIN_MODE_BIT = 186;
        private const int PIN_MODE_BITS = 2;
        private const int PIN_MODE_BASE = 30;

        private const long MILLISECONDS_PER_DAY = 86400000L;

        /// <summary>
        /// The values a CTF string carries; the caller disposes the seed.
        /// </summary>
        internal class CtfToken
        {
            internal string SerialNumber { get; set; }
            internal int PrnLength { get; set; }
            internal int Interval { get; set; }
            internal int PinMode { get; set; }
            internal long ExpirationDate { get; set; }
            internal PinnedByteArray Seed { get; set; }
        }

        public static OtpAuthMethodModel BuildToken(string ctf, SecureContainer pwd, bool ignoreDeviceBinding)
        {
            if (ctf == null || pwd == null)
            {
                throw new InvalidParameterException();
            }

            try
            {
                CtfToken ctfToken = ParseCtf(ctf, pwd);

                using (PinnedByteArray seed = ctfToken.Seed)
                {
                    SecureStorage secureStorage = new SecureStorage(new LoggerFactory(() => { return new EmptyLogger(); }));

                    PinnedByteArray iv = secureStorage.EncryptData(seed);

                    TokenMetadataModel metadata = new TokenMetadataModel()
                    {
                        TokenSerial = ctfToken.SerialNumber,
                        PRNDuration = ctfToken.Interval,
                        PRNLength = ctfToken.PrnLength,
                        PRNType = ctfToken.PinMode,
                        ExpirationDate = (ulong)ctfToken.ExpirationDate,
                    };
                    metadata.Checksum = secureStorage.ComputeTokenHash(metadata);

                    OtpAuthMethodModel token = new OtpAuthMethodModel()
                    {
                        Metadata = metadata,
                        Seed = DataProtector.ProtectData(iv.Value),
                    };

                    // A CTF string carries no device binding, so only the metadata is checked.
                    TokenValidator.ValidateToken(token.Metadata, "", ignoreDeviceBinding);
                    return token;
                }
            }
            catch (CryptoException)
            {
                throw new TokenImportFailureException();
            }
        }

        /// <summary>
        /// Decodes a CTF string and decrypts its seed with the password.
        /// </summary>
        /// <exception cref="InvalidCtfFormatException">when the string is not 81 digits or a fixed field is wrong</exception>
        /// <exception cref="CtfTypoChecksumException">when the last 5 digits do not match the rest</exception>
        /// <exception cref="CtfPasswordIncorrectException">when the password does not open the seed</exception>
        internal static CtfToken ParseCtf(string ctf, SecureContainer pwd)
        {
            if (ctf.Length != CTF_LENGTH)
            {
                throw new InvalidCtfFormatException();
            }
            foreach (char c in ctf)
            {
                if (c < '0' || c > '9')
                {
                    throw new InvalidCtfFormatException();
                }
            }

            string body = ctf.Substring(0, CTF_LENGTH - CHECKSUM_DIGITS);
            if (ComputeTypoChecksum(body) != ctf.Substring(CTF_LENGTH - CHECKSUM_DIGITS))
            {
                throw new CtfTypoChecksumException();
            }

            string serialNumber = body.Substring(0, SERIAL_DIGITS);
            byte[] payload = BigInteger.Parse(body.Substring(SERIAL_DIGITS, PAYLOAD_DIGITS)).ToByteArray(true, true);
            if (payload.Length > PAYLOAD_BYTES)
            {
                throw new InvalidCtfFormatException();
            }

            // The payload is right-aligned in a PAYLOAD_BYTES long buffer.
            byte[] buffer = new byte[PAYLOAD_BYTES];
            Buffer.BlockCopy(payload, 0, buffer, PAYLOAD_BYTES - payload.Length, payload.Length);
            SecurIDLibBitSet bits = SecurIDLibBitSet.ByteArrayToBitSet(buffer, PAYLOAD_BITS);

            if (bits.GetBytes(0, SEED_BIT)[0] != 0 || ToInt(bits.GetBytes(PIN_MODE_BIT + PIN_MODE_BITS, PAYLOAD_BITS - PIN_MODE_BIT - PIN_MODE_BITS)) != 0)
            {
                throw new InvalidCtfFormatException();
            }

            using (PinnedByteArray encryptedSeed = new PinnedByteArray(bits.GetBytes(SEED_BIT, SEED_BITS)))
            using (PinnedByteArray seedKey = DeriveSeedKey(pwd, serialNumber))
            {
                AesHash128 aesHash = new AesHash128();
                using (PinnedByteArray keyHash = aesHash.Hash(seedKey.Value))
                {
                    byte[] passwordCheck = bits.GetBytes(PASSWORD_CHECK_BIT, PASSWORD_CHECK_BITS);
                    for (int i = 0; i < passwordCheck.Length; i++)
                    {
                        if (passwordCheck[i] != keyHash.Value[i])
                        {
                            throw new CtfPasswordIncorrectException();
                        }
                    }
                }

                PinnedByteArray seed;
                try
                {
                    seed = new Aes(Aes.CipherMode.ECB).DecryptBlock(seedKey, null, encryptedSeed);
                }
                catch (Exception e)
                {
                    throw new CryptoException(e);
                }

                return new CtfToken()
                {
                    SerialNumber = serialNumber,
                    PrnLength = bits.IsSet(DIGITS_BIT) ? 8 : 6,
                    Interval = bits.IsSet(INTERVAL_BIT) ? 60 : 30,
                    PinMode = PIN_MODE_BASE + (bits.GetBytes(PIN_MODE_BIT, PIN_MODE_BITS)[0] >> (8 - PIN_MODE_BITS)),
                    ExpirationDate = ToInt(bits.GetBytes(EXPIRATION_BIT, EXPIRATION_BITS)) * MILLISECONDS_PER_DAY,
                    Seed = seed,
                };
            }
        }

        /// <summary>
        /// The first two bytes of AesHash128 over the ASCII digits, as a zero-padded 5-digit number.
        /// </summary>
        private static string ComputeTypoChecksum(string digits)
        {
            using (PinnedByteArray hash = new AesHash128().Hash(Encoding.ASCII.GetBytes(digits)))
            {
                return ((hash.Value[0] << 8) | hash.Value[1]).ToString("D5");
            }
        }

        /// <summary>
        /// AesHash128 of the password bytes followed by the ASCII serial number.
        /// </summary>
        private static PinnedByteArray DeriveSeedKey(SecureContainer pwd, string serialNumber)
        {
            using (PinnedByteArray password = pwd.GetData())
            using (PinnedByteArray keyInput = new PinnedByteArray(new byte[password.Value.Length + serialNumber.Length]))
            {
                Buffer.BlockCopy(password.Value, 0, keyInput.Value, 0, password.Value.Length);
                Buffer.BlockCopy(Encoding.ASCII.GetBytes(serialNumber), 0, keyInput.Value, password.Value.Length, serialNumber.Length);
                return new AesHash128().Hash(keyInput.Value);
            }
        }

        /// <summary>
        /// Big-endian bytes to an integer (at most 4 bytes).
        /// </summary>
        private static int ToInt(byte[] bytes)
        {
            int value = 0;
            foreach (byte b in bytes)
            {
                value = (value << 8) | b;
            }
            return value;
        }
    }
}
