using System;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.IxbeTra.xml;
using EVREREN.SecurID.IxbeTra.xml.exception;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.IxbeTra.util;

namespace EVREREN.SecurID.IxbeTra.sdtid
{
    internal static class SdtidTokenBuilder
    {
        private static readonly string ENCODING_UTF8 = "UTF-8";
        private static readonly string ENCODING_ISO_8895_1 = "iso-8859-1";

        public static OtpAuthMethodModel BuildToken(byte[] data, SecureContainer inPassphrase, bool ignoreDeviceBinding)
        {
            if (data == null || data.Length == 0 || inPassphrase == null)
            {
                throw new exception.InvalidParameterException();
            }
            try
            {
                return SdtidTokenBuilder.BuildToken(new SecurIDXmlParser(ENCODING_UTF8), data, inPassphrase, ignoreDeviceBinding);
            } catch (TokenImportFailureException)
            {
                return SdtidTokenBuilder.BuildToken(new SecurIDXmlParser(ENCODING_ISO_8895_1), data, inPassphrase, ignoreDeviceBinding);
            }
        }

        private static OtpAuthMethodModel BuildToken(SecurIDXmlParser xmlParser, byte[] data, SecureContainer inPassphrase, bool ignoreDeviceBinding)
        {
            try
            {
                SdtidTokenParser tokenParser = new SdtidTokenParser(data, xmlParser);
                SdtidCryptoHelper sdtidCryptoHelper = new SdtidCryptoHelper(tokenParser);
                sdtidCryptoHelper.ValidateTokenFileMACs(inPassphrase);
                sdtidCryptoHelper.ValidateTokenFileSignature();

                string serialNumber = tokenParser.GetSerialNumber();
                long deathDate = tokenParser.GetDeathDate();
                int prnLength = tokenParser.GetPRNLength();
                int interval = tokenParser.GetInterval();
                int prnMode = tokenParser.GetPrnMode();
                int pinMode = tokenParser.GetPinMode();
                int algorithm = tokenParser.GetAlgorithm();
                int formFactor = tokenParser.GetFormFactor();
                string nickName = tokenParser.GetNickName();
                string firstName = tokenParser.GetUserFirstName();
                string lastName = tokenParser.GetUserLastName();
                string userLogin = tokenParser.GetUserLogin();
                string extendedAttributes = tokenParser.GetExtendedAttributes();
                string deviceBinding = tokenParser.GetDeviceSerialNumber();

                deviceBinding = deviceBinding == null ? "" : deviceBinding;
                string [] toRemove = { " ", "-" };
                foreach (string rem in toRemove)
                {
                    deviceBinding = deviceBinding.Replace(rem, "");
                }
                if (algorithm != 1)
                {
                    throw new exception.UnsupportedTokenFormatException();
                }
                if (formFactor != 1)
                {
                    throw new exception.WrongFormFactorException();
                }

                using (PinnedByteArray seed = sdtidCryptoHelper.GetDecryptedSeed(tokenParser.GetSeed(), serialNumber, inPassphrase))
                {
                    SecureStorage secureStorage = new SecureStorage(new LoggerFactory(() => { return new EmptyLogger(); }));

                    PinnedByteArray iv =  secureStorage.EncryptData(seed);

                    TokenMetadataModel metadata = new TokenMetadataModel()
                    {
                        TokenSerial = serialNumber,
                        PRNDuration = interval,
                        PRNLength = prnLength,
                        PRNType = pinMode,
                        ExpirationDate = (ulong)deathDate,
                        Nickname = nickName,
                        FirstName = firstName,
                        LastName = lastName,
                        UserId = userLogin,
                        ExtendedAttributes = extendedAttributes,
                    };
                    metadata.Checksum = secureStorage.ComputeTokenHash(metadata);

                    OtpAuthMethodModel token = new OtpAuthMethodModel()
                    {
                        Metadata = metadata,
                        Seed = DataProtector.ProtectData(iv.Value),
                    };

                    TokenValidator.ValidateToken(token.Metadata, deviceBinding, ignoreDeviceBinding);
                    return token;
                }
            }
            catch (CryptoException)
            {
                throw new TokenImportFailureException();
            }
            catch (XmlParseException)
            {
                throw new exception.SdtidFileParseException();
            }
        }
    }
}
