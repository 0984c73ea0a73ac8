/*
 * Turns an activation code and a server URL into a stored token model. BuildToken checks its
 * arguments, builds provisioning and extension XML from DeviceInfo, and runs the CT-KIP exchange
 * through CTKIPSoapClient. It then reads the key ID, OTP length and interval, PIN mode, device ID,
 * expiry and nickname. The derived key is encrypted with SecureStorage and protected with
 * DataProtector, the metadata gets a checksum, and TokenValidator checks the result against the
 * device serial before it is returned. CryptoException and XmlParseException are turned into
 * TokenImportFailureException and CtkipException.
 */
using System;
using System.Globalization;
using System.Net.Http;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.IxbeTra.device;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.IxbeTra.util;

namespace EVREREN.SecurID.IxbeTra.ctkip
{
    internal static class CtkipTokenBuilder
    {
        private const string ExpiratonDateFormat = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// Uses empty Version and FormFactor when either DeviceInfo value is null; the values are
        /// inserted as they are.
        /// </summary>
        private class ProvisioningData
        {
            private const string ProvisioningDataDefault = "<Version></Version><Manufacturer>Example Vendor Ltd.</Manufacturer><FormFactor></FormFactor>";
            private const string TagVersion = "Version";
            private const string TagFormFactor = "FormFactor";
            private const string Manufacturer = "<Manufacturer>Example Vendor Ltd.</Manufacturer>";
            private readonly string _provisioningData;

            public ProvisioningData()
            {
                if (DeviceInfo.Version != null && DeviceInfo.FormFactor != null)
                {
                    _provisioningData = $"<{TagVersion}>{DeviceInfo.Version}</{TagVersion}>{Manufacturer}<{TagFormFactor}>{DeviceInfo.FormFactor}</{TagFormFactor}>";
                }
                else
                {
                    _provisioningData = ProvisioningDataDefault;
                }
            }

            public override string ToString()
            {
                return _provisioningData;
            }
        }

        /// <summary>
        /// Wraps the binding ID and device class GUID in two Extension elements inside one
        /// Extensions block.
        /// </summary>
        private class ExtensionData
        {
            private const string ProvisioningDataDefault = "<Version></Version><Manufacturer>Example Vendor Ltd.</Manufacturer><FormFactor></FormFactor>";
            private const string TagExtensionBlock = "Extensions";
            private const string TagExtension = "Extension";
            private const string TagDeviceBindingId = "DeviceBindingId";
            private const string TagDeviceClassId = "DeviceClassId";

            private readonly string _extensionData;


            public ExtensionData()
            {
                var bindingId = DeviceInfo.BindingId;
                var deviceClassGuid = DeviceInfo.DeviceClassGuid;

                _extensionData = "<Extensions><Extension><DeviceBindingId>" + bindingId + "</DeviceBindingId></Extension>";
                _extensionData += "<Extension><DeviceClassId>" + deviceClassGuid + "</DeviceClassId></Extension></Extensions>";
            }

            public override string ToString()
            {
                return _extensionData;
            }
        }

