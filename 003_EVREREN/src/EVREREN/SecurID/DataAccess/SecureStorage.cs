/*
 * Keeps a per-database encryption key and the PIN and password verifiers, all persisted through
 * SecurIDDb. On first use a random 32-byte key is created, encrypted with AesGcm under a
 * device-derived wrapping key, and stored with its pepper through DataProtector. Each operation
 * that needs the key unwraps it again from storage rather than holding it in a field. EncryptData
 * and DecryptData use that key with a fresh nonce per call, and ComputeTokenHash keys an HMAC with
 * it. PIN and password setup store a salt, a random nonce and an HMAC of that nonce under a
 * PBKDF2-derived key. An HMAC checksum over all six stored OTP values is recomputed on every
 * change and checked on every read.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.Exceptions;
using EVREREN.SecurID.IxbeTra.device;
using AesGcm = EVREREN.SecurID.Cryptography.AesGcm;
using DataProtector = EVREREN.SecurID.Cryptography.DataProtector;

namespace EVREREN.SecurID.DataAccess
{
    internal class SecureStorage : LoggableObject
    {
        // IMPORTANT: Do NOT change these constants as it would result in failure to decrypt any data encrypted
        //            and written to the database prior to making such a change.
        private const Int32 PBKDF2_ITERATIONS = 85000;
        /// <summary>
        /// Length of the AES-GCM nonce, and also the split offset when Ekd and ciphertext blobs are
        /// read back: the first 12 bytes are taken as the nonce.
        /// </summary>
        private const Int32 NONCE_SIZE = 12;
        /// <summary>
        /// Length in bytes of the random database key, 256 bits.
        /// </summary>
        private const Int32 KEY_SIZE = 32;
        /// <summary>
        /// Used both as the required salt length and as the length of the key GenerateHmacKey
        /// derives, so changing it alters both.
        /// </summary>
        private const Int32 SALT_SIZE = 16;

        /// <summary>
        /// Obtained once in the constructor; every read and write of the security models goes
        /// through this instance.
        /// </summary>
        private readonly ISecurIDDb _securIDDb;

        /// <summary>
        /// One-byte marker stored, protected, in each OTP field that is not configured; the
        /// Is...Configured checks compare unprotected values against it.
        /// </summary>
        private readonly Byte[] EMPTY = new Byte[1];

        public SecureStorage(ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            // Each SecureStorage builds its own factory, so it gets its own SecurIDDb object over
            // the shared database path.
            var factory = new SecurIDDbFactory(LoggerFactory);
            _securIDDb = factory.GetSecurIDDbInstance();
        }

        private DbSecurityModel GetDbSecurity()
        {
            // The first call on a database without a security record generates and persists the
            // key material, and later calls reuse what is stored. Replacing this record would
            // leave all data encrypted earlier undecryptable.
            var dbSecurityModel = _securIDDb.GetDbSecurity();
            if (dbSecurityModel == null)
            {
                // Use AES256-GCM. Generate the encryption key once and store it, wrapped, in the DbSecurityModel.

                dbSecurityModel = GenerateDbSecurityModel();
                _securIDDb.SetDbSecurity(dbSecurityModel);
            }

            return dbSecurityModel;
        }


        private DbSecurityModel GenerateDbSecurityModel()
        {
            // key is the value to encrypt the database. To protect it from disclosure, we encrypt it with another key
            // derived on the device
            using var key = SecureRandom.GetSecureRandomBytes(KEY_SIZE);

            // wrappingNonce is the nonce we use to encrypt the key below (the ekd holds the encrypted key)
            using var wrappingNonce = SecureRandom.GetSecureRandomBytes(NONCE_SIZE);

            // wrappingPepper is the value that we use to derive the key that encrypts the key below
            using var wrappingPepper = SecureRandom.GetSecureRandomBytes(16);

            // The pepper goes into DeviceInfo so the wrapping key depends on both this stored
            // value and the device; the same pepper must be supplied again when unwrapping.
            using var wrappingKey = DeviceInfo.GetWrappingKey(wrappingPepper);

            var factory = new AesGcm();
            using var temp = factory.EncryptBlock(wrappingKey, key, wrappingNonce);

            // store the nonce in the clear in ekd as it's not a secret, it just needs to be stored somewhere
            using var tempCombined = new PinnedByteArray(new Byte[wrappingNonce.Value.Length + temp.Value.Length]);
            // Layout of the unprotected Ekd: bytes 0-11 are the nonce and the rest is the
            // encrypted key. For example, a 60-byte blob holds a 12-byte nonce and 48 bytes of
            // cipher output.
            Buffer.BlockCopy(wrappingNonce.Value, 0, tempCombined.Value, 0, wrappingNonce.Value.Length);
            Buffer.BlockCopy(temp.Value, 0, tempCombined.Value, wrappingNonce.Value.Length, temp.Value.Length);

            return new DbSecurityModel()
            {
                Ekd = DataProtector.ProtectData(tempCombined.Value),
                Eks = DataProtector.ProtectData(wrappingPepper.Value)        // the pepper needs to be stored too
            };
        }


        public OtpSecurityModel GetOtpSecurity()
        {
            // A missing record is created and saved without a check. An existing one must pass the
            // checksum, or an exception stops the caller before any PIN or password value is used.
            var otpSecurityModel = _securIDDb.GetOtpSecurity();
            if (otpSecurityModel == null)
            {
                otpSecurityModel = GenerateOtpSecurityModel();
                _securIDDb.SetOtpSecurity(otpSecurityModel);
            }
            else
            {
                VerifyOtpSecurityModelChecksum(otpSecurityModel);
            }

            return otpSecurityModel;
        }


        private OtpSecurityModel GenerateOtpSecurityModel()
        {
            using var pbaDbEncryptionKey = GetDecryptedDbEncryptionKey();

            // All six fields start as the protected one-byte marker, meaning neither PIN nor
            // password is configured.
            var otpSecurityModel = new OtpSecurityModel()
            {
                Hkspip = DataProtector.ProtectData(EMPTY),
                Hdpip = DataProtector.ProtectData(EMPTY),
                Hpip = DataProtector.ProtectData(EMPTY),

                Hkspap = DataProtector.ProtectData(EMPTY),
                Hdpap = DataProtector.ProtectData(EMPTY),
                Hpap = DataProtector.ProtectData(EMPTY)
            };

            // The checksum binds the six fields to the database key, so changes written without
            // that key fail verification on the next GetOtpSecurity.
            otpSecurityModel.Checksum = ComputeOtpSecurityModelChecksum(otpSecurityModel, pbaDbEncryptionKey);

            return otpSecurityModel;
        }


        private Byte[] ComputeOtpSecurityModelChecksum(OtpSecurityModel otpSecurityModel, PinnedByteArray pbaKey)
        {
            using var hmac = new HMACSHA256(pbaKey.Value);

            // Hashes the stored, still-protected bytes in this fixed order; changing the order or
            // hashing the unprotected values instead would invalidate every stored checksum.
            var values = otpSecurityModel.Hkspip.
                         Concat(otpSecurityModel.Hdpip).
                         Concat(otpSecurityModel.Hpip).
                         Concat(otpSecurityModel.Hkspap).
                         Concat(otpSecurityModel.Hdpap).
                         Concat(otpSecurityModel.Hpap);

            return hmac.ComputeHash(values.ToArray());
        }


        private void VerifyOtpSecurityModelChecksum(OtpSecurityModel otpSecurityModel)
        {
            using var pbaDbEncryptionKey = GetDecryptedDbEncryptionKey();

            var checksum = ComputeOtpSecurityModelChecksum(otpSecurityModel, pbaDbEncryptionKey);

            if (!otpSecurityModel.Checksum.SequenceEqual(checksum))
            {
                // Thrown as a plain Exception rather than one of the OtpAuth exception types, so
                // catch blocks for those types do not see it.
                throw new Exception("Database integrity check failed.");
            }
        }


        private PinnedByteArray GetDecryptedDbEncryptionKey()
        {
            // This may generate and persist the key on first call, so even read paths such as
            // DecryptData can write to the database.
            var dbSecurityModel = GetDbSecurity();

            using var pbaEkd = new PinnedByteArray(DataProtector.UnprotectData(dbSecurityModel.Ekd));
            // The pepper from Eks goes back into DeviceInfo.GetWrappingKey to rebuild the same
            // wrapping key used when the key was created.
            using var pbaEks = new PinnedByteArray(DataProtector.UnprotectData(dbSecurityModel.Eks));

            // nonce is stored in ekd at the start
            using var pbaNonce = new PinnedByteArray(new Byte[NONCE_SIZE]);
            // If the unprotected Ekd is shorter than NONCE_SIZE, this copy throws
            // ArgumentException.
            Buffer.BlockCopy(pbaEkd.Value, 0, pbaNonce.Value, 0, pbaNonce.Value.Length);
            using var encryptedKey = new PinnedByteArray(new Byte[pbaEkd.Value.Length - pbaNonce.Value.Length]);
            Buffer.BlockCopy(pbaEkd.Value, pbaNonce.Value.Length, encryptedKey.Value, 0, encryptedKey.Value.Length);

            // retrieve the encrypted key using a secret derived from pbaEks. no nonce required because
            // nonce is stored in ekd
            using var wrappingKey = DeviceInfo.GetWrappingKey(pbaEks);
            var factory = new AesGcm();
            // The returned key is owned by the caller; each caller in this class either wraps it
            // in using or disposes it explicitly.
            return factory.DecryptBlock(wrappingKey, encryptedKey, pbaNonce);
        }


        public PinnedByteArray EncryptData(PinnedByteArray rawData)
        {
            using var dbKeyRaw = GetDecryptedDbEncryptionKey();

            // A new random nonce per call means encrypting the same plaintext twice gives
            // different output.
            using var nonce = SecureRandom.GetSecureRandomBytes(NONCE_SIZE);

            // we encrypt the data with a random nonce (presented in the clear as the nonce is not a secret
            // itself)
            var factory = new AesGcm();
            using var encryptedBytes = factory.EncryptBlock(dbKeyRaw, rawData, nonce);

            // NOTE: Caller responsible for releasing this data.
            var cipherData = new PinnedByteArray(new Byte[nonce.Value.Length + encryptedBytes.Value.Length]);
            try
            {
                // Writes the nonce first and the cipher output after it, which is the layout
                // DecryptData splits apart.
                Buffer.BlockCopy(nonce.Value, 0, cipherData.Value, 0, nonce.Value.Length);
                Buffer.BlockCopy(encryptedBytes.Value, 0, cipherData.Value, nonce.Value.Length, encryptedBytes.Value.Length);

                return cipherData;
            }
            catch(Exception)
            {
                // The result is disposed only on failure; on success, ownership passes to the
                // caller.
                cipherData?.Dispose();
                throw;
            }
        }


        public PinnedByteArray DecryptData(PinnedByteArray pbaCipherData)
        {
            using var dbKeyRaw = GetDecryptedDbEncryptionKey();

            using var pbaNonce = new PinnedByteArray(new Byte[NONCE_SIZE]);
            // Input shorter than 12 bytes makes this copy throw ArgumentException before any
            // decryption takes place.
            Buffer.BlockCopy(pbaCipherData.Value, 0, pbaNonce.Value, 0, pbaNonce.Value.Length);

            using var encryptedBlock = new PinnedByteArray(new Byte[pbaCipherData.Value.Length - pbaNonce.Value.Length]);
            Buffer.BlockCopy(pbaCipherData.Value, pbaNonce.Value.Length, encryptedBlock.Value, 0, encryptedBlock.Value.Length);

            var factory = new AesGcm();
            // The caller owns and must dispose the returned plaintext.
            return factory.DecryptBlock(dbKeyRaw, encryptedBlock, pbaNonce);
        }

        public Byte[] ComputeTokenHash(TokenMetadataModel tokenMetadataModel)
        {
            using var dbKeyRaw = GetDecryptedDbEncryptionKey();
            using var hmac = new HMACSHA256(dbKeyRaw.Value);
            // Returns a 32-byte HMAC-SHA256 of the serialized metadata, keyed by this database's
            // key.
            return hmac.ComputeHash(tokenMetadataModel.Serialize());
        }

        public bool IsPinProtectionConfigured()
        {
            // GetOtpSecurity creates the record if it is absent, and a checksum mismatch throws
            // here rather than returning false.
            var otpSecurityModel = GetOtpSecurity();
            if (otpSecurityModel == null)
            {
                return false;
            }

            // RemoveProtectionPin puts these fields back to the marker, so this returns false
            // again once the PIN is removed.
            return !DataProtector.UnprotectData(otpSecurityModel.Hkspip).SequenceEqual(EMPTY) &&
                   !DataProtector.UnprotectData(otpSecurityModel.Hpip).SequenceEqual(EMPTY) &&
                   !DataProtector.UnprotectData(otpSecurityModel.Hpip).SequenceEqual(EMPTY);
        }

        public void ConfigureProtectionPin(string pin)
        {
            if (IsPinProtectionConfigured())
            {
                throw new OtpAuthPinProtectionAlreadyConfiguredException();
            }

            // Encoded as UTF-8; ValidateProtectionPin uses the same encoding, so the bytes match.
            using var pbaPin = new PinnedByteArray(System.Text.Encoding.UTF8.GetBytes(pin));
            using var hkspip = SecureRandom.GetSecureRandomBytes(SALT_SIZE);
            using var hmacKeyForPinValidation = GenerateHmacKey(hkspip, pbaPin);

            // The PIN itself is never stored. A random GUID string serves as data nonce, and its
            // HMAC under the key derived from salt and PIN is the verifier that
            // ValidateProtectionPin recomputes.
            using var dataNonce = new PinnedByteArray(System.Text.Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));
            using var hmac = new HMACSHA256(hmacKeyForPinValidation.Value);
            using var hValueOfDataNonce = new PinnedByteArray(hmac.ComputeHash(dataNonce.Value));

            using var pbaKey = GetDecryptedDbEncryptionKey();
            // Reloading the record keeps the password fields as stored, so setting a PIN leaves
            // password protection unchanged.
            var otpSecurityModel = GetOtpSecurity();

            otpSecurityModel.Hkspip = DataProtector.ProtectData(hkspip.Value);
            otpSecurityModel.Hdpip = DataProtector.ProtectData(dataNonce.Value);
            otpSecurityModel.Hpip = DataProtector.ProtectData(hValueOfDataNonce.Value);
            // The checksum must be recomputed after the fields change, or the next GetOtpSecurity
            // would throw.
            otpSecurityModel.Checksum = ComputeOtpSecurityModelChecksum(otpSecurityModel, pbaKey);

            _securIDDb.SetOtpSecurity(otpSecurityModel);
        }

        public bool ValidateProtectionPin(string pin)
        {
            if(!IsPinProtectionConfigured())
            {
                throw new OtpAuthPinProtectionNotConfiguredException();
            }

            using var pbaPin = new PinnedByteArray(System.Text.Encoding.UTF8.GetBytes(pin));
            var otpSecurityModel = GetOtpSecurity();

            // Uses the salt saved at configuration. A wrong PIN yields a different derived key,
            // and so a different HMAC of the same nonce.
            using var salt = new PinnedByteArray(DataProtector.UnprotectData(otpSecurityModel.Hkspip));
            using var hmacKeyForPinValidation = GenerateHmacKey(salt, pbaPin);

            using var hDataNonce = new PinnedByteArray(otpSecurityModel.Hdpip);
            using var dataNonce = new PinnedByteArray(DataProtector.UnprotectData(hDataNonce.Value));

            using var hmac = new HMACSHA256(hmacKeyForPinValidation.Value);
            using var hValueOfDataNonce = new PinnedByteArray(hmac.ComputeHash(dataNonce.Value));

            using var hValueOfDataNonceSavedPin = new PinnedByteArray(otpSecurityModel.Hpip);
            using var hValueOfDataNonceSaved = new PinnedByteArray(DataProtector.UnprotectData(hValueOfDataNonceSavedPin.Value));

            // True only when the recomputed 32-byte HMAC matches the stored one byte for byte.
            return hValueOfDataNonce.Value.SequenceEqual(hValueOfDataNonceSaved.Value);
        }

        public void RemoveProtectionPin(string pin)
        {
            if (!IsPinProtectionConfigured())
            {
                throw new OtpAuthPinProtectionNotConfiguredException();
            }

            // A null PIN skips the validation step; any non-null PIN must match, or the removal is
            // refused.
            if (!(pin is null))
            {
                if (!ValidateProtectionPin(pin))
                {
                    throw new OtpAuthPinProtectionIncorrectPinException();
                }
            }

            var pbaDecryptedDbEncryptionKey = GetDecryptedDbEncryptionKey();
            // Read directly from the database without checksum verification, because
            // IsPinProtectionConfigured above has already verified it.
            var otpSecurityModel = _securIDDb.GetOtpSecurity();
            otpSecurityModel.Hkspip = DataProtector.ProtectData(EMPTY);
            otpSecurityModel.Hdpip = DataProtector.ProtectData(EMPTY);
            otpSecurityModel.Hpip = DataProtector.ProtectData(EMPTY);
            otpSecurityModel.Checksum = ComputeOtpSecurityModelChecksum(otpSecurityModel, pbaDecryptedDbEncryptionKey);
            _securIDDb.SetOtpSecurity(otpSecurityModel);
            pbaDecryptedDbEncryptionKey?.Dispose();
        }

        public void ReconfigureProtectionPin(string oldPin, string newPin)
        {
            // Removal happens first, so if ConfigureProtectionPin then throws, no PIN remains
            // configured.
            RemoveProtectionPin(oldPin);

            ConfigureProtectionPin(newPin);
        }

        public bool IsPasswordProtectionConfigured()
        {
            var otpSecurityModel = GetOtpSecurity();
            if (otpSecurityModel == null)
            {
                return false;
            }

            // Same rule as the PIN check, applied to the password fields; it returns false again
            // after RemoveProtectionPassword.
            return !DataProtector.UnprotectData(otpSecurityModel.Hkspap).SequenceEqual(EMPTY) &&
                   !DataProtector.UnprotectData(otpSecurityModel.Hpap).SequenceEqual(EMPTY) &&
                   !DataProtector.UnprotectData(otpSecurityModel.Hpap).SequenceEqual(EMPTY);
        }

        public void ConfigureProtectionPassword(string password)
        {
            if (IsPasswordProtectionConfigured())
            {
                throw new OtpAuthPasswordProtectionAlreadyConfiguredException();
            }

            using var pbaPassword = new PinnedByteArray(System.Text.Encoding.UTF8.GetBytes(password));
            using var hkspap = SecureRandom.GetSecureRandomBytes(SALT_SIZE);
            using var hmacKeyForPasswordValidation = GenerateHmacKey(hkspap, pbaPassword);

            // Same verifier scheme as ConfigureProtectionPin, stored in the password fields; the
            // PIN fields are carried over unchanged.
            using var dataNonce = new PinnedByteArray(System.Text.Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));
            using var hmac = new HMACSHA256(hmacKeyForPasswordValidation.Value);
            using var hValueOfDataNonce = new PinnedByteArray(hmac.ComputeHash(dataNonce.Value));

            using var pbaKey = GetDecryptedDbEncryptionKey();
            var otpSecurityModel = GetOtpSecurity();

            otpSecurityModel.Hkspap = DataProtector.ProtectData(hkspap.Value);
            otpSecurityModel.Hdpap = DataProtector.ProtectData(dataNonce.Value);
            otpSecurityModel.Hpap = DataProtector.ProtectData(hValueOfDataNonce.Value);

            otpSecurityModel.Checksum = ComputeOtpSecurityModelChecksum(otpSecurityModel, pbaKey);

            _securIDDb.SetOtpSecurity(otpSecurityModel);
        }

        public bool ValidateProtectionPassword(string password)
        {
            if (!IsPasswordProtectionConfigured())
            {
                throw new OtpAuthPasswordProtectionNotConfiguredException();
            }

            var otpSecurityModel = GetOtpSecurity();
            using var pbaPassword = new PinnedByteArray(System.Text.Encoding.UTF8.GetBytes(password));

            using var salt = new PinnedByteArray(DataProtector.UnprotectData(otpSecurityModel.Hkspap));
            // A wrong password derives a different key from the stored salt, so the recomputed
            // HMAC below will not match the saved one.
            using var hmacKeyForPasswordValidation = GenerateHmacKey(salt, pbaPassword);

            using var hDataNonce = new PinnedByteArray(otpSecurityModel.Hdpap);
            using var dataNonce = new PinnedByteArray(DataProtector.UnprotectData(hDataNonce.Value));

            using var hmac = new HMACSHA256(hmacKeyForPasswordValidation.Value);
            using var hValueOfDataNonce = new PinnedByteArray(hmac.ComputeHash(dataNonce.Value));

            using var hValueOfDataNonceSavedPassword = new PinnedByteArray(otpSecurityModel.Hpap);
            using var hValueOfDataNonceSaved = new PinnedByteArray(DataProtector.UnprotectData(hValueOfDataNonceSavedPassword.Value));
            return hValueOfDataNonce.Value.SequenceEqual(hValueOfDataNonceSaved.Value);
        }

        public void RemoveProtectionPassword(string password)
        {
            if (!IsPasswordProtectionConfigured())
            {
                throw new OtpAuthPasswordProtectionNotConfiguredException();
            }

            // As with the PIN, a null password removes protection without validation, while a
            // non-null one must match.
            if (!(password is null))
            {
                if (!ValidateProtectionPassword(password))
                {
                    throw new OtpAuthPasswordProtectionIncorrectPasswordException();
                }
            }

            var pbaDecryptedDbEncryptionKey = GetDecryptedDbEncryptionKey();
            var otpSecurityModel = _securIDDb.GetOtpSecurity();
            otpSecurityModel.Hkspap = DataProtector.ProtectData(EMPTY);
            otpSecurityModel.Hdpap = DataProtector.ProtectData(EMPTY);
            otpSecurityModel.Hpap = DataProtector.ProtectData(EMPTY);
            otpSecurityModel.Checksum = ComputeOtpSecurityModelChecksum(otpSecurityModel, pbaDecryptedDbEncryptionKey);
            // Only the three password fields change, with a fresh checksum, so any configured PIN
            // stays in place.
            _securIDDb.SetOtpSecurity(otpSecurityModel);
            pbaDecryptedDbEncryptionKey?.Dispose();
        }

        public void ReconfigureProtectionPassword(string oldPassword, string newPassword)
        {
            // Removal happens first, so a failure in ConfigureProtectionPassword leaves no
            // password configured.
            RemoveProtectionPassword(oldPassword);

            ConfigureProtectionPassword(newPassword);
        }

        public PinnedByteArray GenerateHmacKey(PinnedByteArray salt, PinnedByteArray userSecret)
        {
            if (salt == null) throw new ArgumentNullException(nameof(salt));
            if (salt.Value == null) throw new ArgumentException("Value property must not be null", nameof(salt));
            // The salt must be exactly SALT_SIZE, 16 bytes; any other length is rejected before
            // key derivation.
            if (salt.Value.Length != SALT_SIZE) throw new ArgumentException($"Value property must have length {SALT_SIZE}", nameof(salt));

            // The device-derived value comes first, then the secret bytes. For the PIN "1234" and
            // a B-byte device value, the PBKDF2 input is B + 4 bytes.
            using var convertedBiometric = DeviceInfo.GetConvertedBiometricKey();
            using var pbaRawData = new PinnedByteArray(new byte[convertedBiometric.Value.Length + userSecret.Value.Length]);

            Buffer.BlockCopy(convertedBiometric.Value, 0, pbaRawData.Value, 0, convertedBiometric.Value.Length);
            Buffer.BlockCopy(userSecret.Value, 0, pbaRawData.Value, convertedBiometric.Value.Length, userSecret.Value.Length);

            // This Rfc2898DeriveBytes constructor uses HMAC-SHA1 with the fixed 85000 iterations.
            // The derived 16 bytes become the HMAC key for the verifier.
            using var pbkdf2 = new Rfc2898DeriveBytes(pbaRawData.Value, salt.Value, PBKDF2_ITERATIONS);
            return new PinnedByteArray(pbkdf2.GetBytes(SALT_SIZE));
        }
    }
}
