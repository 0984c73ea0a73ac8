using System;
using System.Linq;
using System.Numerics;
using System.Text;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.IxbeTra.ctf;
using EVREREN.SecurID.IxbeTra.exception;
using Xunit;

namespace PrivoDor.Tests
{
    /// <summary>
    /// A CTF string made here goes through CtfTokenBuilder's decoding. The seed protection after it
    /// (SecureStorage, DPAPI) is Windows-only, so the tests stop at the decrypted seed.
    /// </summary>
    public class EvrerenCtfTests
    {
        private const string Serial = "000123456789";
        private const string Password = "secret";
        private const int ExpirationDays = 20000;
        private static readonly byte[] Seed = Enumerable.Range(0, 16).Select(i => (byte)(0xA0 + i)).ToArray();

        /// <summary>
        /// Builds the 81 digits: serial, 64-digit payload, 5-digit typo checksum.
        /// </summary>
        private static string MakeCtf(string password)
        {
            byte[] keyInput = Encoding.UTF8.GetBytes(password).Concat(Encoding.ASCII.GetBytes(Serial)).ToArray();
            using PinnedByteArray key = new AesHash128().Hash(keyInput);
            using PinnedByteArray keyCheck = new AesHash128().Hash(key.Value);
            using PinnedByteArray encryptedSeed = new Aes(Aes.CipherMode.ECB).EncryptBlock(key, null, new PinnedByteArray((byte[])Seed.Clone()));

            byte[] payload = new byte[27];
            Buffer.BlockCopy(encryptedSeed.Value, 0, payload, 1, 16);
            Buffer.BlockCopy(keyCheck.Value, 0, payload, 17, 4);
            payload[21] = (byte)(ExpirationDays >> 8);
            payload[22] = (byte)(ExpirationDays & 0xFF);
            payload[23] = 0x80 | 0x40 | (3 << 4); // 8 digits, 60 seconds, PIN mode 30 + 3

            string body = Serial + new BigInteger(payload, true, true).ToString().PadLeft(64, '0');
            using PinnedByteArray bodyHash = new AesHash128().Hash(Encoding.ASCII.GetBytes(body));
            return body + ((bodyHash.Value[0] << 8) | bodyHash.Value[1]).ToString("D5");
        }

        private static SecureContainer Pwd(string password)
        {
            return new SecureContainer(new PinnedByteArray(Encoding.UTF8.GetBytes(password)));
        }

        [Fact]
        public void CtfStringGivesItsTokenFieldsAndSeed()
        {
            string ctf = MakeCtf(Password);
            Assert.Equal(81, ctf.Length);

            CtfTokenBuilder.CtfToken token = CtfTokenBuilder.ParseCtf(ctf, Pwd(Password));

            Assert.Equal(Serial, token.SerialNumber);
            Assert.Equal(8, token.PrnLength);
            Assert.Equal(60, token.Interval);
            Assert.Equal(33, token.PinMode);
            Assert.Equal(ExpirationDays * 86400000L, token.ExpirationDate);
            Assert.Equal(Seed, token.Seed.Value);
        }

        [Fact]
        public void MistypedDigitOrWrongPasswordIsRejected()
        {
            string ctf = MakeCtf(Password);
            char[] typo = ctf.ToCharArray();
            typo[20] = typo[20] == '0' ? '1' : '0';

            Assert.Throws<CtfTypoChecksumException>(() => CtfTokenBuilder.ParseCtf(new string(typo), Pwd(Password)));
            Assert.Throws<CtfPasswordIncorrectException>(() => CtfTokenBuilder.ParseCtf(ctf, Pwd("wrong")));
        }
    }
}
