using System;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.IxbeTra.exception;

namespace EVREREN.SecurID.IxbeTra.device
{
    /// <summary>
    /// Device Information
    /// Allows lookup of device and binding IDs and generation of wrapping key.
    /// </summary>
    internal static class DeviceInfo
    {
        /// <summary>
        /// Changing the iteration count, salt size or derivation inputs changes every derived key,
        /// so tokens already stored could no longer be unwrapped.
        /// </summary>
        private const int PBKDF2_ITERATIONS = 85000;
        public const int SALT_SIZE = 16;

        // device GUIDs
        // http://msdn.microsoft.com/en-us/library/windows/hardware/ff553426(v=vs.85).aspx - did not seem to contain all the possibilities
        // http://msdn.microsoft.com/en-us/library/windows/hardware/ff552343(v=vs.85).aspx - says if it is deprecated use 8f94b026-d362-4554-ac52-3b01fa333b6f
        private const string DEVICE_CLASS_GUID_Desktop_PC_4_dot_x = "b57ed41b-cd67-4bac-85ab-19722fcd4498";
        private const string DEVICE_CLASS_GUID_Desktop_PC_with_Automation_4_dot_x = "8f94b026-d362-4554-ac52-3b01fa333b6f";
        private const string DEVICE_CLASS_GUID = DEVICE_CLASS_GUID_Desktop_PC_4_dot_x;
        private const string VERSION = "1.0";
        private const string FORMFACTOR = "EVREREN SecurID";

        /// <summary>
        /// These caches are filled on first read; the null check is not locked, so concurrent first
        /// reads may each compute the same value.
        /// </summary>
        private static string _deviceId = null;
        private static string _bindingId = null;

        /// <summary>
        /// Device ID. 
        /// Note that the device ID corresponds to the Biometric Device ID in WBF lingo.
        /// </summary>
        public static string DeviceId
        {
            get
            {
                if (_deviceId == null)
                {
                    _deviceId = GetDeviceId();
                }
                return _deviceId;
            }
        }

        /// <summary>
        /// Binding ID.
        /// </summary>
        public static string BindingId
        {
            get
            {
                if (_bindingId == null)
                {
                    _bindingId = GetBindingId();
                }
                return _bindingId;
            }
        }

        /// <summary>
        /// Device class GUID.
        /// </summary>
        public static string DeviceClassGuid
        {
            get
            {
                return DEVICE_CLASS_GUID;
            }
        }

        /// <summary>
        /// Version.
        /// </summary>
        public static string Version
        {
            get
            {
                return VERSION;
            }
        }

        /// <summary>
        /// Form factor.
        /// </summary>
        public static string FormFactor
        {
            get
            {
                return FORMFACTOR;
            }
        }

        /// <summary>
        /// Returns a wrapping key for the specified salt.
        /// </summary>
        /// <param name="salt">The salt.</param>
        /// <returns>A wrapping key.</returns>
        /// <exception cref="ArgumentNullException">If salt is null.</exception>
        /// <exception cref="ArgumentException">If the salt's value is null or if its length is incorrect.</exception>
        /// <exception cref="CryptoException">If a cryptographic error occurs.</exception>
        /// <exception cref="InvalidDeviceBindingException">If the device binding is invalid.</exception>
        /// <exception cref="DeviceIDInaccessibleException">If the device ID was inaccessible.</exception>
        public static PinnedByteArray GetWrappingKey(PinnedByteArray salt)
        {
            if (salt == null)
                throw new ArgumentNullException("salt");
            if (salt.Value == null)
                throw new ArgumentException("Value property must not be null", "salt");
            if (salt.Value.Length != SALT_SIZE)
                throw new ArgumentException(string.Format("Value property must have length {0}", SALT_SIZE), "salt");

            using (var convertedBiometricKey = GetConvertedBiometricKey())
            {
                using (var key = new Rfc2898DeriveBytes(convertedBiometricKey.Value, salt.Value, PBKDF2_ITERATIONS))
                {
                    try
                    {
                        // The derived key length reuses SALT_SIZE, so the key is 16 bytes.
                        return new PinnedByteArray(key.GetBytes(SALT_SIZE));
                    }
                    catch (Exception ex)
                    {
                        throw new CryptoException(ex);
                    }
                }
            }
        }

