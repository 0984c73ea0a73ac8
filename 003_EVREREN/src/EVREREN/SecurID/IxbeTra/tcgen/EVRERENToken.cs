/*
 * Computes numeric tokencodes by AES-encrypting a 16-byte block of time, PIN entry count, serial
 * number and challenge under a key derived from the seed. Callers first set the serial number,
 * seed, digits, interval, mode and DateTime. Compute then shifts the time by whole intervals,
 * ComputeAES rounds it to a four-code session, and DeriveSeed builds or reuses the key chain. With
 * TimeDerivedSeeds the key is a chain of yearly, monthly, daily and hourly keys, each cached in a
 * pinned buffer and rebuilt only when its time prefix changes; otherwise the base or app seed is
 * copied into the hourly buffer. Deccon turns four bytes of the AES output into eight BCD digits,
 * from which the tokencode string is cut.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.IxbeTra.util;

namespace EVREREN.SecurID.IxbeTra.tcgen
{
    /// <summary>
    /// Owns every PinnedByteArray it creates: the seed copy, the app key and the four time keys. It
    /// releases them in Dispose. The caller's seed array is copied, not kept.
    /// </summary>
    internal abstract class EVRERENToken : IDisposable
    {
        // Tokencode algorithms
        internal const int ALG_SDPRNG = 0;
        internal const int ALG_AES = 1;

        private const int DEFAULT_ALG = ALG_AES;

        // AESTokencode constants
        protected const int AES_SEEDBYTES = 16; // 128 bits

        protected const int MIN_DIGITS = 4;
        protected const int MAX_DIGITS = 8;
        private const int DEFAULT_DIGITS = MAX_DIGITS;

        protected const int MIN_INTERVAL = 10;
        protected const int MAX_INTERVAL = 24 * 60 * 60;
        private const int DEFAULT_INTERVAL = 60;

        protected const int MAX_PIN_LEN = 8;
        protected const int MIN_PIN_LEN = 4;
        private const int MIN_PINENTRY_COUNT = 0;
        private const int MAX_PINENTRY_COUNT = 0xFF;

        // AESTokencode Modes
        internal const int MODE_TIME = 0;
        /// <summary>
        /// In ComputeAESRawTokencode only MODE_CHALL drops the time from the block, and every mode
        /// other than MODE_TIME puts the challenge bytes in it. As a result MODE_TIMEORCHALL and
        /// MODE_TIMEANDCHALL build the same block.
        /// </summary>
        protected const int MODE_CHALL = 1;
        protected const int MODE_TIMEORCHALL = 2;
        protected const int MODE_TIMEANDCHALL = 3;

        private const int DEFAULT_MODE = MODE_TIME;

        // AESTokencode mulit-code constants
        private const int MAX_TCS_PER_COMPUTATION = 4;

        // AESTokencode derived seed types
        private enum DerivedSeedType
        {
            Yearly = 0,
            Monthly = 1,
            Daily = 2,
            Hourly = 3
        }

        private const uint NOT_COMPUTED = 0x80000000;

        // unpadded portion of derived seed
        private const int DRVSD_BYTES = AES_SEEDBYTES;

        /// <summary>
        /// Derivation block layout: bytes 0–7 hold either the time prefix plus pad or the app pad;
        /// bytes 8–11 hold the serial number; bytes 12–15 hold either the challenge pad or the app
        /// ID.
        /// </summary>
        private const int DRVSD_APP_OFFSET = 0;
        private const int DRVSD_APP_BYTES = 4;
        private const int DRVSD_APP_PAD = 187; // 0xBB

        /// <summary>
        /// The eight BCD time bytes are read as nested prefixes: two bytes for the year, then one
        /// byte each for month, day and hour. Each key level below the yearly one uses one more
        /// byte than the level above.
        /// </summary>
        private const int DRVSD_TIME_OFFSET = 0;
        private const int DRVSD_TIME_BYTES = 8;
        private const int DRVSD_YEAR_BYTES = 2;
        private const int DRVSD_MONTH_OFFSET = 2;
        private const int DRVSD_MONTH_BYTES = 1;
        private const int DRVSD_DAY_OFFSET = 3;
        private const int DRVSD_DAY_BYTES = 1;
        private const int DRVSD_HOUR_OFFSET = 4;
        private const int DRVSD_HOUR_BYTES = 1;
        private const int DRVSD_MIN_OFFSET = 5;
        private const int DRVSD_TIME_PAD = 170; // 0xAA

        private const int DRVSD_SN_OFFSET = 8;
        private const int DRVSD_SN_BYTES = 4;

        private const int DRVSD_CHALL_OFFSET = 12;
        private const int DRVSD_CHALL_BYTES = 4;
        private const int DRVSD_CHALL_PAD = 187; // 0xBB

        // unpadded portion of input block
        private const int AESTC_BYTES = AES_SEEDBYTES;

        /// <summary>
        /// Tokencode input block layout: bytes 0–6 hold the BCD time, byte 7 the PIN entry count,
        /// bytes 8–11 the serial number and bytes 12–15 the challenge. Depending on the mode, pad
        /// bytes replace the time or the challenge.
        /// </summary>
        private const int AESTC_TIMEPOS = 0;
        private const int AESTC_TIMEBYTES = 7;
        private const int AESTC_DEFTIME = 170; // 0xAA

        private const int AESTC_PINENTRYPOS = 7;
        private const int AESTC_PINENTRYBYTES = 1;

        private const int AESTC_SNPOS = 8;
        private const int AESTC_SNBYTES = 4;

        private const int AESTC_CHALLPOS = 12;
        private const int AESTC_CHALLBYTES = 4;
        private const int AESTC_DEFCHALL = 187; // 0xBB

        /// <summary>
        /// Base time for PRN computation
        /// </summary>
        private const int PRNG_BASETIME = 16830720;

        /// <summary>
        /// Size of a PRN
        /// </summary>
        private const int PRNG_PRNBYTES = 8;

        private const int PRNG_PRNDIGITS = 16;

        private const int PRNG_ALGPASSES = 4;

        private const int PRNG_MINDIGITS = 4;

        private const int PRNG_MAXDIGITS = 8;

        private const int PRNG_MININTERVAL = 1;

        private const int PRNG_MAXINTERVAL = 2880;

        // Attributes
        private PinnedByteArray _seed;

        private string _serialNumber;
        /// <summary>
        /// Four bytes made from the serial string, right-justified. They are copied to offset 8 of
        /// every block, so SetSerialNumber must run before Compute.
        /// </summary>
        private byte[] _serialNumberBytes;
        private int _tokencodeLength;
        private int _tokencodeInterval;
        /// <summary>
        /// Written into byte 7 of the tokencode block, which is why the setter limits it to 0–255.
        /// </summary>
        private int _pinEntryCount;
        private string _challenge;
        private byte[] _challengeBytes;

        private string _appSeedID;

        /// <summary>
        /// Key encrypted under _seed from the serial number and AppID. DeriveSeed reuses it while
        /// _appSeedID equals AppID.
        /// </summary>
        private PinnedByteArray _appSeed;

        /// <summary>
        /// Cached key chain in which each level is encrypted under the level above. ComputeAES
        /// encrypts with _hourlySeed, which in the non-time path is a plain copy of the parent key.
        /// </summary>
        private PinnedByteArray _yearlySeed;
        private PinnedByteArray _monthlySeed;
        private PinnedByteArray _dailySeed;
        private PinnedByteArray _hourlySeed;
        /// <summary>
        /// BCD time of the last time-based derivation. Null makes the next time-based call rebuild
        /// the chain from the yearly key.
        /// </summary>
        private byte[] _derivedSeedBcdTime;

        private int _mode;
        private int _algorithm;
        private SecureContainer _pin;

        internal int Algorithm
        {
            get { return _algorithm; }
            set
            {
                if (value != ALG_AES)
                {
                    throw new UnsupportedAlgorithmException();
                }

                _algorithm = value;
            }
        }

        internal int Mode
        {
            get { return _mode; }
            set
            {
                if (value != MODE_TIME && value != MODE_CHALL && value != MODE_TIMEORCHALL && value != MODE_TIMEANDCHALL)
                {
                    throw new ArgumentException();
                }

                _mode = value;
            }
        }

        internal bool TimeDerivedSeeds { get; set; }
        protected bool AppDerivedSeeds { get; set; }

        internal string AppID { get; set; }

        internal SecureContainer Pin
        {
            get { return _pin; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                if (value.Length < MIN_PIN_LEN || value.Length > MAX_PIN_LEN)
                {
                    throw new ArgumentException();
                }

                _pin = value;
            }
        }

        [ExcludeFromCodeCoverage]
        internal int PinEntryCount
        {
            get { return _pinEntryCount; }
            set
            {
                if (value < MIN_PINENTRY_COUNT || value > MAX_PINENTRY_COUNT)
                {
                    throw new ArgumentException();
                }

                _pinEntryCount = value;
            }
        }

        /// <summary>
        /// Base time for Compute. It is virtual so SecurIDToken can record that a time was set.
        /// </summary>
        internal virtual DateTime DateTime { get; set; }

        internal bool AddPin { get; set; }

        private int SeedBitLength
        {
            get
            {
                if (_seed != null)
                {
                    // For the only seed size SetSeed accepts, 16 bytes, this is 128.
                    return _seed.Value.Length * 8;
                }

                return 0;
            }
        }

        // Constructor
        protected EVRERENToken()
            : base()
        {
            // Defaults: AES, 8 digits, a 60 s interval and time mode; SetDigits, SetInterval and
            // the properties override them.
            _algorithm = DEFAULT_ALG;
            _tokencodeLength = DEFAULT_DIGITS;
            _tokencodeInterval = DEFAULT_INTERVAL;
            _mode = DEFAULT_MODE;
        }

        /// <summary>
        /// Each buffer is nulled after disposal, so calling Dispose again skips it instead of
        /// disposing it twice.
        /// </summary>
        public virtual void Dispose()
        {
            if (_seed != null)
            {
                _seed.Dispose();
                _seed = null;
            }

            if (_appSeed != null)
            {
                _appSeed.Dispose();
                _appSeed = null;
            }

            if (_yearlySeed != null)
            {
                _yearlySeed.Dispose();
                _yearlySeed = null;
            }

            if (_monthlySeed != null)
            {
                _monthlySeed.Dispose();
                _monthlySeed = null;
            }

            if (_dailySeed != null)
            {
                _dailySeed.Dispose();
                _dailySeed = null;
            }

            if (_hourlySeed != null)
            {
                _hourlySeed.Dispose();
                _hourlySeed = null;
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{typeof(EVRERENToken).Name}[SerialNumber={_serialNumber},SeedBitLength={SeedBitLength},Algorithm={_algorithm},TokenCodeLength={_tokencodeLength},TokenCodeInterval={_tokencodeInterval},Mode={_mode},AddPIN={AddPin},PIN={Pin},PINEntryCount={_pinEntryCount},TimeDerivedSeeds={TimeDerivedSeeds},AppDerivedSeeds={AppDerivedSeeds},AppID={AppID},AppSeedID={_appSeedID}]";
        }

        internal void SetSerialNumber(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentException("Argument cannot be null or empty", nameof(serialNumber));
            }

            _serialNumber = serialNumber;
            // The serial number is part of every derivation block, so all four cached time keys
            // are dropped below and rebuilt on the next Compute.
            _serialNumberBytes = StringHex.FromString(_serialNumber, DRVSD_SN_BYTES, StringHex.Justification.Right);

            if (_yearlySeed != null)
            {
                _yearlySeed.Dispose();
                _yearlySeed = null;
            }

            if (_monthlySeed != null)
            {
                _monthlySeed.Dispose();
                _monthlySeed = null;
            }

            if (_dailySeed != null)
            {
                _dailySeed.Dispose();
                _dailySeed = null;
            }

            if (_hourlySeed != null)
            {
                _hourlySeed.Dispose();
                _hourlySeed = null;
            }
        }

        [ExcludeFromCodeCoverage]
        internal void SetChallenge(string challenge)
        {
            _challenge = challenge ?? throw new ArgumentNullException(nameof(challenge));
            // The challenge bytes are read only when Mode is not MODE_TIME.
            _challengeBytes = StringHex.FromString(_challenge, DRVSD_CHALL_BYTES, StringHex.Justification.Right);
        }

        internal virtual void SetSeed(byte[] seed)
        {
            if (seed == null)
            {
                throw new ArgumentNullException(nameof(seed));
            }

            if (seed.Length != AES_SEEDBYTES)
            {
                throw new ArgumentException($"Length must {AES_SEEDBYTES}", nameof(seed));
            }

            if (_seed != null)
            {
                _seed.Dispose();
                _seed = null;
            }

            // Copies the caller's array into a new pinned buffer. Only the yearly key is dropped
            // below: once _yearlySeed is null, DeriveSeed rebuilds it and then disposes and
            // rebuilds each lower level in turn.
            _seed = new PinnedByteArray(new byte[seed.Length]);
            Buffer.BlockCopy(seed, 0, _seed.Value, 0, seed.Length);

            if (_yearlySeed != null)
            {
                _yearlySeed.Dispose();
                _yearlySeed = null;
            }
        }

        internal void SetInterval(int interval)
        {
            // The accepted range is 10 s up to one day (86400 s).
            if (interval < MIN_INTERVAL || interval > MAX_INTERVAL)
            {
                throw new ArgumentException($"Argument cannot be less than {MIN_INTERVAL} or greater than {MAX_INTERVAL}", nameof(interval));
            }

            _tokencodeInterval = interval;
        }

        internal void SetDigits(int digits)
        {
            if (digits < MIN_DIGITS || digits > MAX_DIGITS)
            {
                throw new ArgumentException($"Argument cannot be less than {MIN_DIGITS} or greater than {MAX_DIGITS}", nameof(digits));
            }

            _tokencodeLength = digits;
        }

        [ExcludeFromCodeCoverage]
        internal string GetChallenge()
        {
            return _challenge;
        }

        [ExcludeFromCodeCoverage]
        internal int GetDigits()
        {
            return _tokencodeLength;
        }

        [ExcludeFromCodeCoverage]
        internal int GetInterval()
        {
            return _tokencodeInterval;
        }

        [ExcludeFromCodeCoverage]
        internal string GetSerialNumber()
        {
            return _serialNumber;
        }

        internal virtual string Compute(int offset)
        {
            // offset counts whole intervals. With a 60 s interval, offset 1 gives the code for 60
            // s later and -1 the previous code.
            DateTime dateTime = DateTime.AddSeconds(offset * _tokencodeInterval);

            if (_algorithm != ALG_AES)
            {
                throw new UnsupportedAlgorithmException();
            }

            return ComputeAES(dateTime);
        }

        private string ComputeAES(DateTime dateTime)
        {
            // Example: with a 60 s interval the session is 240 s. One encryption covers four
            // codes, and the key and the AES block both use the rounded session start.
            int sessionInterval = _tokencodeInterval * MAX_TCS_PER_COMPUTATION;
            DateTime roundedDateTime = dateTime.Round(sessionInterval);

            DeriveSeed(roundedDateTime);

            using (PinnedByteArray aucAESHex = ComputeAESRawTokencode(_hourlySeed, roundedDateTime))
            {
                // Picks the code within the session. If dateTime lies 120 s after roundedDateTime
                // with a 60 s interval, computationOffset is 2, and Deccon reads output bytes
                // 8–11.
                int computationOffset = (int)(dateTime - roundedDateTime).TotalSeconds / _tokencodeInterval;
                // Deccon yields 8 packed decimal digits. The start 8 - _tokencodeLength and count
                // _tokencodeLength select the last digits: for 6 digits, start 2 and count 6.
                return StringHex.FromHex(Deccon(aucAESHex.Value, 4 * computationOffset), 8 - _tokencodeLength, _tokencodeLength);
            }
        }

        [ExcludeFromCodeCoverage]
        protected void ComputeAES(DateTime dateTime, int[] aiOffsets, string[] szTCs)
        {
            int sessionInterval = _tokencodeInterval * MAX_TCS_PER_COMPUTATION;
            DateTime roundedDateTime = dateTime.Round(sessionInterval);
            int computationOffset = (int)(dateTime - roundedDateTime).TotalSeconds / _tokencodeInterval;

            DeriveSeed(roundedDateTime);

            using (PinnedByteArray aucAESHex = ComputeAESRawTokencode(_hourlySeed, roundedDateTime))
            {
                for (int i = 0; i < MAX_TCS_PER_COMPUTATION; i++)
                {
                    // Offsets are relative to the code for dateTime. With computationOffset 2 they
                    // are -2, -1, 0 and 1. Both arrays need at least four elements.
                    aiOffsets[i] = i - computationOffset;
                    szTCs[i] = StringHex.FromHex(Deccon(aucAESHex.Value, 4 * i), 8 - _tokencodeLength, _tokencodeLength);
                }
            }
        }

        private PinnedByteArray ComputeAESRawTokencode(PinnedByteArray keyBytes, DateTime roundedDateTime)
        {
            // The input block is disposed when this method returns. The encrypted result is a new
            // pinned buffer that the caller must dispose.
            using (var block = new PinnedByteArray(new byte[AES_SEEDBYTES]))
            {
                if (_mode != MODE_CHALL)
                {
                    // Only the first seven of the time's BCD bytes fit, because byte 7 holds the
                    // PIN entry count.
                    Buffer.BlockCopy(roundedDateTime.ToBCD(AESTC_TIMEBYTES), 0, block.Value, AESTC_TIMEPOS, AESTC_TIMEBYTES);
                }
                else
                {
                    StringHex.SetBytes(block.Value, AESTC_TIMEPOS, AESTC_DEFTIME, AESTC_TIMEBYTES);
                }

                // The mask keeps one byte; the setter already limits the value to 0–255.
                var pinEntryCount = (byte)(_pinEntryCount & MAX_PINENTRY_COUNT);
                block.Value[AESTC_PINENTRYPOS] = pinEntryCount;

                Buffer.BlockCopy(_serialNumberBytes, 0, block.Value, AESTC_SNPOS, AESTC_SNBYTES);

                if (_mode != MODE_TIME)
                {
                    Buffer.BlockCopy(_challengeBytes, 0, block.Value, AESTC_CHALLPOS, AESTC_CHALLBYTES);
                }
                else
                {
                    StringHex.SetBytes(block.Value, AESTC_CHALLPOS, AESTC_DEFCHALL, AESTC_CHALLBYTES);
                }

                var aes = new Aes(Aes.CipherMode.CBC);
                // Encrypts the single 16-byte block with keyBytes as the key.
                return aes.EncryptBlock(keyBytes, null, block);
            }
        }

        /// <summary>
        /// Reads four bytes of aucBin from offset as a big-endian number and reduces it modulo
        /// 10^8. It returns the eight decimal digits as 4 packed BCD bytes. Example: bytes 00 00 30
        /// 39 are 12345, giving digits 0,0,0,1,2,3,4,5 and BCD 00 01 23 45.
        /// </summary>
        private byte[] Deccon(byte[] aucBin, int offset)
        {
            var aucTC = new byte[AES_SEEDBYTES / 4];
            var decs = new byte[AES_SEEDBYTES / 2];
            long remainder = 0;

            for (int byteIndex = 0; byteIndex < AES_SEEDBYTES / 4; byteIndex++)
            {
                remainder = (remainder << 8) + (aucBin[byteIndex + offset] & 0xFF);
                // Reducing at each step keeps remainder below 10^8, so the next shift by 8 bits
                // stays far inside a long. The result equals the whole 32-bit value modulo 10^8.
                remainder %= 100000000;
            }

            // Fills the digits right to left, so leading positions become zero for small values.
            for (int byteIndex = decs.Length - 1; byteIndex >= 0; byteIndex--)
            {
                decs[byteIndex] = (byte)(remainder % 10 & 0x0F);
                remainder /= 10;
            }

            for (int byteIndex = 0; byteIndex < AES_SEEDBYTES / 4; byteIndex++)
            {
                // Two digits per byte, high nibble first.
                aucTC[byteIndex] = (byte)((decs[byteIndex * 2] << 4) | decs[byteIndex * 2 + 1]);
            }

            return aucTC;
        }

        /// <summary>
        /// Leaves the key for the given rounded time in _hourlySeed, which ComputeAES then passes
        /// to ComputeAESRawTokencode.
        /// </summary>
        private void DeriveSeed(DateTime dateTime)
        {
            PinnedByteArray parentSeed;

            // The app key is used as the parent when AppDerivedSeeds is set. It is derived again
            // when AppID differs from the stored app seed ID.
            if (AppDerivedSeeds)
            {
                if (AppID != _appSeedID)
                {
                    _appSeed?.Dispose();
                    // The yearly key was built from the old app key, so it is dropped; the cascade
                    // below then rebuilds every lower level from the new app key.
                    _yearlySeed?.Dispose();
                    _yearlySeed = null;
                    DeriveAppSeed();
                }

                parentSeed = _appSeed;
            }
            else
            {
                parentSeed = _seed;
            }

            if (TimeDerivedSeeds && _algorithm != ALG_SDPRNG)
            {
                // Eight BCD bytes, whose first five are compared below as year, month, day and
                // hour prefixes.
                byte[] bcdTime = dateTime.ToBCD(DRVSD_TIME_BYTES);

                // Only the coarsest changed level is dropped here; the blocks below then rebuild
                // it and every level under it. Example: same year and month but a new day drops
                // _dailySeed, which rebuilds daily and then hourly. On the first call the null
                // time drops yearly, so all four levels are built.
                if (_derivedSeedBcdTime == null || !SamePrefix(bcdTime, _derivedSeedBcdTime, DRVSD_YEAR_BYTES))
                {
                    _yearlySeed?.Dispose();
                    _yearlySeed = null;
                }
                else if (!SamePrefix(bcdTime, _derivedSeedBcdTime, DRVSD_YEAR_BYTES + DRVSD_MONTH_BYTES))
                {
                    _monthlySeed?.Dispose();
                    _monthlySeed = null;
                }
                else if (!SamePrefix(bcdTime, _derivedSeedBcdTime, DRVSD_YEAR_BYTES + DRVSD_MONTH_BYTES + DRVSD_DAY_BYTES))
                {
                    _dailySeed?.Dispose();
                    _dailySeed = null;
                }
                else if (!SamePrefix(bcdTime, _derivedSeedBcdTime, DRVSD_YEAR_BYTES + DRVSD_MONTH_BYTES + DRVSD_DAY_BYTES + DRVSD_HOUR_BYTES))
                {
                    _hourlySeed?.Dispose();
                    _hourlySeed = null;
                }

                _derivedSeedBcdTime = bcdTime;

                // Keys are derived in the order year, month, day, hour, each keyed by the one
                // above. When a level is rebuilt, the level below is disposed and nulled so it is
                // rebuilt from the new parent. A level is dropped above when its period differs
                // from the last computed time, and levels still present are reused.
                if (_yearlySeed == null)
                {
                    _yearlySeed = DeriveTimeBasedSeed(DerivedSeedType.Yearly, bcdTime, parentSeed);

                    _monthlySeed?.Dispose();
                    _monthlySeed = null;
                }

                if (_monthlySeed == null)
                {
                    _monthlySeed = DeriveTimeBasedSeed(DerivedSeedType.Monthly, bcdTime, _yearlySeed);

                    _dailySeed?.Dispose();
                    _dailySeed = null;
                }

                if (_dailySeed == null)
                {
                    _dailySeed = DeriveTimeBasedSeed(DerivedSeedType.Daily, bcdTime, _monthlySeed);

                    _hourlySeed?.Dispose();
                    _hourlySeed = null;
                }

                if (_hourlySeed == null)
                {
                    _hourlySeed = DeriveTimeBasedSeed(DerivedSeedType.Hourly, bcdTime, _dailySeed);
                }
            }
            else
            {
                // This path copies into the hourly buffer, allocating it when needed.
                if (_hourlySeed == null)
                {
                    // Without time derivation the parent key is used directly, copied into the
                    // hourly buffer so ComputeAESRawTokencode always reads _hourlySeed.
                    _hourlySeed = new PinnedByteArray(new byte[AES_SEEDBYTES]);
                }

                // Clearing the time forces a full rebuild if TimeDerivedSeeds is switched on
                // later; otherwise the stale yearly key and the overwritten hourly buffer could be
                // reused.
                _derivedSeedBcdTime = null;
                Buffer.BlockCopy(parentSeed.Value, 0, _hourlySeed.Value, 0, AES_SEEDBYTES);
            }
        }

        /// <summary>
        /// Compares the first count bytes. Both arrays come from ToBCD(8), and count is at most 5.
        /// </summary>
        private static bool SamePrefix(byte[] a, byte[] b, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Encrypts the block under the base _seed, not under a time key. Recording _appSeedID lets
        /// DeriveSeed skip this until AppID changes.
        /// </summary>
        private void DeriveAppSeed()
        {
            using (var block = new PinnedByteArray(new byte[AES_SEEDBYTES]))
            {
                Buffer.BlockCopy(_serialNumberBytes, 0, block.Value, DRVSD_SN_OFFSET, DRVSD_SN_BYTES);
                Buffer.BlockCopy(StringHex.FromString(AppID, DRVSD_APP_BYTES, StringHex.Justification.Right), 0, block.Value, DRVSD_CHALL_OFFSET, DRVSD_CHALL_BYTES);
                // Fills bytes 0–7 with the app pad, since no time goes into the app key.
                StringHex.SetBytes(block.Value, DRVSD_APP_OFFSET, DRVSD_APP_PAD, DRVSD_TIME_BYTES);

                var aes = new Aes(Aes.CipherMode.CBC);
                _appSeed = aes.EncryptBlock(_seed, null, block);
                _appSeedID = AppID;
            }
        }

        /// <summary>
        /// Builds the derivation block for one level and encrypts it under parentSeed. Example: for
        /// Hourly, bytes 0–4 are the BCD year, month, day and hour, and bytes 5–7 are time pad.
        /// </summary>
        private PinnedByteArray DeriveTimeBasedSeed(DerivedSeedType derivedSeedType, byte[] bcdTime, PinnedByteArray parentSeed)
        {
            using (var block = new PinnedByteArray(new byte[AES_SEEDBYTES]))
            {
                switch (derivedSeedType)
                {
                    case DerivedSeedType.Yearly:
                        Buffer.BlockCopy(bcdTime, 0, block.Value, DRVSD_TIME_OFFSET, DRVSD_YEAR_BYTES);
                        StringHex.SetBytes(block.Value, DRVSD_MONTH_OFFSET, DRVSD_TIME_PAD, DRVSD_TIME_BYTES - DRVSD_YEAR_BYTES);
                        break;

                    case DerivedSeedType.Monthly:
                        Buffer.BlockCopy(bcdTime, 0, block.Value, DRVSD_TIME_OFFSET, DRVSD_YEAR_BYTES + DRVSD_MONTH_BYTES);
                        StringHex.SetBytes(block.Value, DRVSD_DAY_OFFSET, DRVSD_TIME_PAD, DRVSD_TIME_BYTES - (DRVSD_YEAR_BYTES + DRVSD_MONTH_BYTES));
                        break;

                    case DerivedSeedType.Daily:
                        Buffer.BlockCopy(bcdTime, 0, block.Value, DRVSD_TIME_OFFSET, DRVSD_YEAR_BYTES + DRVSD_MONTH_BYTES + DRVSD_DAY_BYTES);
                        StringHex.SetBytes(block.Value, DRVSD_HOUR_OFFSET, DRVSD_TIME_PAD, DRVSD_TIME_BYTES - (DRVSD_YEAR_BYTES + DRVSD_MONTH_BYTES + DRVSD_DAY_BYTES));
                        break;

                    case DerivedSeedType.Hourly:
                        Buffer.BlockCopy(bcdTime, 0, block.Value, DRVSD_TIME_OFFSET, DRVSD_YEAR_BYTES + DRVSD_MONTH_BYTES + DRVSD_DAY_BYTES + DRVSD_HOUR_BYTES);
                        StringHex.SetBytes(block.Value, DRVSD_MIN_OFFSET, DRVSD_TIME_PAD, DRVSD_TIME_BYTES - (DRVSD_YEAR_BYTES + DRVSD_MONTH_BYTES + DRVSD_DAY_BYTES + DRVSD_HOUR_BYTES));
                        break;

                    default:
                        // Unreachable for the four enum values but guards a cast of any other
                        // integer.
                        throw new ArgumentException("Argument is not valid", nameof(derivedSeedType));
                }

                // The serial number and the challenge pad are the same for every level, so only
                // the time prefix separates the four keys.
                Buffer.BlockCopy(_serialNumberBytes, 0, block.Value, DRVSD_SN_OFFSET, DRVSD_SN_BYTES);
                StringHex.SetBytes(block.Value, DRVSD_CHALL_OFFSET, DRVSD_CHALL_PAD, DRVSD_CHALL_BYTES);

                var aes = new Aes(Aes.CipherMode.CBC);

                return aes.EncryptBlock(parentSeed, null, block);
            }
        }
    }
}