        public static OtpAuthMethodModel BuildToken(string url, string activationCode, HttpClient httpClient, bool ignoreDeviceBinding)
        {
            // Null checks come before the empty-string checks, and each case has its own exception
            // type; the activation code is checked before the URL.
            if (httpClient == null)
            {
                throw new ArgumentNullException("httpClient");
            }
            if (url == null || activationCode == null)
            {
                throw new InvalidParameterException();
            }

            if (activationCode.Length == 0)
            {
                throw new CtkipInvalidActivationCodeLengthException();
            }


            if (url.Length == 0)
            {
                throw new CtkipInvalidUrlLengthException();
            }



            try
            {

                var provisioningData = new ProvisioningData();
                var extensionData = new ExtensionData();
                // Declared before pinnedSeed, so it is disposed after it at method end, which also
                // disposes the HomerWrapper inside.
                using var client = new CTKIPSoapClient(httpClient);
                // Decodes any existing entities first and then re-encodes, so a code that is
                // already escaped is not double-escaped. Example: "a&amp;b" and "a&b" both become
                // "a&amp;b".
                string s = EscapeXMLCharacters(activationCode);

                client.StartNewTokenRequest(url, s, provisioningData.ToString(), extensionData.ToString());

                string keyId = client.GetKeyID();
                int otpLength = client.GetOtpLength();
                int otpInterval = client.GetOtpInterval();
                var otpMode = client.GetOtpMode();
                int pinType = client.GetPinMode();

                string deviceSerial = client.GetDeviceID();
                if (deviceSerial ==null)
                {
                    deviceSerial = "";
                }

                // Strips spaces and hyphens, so "AB 12-34" becomes "AB1234"; a null device ID has
                // already become "".
                string[] stringSeparators = new string[] { " ", "-" };
                foreach (string str in stringSeparators)
                {
                    deviceSerial = deviceSerial.Replace(str, "");
                }

                var expirationDateString = client.GetKeyExpirationDate();
                var timestamp = (long)0;
                // Keeps the first ten characters, the yyyy-MM-dd part, and appends T00:00:00Z.
                // Missing or shorter strings leave the timestamp at 0.
                if (expirationDateString != null && expirationDateString.Length >= 10)
                {
                    expirationDateString = expirationDateString.Substring(0, 10);
                    expirationDateString += "T00:00:00Z";

                    // ParseExact throws FormatException when those ten characters are not a date
                    // in that form, and this method does not catch it.
                    var expirationDate = DateTime.ParseExact(expirationDateString, ExpiratonDateFormat,
                        CultureInfo.InvariantCulture);
                    var origin = DateTimeExtensions.DateTimeEpoch;
                    // Whole milliseconds since DateTimeExtensions.DateTimeEpoch, later stored as
                    // ExpirationDate.
                    timestamp = (long)Math.Floor((expirationDate.ToUniversalTime() - origin).TotalMilliseconds);
                }

                var nickname = client.GetNickName();

                // Released at method end, after EncryptData has used it.
                using var pinnedSeed = client.GetTokenKey();
                var dataAccess = new SecureStorage(new LoggerFactory(() => new EmptyLogger()));
                var encryptedSeed = dataAccess.EncryptData(pinnedSeed);

                var metadata = new TokenMetadataModel()
                               {
                                   TokenSerial = keyId,
                                   PRNDuration = otpInterval,
                                   PRNLength = otpLength,
                                   PRNType = pinType,
                                   ExpirationDate = (ulong)timestamp,
                                   Nickname = nickname,
                               };

                // The checksum is computed after every metadata field is set, so any field changed
                // later needs a new checksum.
                metadata.Checksum = dataAccess.ComputeTokenHash(metadata);
                var token = new OtpAuthMethodModel()
                            {
                                Metadata = metadata,
                                Seed= DataProtector.ProtectData(encryptedSeed.Value),
                            };


                // Validation runs last; if it throws, no token is returned.
                TokenValidator.ValidateToken(token.Metadata, deviceSerial, ignoreDeviceBinding);
                return token;


            }
            catch (CryptoException)
            {
                throw new TokenImportFailureException();
            }
            catch (EVREREN.SecurID.IxbeTra.xml.exception.XmlParseException)
            {
                throw new CtkipException();
            }
        }

        /// <summary>
        /// All decoding runs before any encoding, with "&amp;amp;" decoded last and "&amp;" encoded
        /// first, so entities made by the later steps are not escaped again. Example: "&amp;lt;"
        /// becomes "&lt;" and is written back as "&amp;lt;".
        /// </summary>
        private static string EscapeXMLCharacters(string xml)
        {
            return (xml.Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Replace("&quot;", "\"")
                .Replace("&apos;", "'")
                .Replace("&amp;", "&")
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;"));
        }
    }


}