        private static string GetDeviceId()
        {
            // As a packaged app the ID comes from the device information API and is lowercased;
            // otherwise it falls back to the user-and-machine binding ID.
            if (Utils.DesktopBridgeHelper.IsRunningAsStoreApp())
            {
                Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation eas = new Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation();
                return eas.Id.ToString().ToLower(); // the rest of existing code uses lower case
            }
            else
            {
                return BindingId;
            }
        }

        /// <summary>
        /// Returns the biometric device ID (converted).
        /// </summary>
        /// <returns>The biometric device ID</returns>
        /// <exception cref="CryptoException">If the device ID fails to hash.</exception>
        /// <exception cref="InvalidDeviceBindingException">If the device binding is invalid.</exception>
        /// <exception cref="DeviceIDInaccessibleException">If the device ID was inaccessible.</exception>
        public static PinnedByteArray GetConvertedBiometricKey()
        {
            try
            {
                // The ID is uppercased before hashing, so the letter case of the source does not
                // affect the key.
                var deviceID = DeviceId.ToUpper();
                var utf8Bytes = Encoding.UTF8.GetBytes(deviceID);

                // First, compute AES-HMAC(utf8Bytes)
                using (var beginKey = new PinnedByteArray(new byte[utf8Bytes.Length]))
                {
                    Buffer.BlockCopy(utf8Bytes, 0, beginKey.Value, 0, utf8Bytes.Length);
                    var aesHash = new AesHash128();
                    using (var macFirst = aesHash.Hash(beginKey.Value))
                    {
                        // Second, concatenate begin message with first MAC
                        using (var beginPlusMac = new PinnedByteArray(new byte[macFirst.Value.Length + beginKey.Value.Length]))
                        {
                            Buffer.BlockCopy(beginKey.Value, 0, beginPlusMac.Value, 0, beginKey.Value.Length);
                            Buffer.BlockCopy(macFirst.Value, 0, beginPlusMac.Value, beginKey.Value.Length,
                                macFirst.Value.Length);

                            // Third, compute MAC(beginPlusMac)
                            using (var macSecond = aesHash.Hash(beginPlusMac.Value))
                            {
                                // Forth, concatenate key with second MAC to form the end message.
                                using (var endKey = new PinnedByteArray(new byte[macSecond.Value.Length + beginKey.Value.Length]))
                                {
                                    Buffer.BlockCopy(beginKey.Value, 0, endKey.Value, 0, beginKey.Value.Length);
                                    Buffer.BlockCopy(macSecond.Value, 0, endKey.Value, beginKey.Value.Length,
                                        macSecond.Value.Length);

                                    // Lastly, compute the converted biometric device ID using MAC(concatenated message).
                                    return aesHash.Hash(endKey.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (SecurIDLibException)
            {
                // Rethrow known exceptions.
                throw;
            }
            catch (Exception ex)
            {
                throw new SecurIDLibException(ex);
            }
        }

        private static string GetBindingId()
        {
            // Per-user and per-machine: a different account or machine name produces a different
            // ID and therefore a different key.
            var userSid = WindowsIdentity.GetCurrent().User.ToString();
            var user_computer = Environment.MachineName + userSid + "EVREREN Copyright 2008";
            using (var alg = SHA1.Create())
            {
                var data = Encoding.ASCII.GetBytes(user_computer);
                var hash = alg.ComputeHash(data);
                var hashString = BitConverter.ToString(hash);
                // The 20-byte SHA-1 hash becomes 40 hex characters, cut to the first 20 lowercase
                // characters.
                return hashString.Replace("-", "").ToLower().Substring(0, 20);
            }
        }
    }
}
