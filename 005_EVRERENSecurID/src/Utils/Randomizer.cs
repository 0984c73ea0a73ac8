/*
 * Provides pseudo-random integers, bytes and strings. Every helper draws from a single shared
 * System.Random instance created once for the type.
 */
using System;
using System.Linq;

namespace EVREREN.SecurID.Utils
{
    /// <summary>
    /// Not secure, use for choosing random file names, etc..not security or locking up data
    /// Randomizer to be used accross the whole app
    /// </summary>
    internal static class Randomizer
    {
        private const string alphanumericCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private const string alphaCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string numericCharacters = "0123456789";

        static readonly Random _random = new Random();

        //Int
        public static int GetRandomInt32()
        {
            return _random.Next();
        }

        /// <summary>
        /// maxValue is exclusive, so 10 yields 0 to 9. The two-argument overload likewise includes
        /// minValue and excludes maxValue.
        /// </summary>
        public static int GetRandomInt32(int maxValue)
        {
            return _random.Next(maxValue);
        }

        public static int GetRandomInt32(int minValue, int maxValue)
        {
            return _random.Next(minValue, maxValue);
        }

        //Long
        public static long GetRandomInt64()
        {
            // Eight random bytes are read as one value in the machine's byte order. Unlike Next(),
            // the result therefore covers negative numbers and the full 64-bit range.
            return BitConverter.ToInt64(GetRandomBytes(sizeof(Int64)));
        }

        public static ulong GetRandomUInt64()
        {
            return BitConverter.ToUInt64(GetRandomBytes(sizeof(UInt64)));
        }

        //Bytes
        public static byte[] GetRandomBytes(int length)
        {
            var buffer = new byte[length];
            _random.NextBytes(buffer);
            return buffer;
        }

        //string
        public static string GetRandomAlphanumericString(int length)
        {
            // Each of the length characters is picked independently and uniformly from the pool.
            // For example, length 4 from the numeric pool gives a string such as "0391", and
            // length 0 gives an empty string.
            return new string(Enumerable.Repeat(alphanumericCharacters, length).Select(s => s[_random.Next(s.Length)]).ToArray());

        }

        public static string GetRandomAlphaString(int length)
        {
            return new string(Enumerable.Repeat(alphaCharacters, length).Select(s => s[_random.Next(s.Length)]).ToArray());
        }

        public static string GetRandomNumericString(int length)
        {
            return new string(Enumerable.Repeat(numericCharacters, length).Select(s => s[_random.Next(s.Length)]).ToArray());
        }
    }
}
