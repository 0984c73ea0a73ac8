using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID;
using EVREREN.SecurID.CloudServices;
using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.CloudServices.Models;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.IxbeTra.ctkip;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.IxbeTra.sdtid;
using EVREREN.SecurID.IxbeTra.tcgen;
using EVREREN.SecurID.IxbeTra.xml;
using Xunit;

namespace PrivoDor.Tests
{
    /// <summary>
    /// 003 EVREREN: .sdtid import, OTP computation, challenges. DPAPI and the Windows user SID throw
    /// on Linux, so the token paths are followed up to the point where the seed would be protected.
    /// </summary>
    public class EvrerenTests
    {
        private const string SerialNumber = "000123456789";
        private const string Password = "batch-pass";
        private static readonly byte[] Seed = Enumerable.Range(1, 16).Select(i => (byte)(i * 7)).ToArray();

        private static readonly ILoggerFactory Loggers = new LoggerFactory(() => new EmptyLogger());

        #region .sdtid

        [Fact]
        public void SdtidFileIsParsedAndItsSeedDecryptedWithTheRightPassword()
        {
            byte[] file = MakeSdtidFile(Password);

            var parser = new SdtidTokenParser(file, new SecurIDXmlParser("UTF-8"));
            var helper = new SdtidCryptoHelper(parser);
            helper.ValidateTokenFileMACs(Secure(Password));
            helper.ValidateTokenFileSignature();

            Assert.Equal(SerialNumber, parser.GetSerialNumber());
            Assert.Equal(8, parser.GetPRNLength());
            Assert.Equal(60, parser.GetInterval());
            Assert.Null(parser.GetExtendedAttributes());
            using (PinnedByteArray seed = helper.GetDecryptedSeed(parser.GetSeed(), SerialNumber, Secure(Password)))
            {
                Assert.Equal(Seed, seed.Value);
            }
        }

        [Fact]
        public void SdtidFileWithAWrongPasswordGivesThePasswordException()
        {
            byte[] file = MakeSdtidFile(Password);

            Assert.Throws<SdtidPasswordIncorrectException>(() => SdtidTokenBuilder.BuildToken(file, Secure("not-the-pass"), true));
        }

        [Fact]
        public void CtrEncryptionOfTwentyBytesTakesTheNextCounterBlockForTheLastFour()
        {
            byte[] key = Enumerable.Range(0, 16).Select(i => (byte)(i * 3)).ToArray();
            byte[] counter = new byte[16];
            counter[15] = 0xFF;
            byte[] data = Enumerable.Range(0, 20).Select(i => (byte)i).ToArray();

            using (var aes = System.Security.Cryptography.Aes.Create())
            using (PinnedByteArray cipher = new AesCtr().Encrypt(new PinnedByteArray(key), new PinnedByteArray(counter), new PinnedByteArray(data)))
            {
                aes.Key = key;
                byte[] nextCounter = new byte[16];
                nextCounter[14] = 0x01;
                byte[] keystream = aes.EncryptEcb(counter.Concat(nextCounter).ToArray(), PaddingMode.None);
                Assert.Equal(data.Select((b, i) => (byte)(b ^ keystream[i])).ToArray(), cipher.Value);
            }
        }

        /// <summary>
        /// Writes a token file the way SdtidTokenParser/SdtidCryptoHelper read it. AES-CTR is its own
        /// inverse, so the helper's own decryption of a plain seed gives the encrypted one; the MAC
        /// keys come from the helper's own key derivation.
        /// </summary>
        private static byte[] MakeSdtidFile(string password)
        {
            string secret = Convert.ToBase64String(Enumerable.Range(0, 16).Select(i => (byte)(0xA0 + i)).ToArray());
            string zeroMac = Convert.ToBase64String(new byte[16]);

            // 1. Encrypt the seed.
            string seedField = "=" + Convert.ToBase64String(Seed);
            var draft = Helper(Xml(secret, seedField, zeroMac, zeroMac, null), out _);
            using (PinnedByteArray encrypted = draft.GetDecryptedSeed(seedField, SerialNumber, Secure(password)))
            {
                seedField = "=" + Convert.ToBase64String(encrypted.Value);
            }

            // 2. MACs over the header and the token.
            var helper = Helper(Xml(secret, seedField, zeroMac, zeroMac, null), out _);
            string headerMac, tokenMac;
            using (var batchSecret = (PinnedByteArray)Call(helper, "GetDecryptedBatchSecret", Secure(password)))
            {
                headerMac = Mac(helper, (PinnedByteArray)Call(helper, "GenerateTKNHeaderMACKey", batchSecret), "_abIVBatchMAC", "TKNHeader");
                tokenMac = Mac(helper, (PinnedByteArray)Call(helper, "GenerateTKNMACKey", batchSecret), "_abIVTokenMAC", "TKN");
            }

            // 3. Batch signature over every header and token field.
            Helper(Xml(secret, seedField, headerMac, tokenMac, null), out SdtidTokenParser parser);
            var signable = new StringBuilder();
            foreach (SdtidMacNode node in parser.GetSdtidMacNodes("", new[] { "TKNHeader", "TKN" }, true))
            {
                signable.Append(node.Prefix.Length > 0 ? node.Prefix + "." : "").Append(node.NodeName).Append(' ').Append(node.Utf8NodeValue).Append('\n');
            }
            using (var rsa = RSA.Create(2048))
            {
                var cert = new CertificateRequest("CN=Test batch", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
                byte[] signature = rsa.SignData(Encoding.UTF8.GetBytes(signable.ToString()), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                string trailer = $"<TKNTrailer><BatchSignature>{Convert.ToBase64String(signature)}</BatchSignature><BatchCertificate>{Convert.ToBase64String(cert.RawData)}</BatchCertificate></TKNTrailer>";
                return Xml(secret, seedField, headerMac, tokenMac, trailer);
            }
        }

        private static byte[] Xml(string secret, string seed, string headerMac, string tokenMac, string trailer)
        {
            return Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\"?><TKNBatch>" +
                "<TKNHeader><Version>0</Version><Origin>Test origin</Origin><Dest>Test dest</Dest><Name>TestBatch</Name>" +
                $"<Secret>{secret}</Secret><DefDigits>8</DefDigits><DefInterval>60</DefInterval><DefAlg>1</DefAlg>" +
                "<DefMode>0</DefMode><DefFormFactor>20000001</DefFormFactor><DefAddPIN>1</DefAddPIN><DefPinType>0</DefPinType>" +
                $"<DefDeath>2035/12/31</DefDeath><HeaderMAC>{headerMac}</HeaderMAC></TKNHeader>" +
                $"<TKN><SN>{SerialNumber}</SN><Seed>{seed}</Seed><TokenMAC>{tokenMac}</TokenMAC></TKN>" +
                trailer + "</TKNBatch>");
        }

        private static SdtidCryptoHelper Helper(byte[] file, out SdtidTokenParser parser)
        {
            parser = new SdtidTokenParser(file, new SecurIDXmlParser("UTF-8"));
            return new SdtidCryptoHelper(parser);
        }

        private static string Mac(SdtidCryptoHelper helper, PinnedByteArray key, string ivField, string tag)
        {
            var iv = (PinnedByteArray)typeof(SdtidCryptoHelper).GetField(ivField, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            using (key)
            using (var engine = new JBAESCBCMACwithIV())
            {
                engine.Init(key, iv);
                using (PinnedByteArray mac = helper.CalculateMac("", tag, engine))
                {
                    return Convert.ToBase64String(mac.Value.Take(16).ToArray());
                }
            }
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private static SecureContainer Secure(string text)
        {
            using (var bytes = new PinnedByteArray(Encoding.UTF8.GetBytes(text)))
            {
                return new SecureContainer(bytes);
            }
        }

        #endregion

        #region OTP (tcgen)

        [Fact]
        public void OtpIsStableWithinAnIntervalAndChangesInTheNext()
        {
            var metadata = new TokenMetadataModel { TokenSerial = SerialNumber, PRNLength = 8, PRNDuration = 60, PRNType = 30 };
            long intervalStart = 1700000040000L; // a multiple of 60 s

            string first = Passcode(metadata, intervalStart + 5000);
            string again = Passcode(metadata, intervalStart + 50000);
            string next = Passcode(metadata, intervalStart + 65000);

            Assert.Matches("^[0-9]{8}$", first);
            Assert.Equal(first, again);
            Assert.NotEqual(first, next);
        }

        [Fact]
        public void TokenMovedToTheNextHourComputesThatHoursCode()
        {
            DateTime first = new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc);
            using (SecurIDToken token = Token(first))
            using (SecurIDToken fresh = Token(first.AddHours(1)))
            {
                token.Compute(0);
                token.DateTime = first.AddHours(1);

                Assert.Equal(fresh.Compute(0), token.Compute(0));
            }
        }

        [Fact]
        public void TokenWithoutTimeDerivedKeysComputesACode()
        {
            using (SecurIDToken token = Token(new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc)))
            {
                token.TimeDerivedSeeds = false;

                Assert.Matches("^[0-9]{8}$", token.Compute(0));
            }
        }

        private static SecurIDToken Token(DateTime time)
        {
            var token = new SecurIDToken { DateTime = time, TimeDerivedSeeds = true };
            token.SetSerialNumber(SerialNumber);
            token.SetSeed(Seed);
            return token;
        }

        /// <summary>
        /// OtpProcessor.GetPasscode, the step of GetOtp after the DPAPI-protected seed is unwrapped.
        /// </summary>
        private static string Passcode(TokenMetadataModel metadata, long timeInMillisec)
        {
            MethodInfo getPasscode = typeof(OtpProcessor).GetMethod("GetPasscode", BindingFlags.NonPublic | BindingFlags.Static);
            using (var seed = new PinnedByteArray((byte[])Seed.Clone()))
            {
                return (string)getPasscode.Invoke(null, new object[] { new SecureContainer(seed), metadata, Secure("0000"), 0, timeInMillisec });
            }
        }

        #endregion

        #region CT-KIP

        [Fact]
        public void CtkipServerFinishedWithPrefixedOtpTagsAndPkcs1NonceGivesTheOtpSettings()
        {
            using (HomerWrapper client = Provision("ns:"))
            {
                Assert.Equal(8, client.GetOtpLength());
                Assert.Equal(60, client.GetOtpInterval());
            }
        }

        /// <summary>
        /// Runs ServerHello and ServerFinished the way a server answers: it decrypts the client
        /// nonce with its private key and MACs ServerFinished with the key derived from it. The
        /// OTP tags carry the given namespace prefix.
        /// </summary>
        private static HomerWrapper Provision(string prefix)
        {
            const string prfUri = "http://www.rsasecurity.com/rsalabs/otps/schemas/2005/12/ct-kip#ct-kip-prf-aes";
            byte[] serverNonce = Enumerable.Range(0, 16).Select(i => (byte)(0x30 + i)).ToArray();
            using (RSA serverKey = CtkipServerKey())
            {
                RSAParameters key = serverKey.ExportParameters(false);
                var client = new HomerWrapper();
                client.StartNewTokenRequest();
                string clientNonce = client.ProcessIncomingPacket(
                    "<ServerHello Status=\"Continue\" Version=\"1.0\" SessionID=\"s1\">" +
                    $"<ds:Modulus>{Convert.ToBase64String(key.Modulus)}</ds:Modulus><ds:Exponent>{Convert.ToBase64String(key.Exponent)}</ds:Exponent>" +
                    $"<Nonce>{Convert.ToBase64String(serverNonce)}</Nonce><Extensions></Extensions></ServerHello>");

                using (var nonce = new PinnedByteArray(serverKey.Decrypt(client.FetchB64byXMLTag("EncryptedNonce", clientNonce), RSAEncryptionPadding.Pkcs1)))
                using (PinnedByteArray tokenKey = CTKIPUtils.GenerateTokenKey(nonce, serverNonce, key.Modulus, 16, prfUri))
                using (PinnedByteArray mac = CTKIPUtils.GenerateServerFinishedPDU_MAC(nonce, tokenKey, 16, prfUri))
                {
                    client.ProcessIncomingPacket(
                        "<ServerFinished Status=\"Success\" xmlns:ns=\"urn:test\">" +
                        $"<{prefix}OTPFormat>Decimal</{prefix}OTPFormat><{prefix}OTPLength>8</{prefix}OTPLength>" +
                        $"<{prefix}OTPMode><{prefix}Time TimeInterval=\"60\"/></{prefix}OTPMode>" +
                        $"<Mac>{Convert.ToBase64String(mac.Value)}</Mac></ServerFinished>");
                }
                return client;
            }
        }

        /// <summary>
        /// HomerWrapper passes ds:Modulus through BigInteger and back, which keeps the bytes unless
        /// they end in a sign byte BigInteger drops; such a key is not used.
        /// </summary>
        private static RSA CtkipServerKey()
        {
            while (true)
            {
                RSA rsa = RSA.Create(2048);
                byte[] modulus = rsa.ExportParameters(false).Modulus;
                if (new BigInteger(modulus).ToByteArray().SequenceEqual(modulus))
                {
                    return rsa;
                }
                rsa.Dispose();
            }
        }

        #endregion

        #region Challenges

        [Fact]
        public void ParsePushNotificationRejectsAnEmptyNotification()
        {
            Assert.Throws<ArgumentException>(() => ChallengeHelper.ParsePushNotification(""));
        }

        [Fact]
        public async Task ApprovingAnApproveChallengeIsVerifiedAsApprove()
        {
            var userService = new RecordingUserService();
            var method = new ChallengeAuthMethod(new ChallengeAuthMethodModel(), new MfaAuthenticatorModel(), Loggers, userService);
            var challenge = new AuthChallenge(new StoredNotification { RefId = "ref-1", Factor = "APPROVE" });

            MfaStatus status = await method.RespondToAuthChallenge(challenge, AuthChallengeResponse.Approve);

            Assert.Equal(MfaStatus.Success, status);
            Assert.Equal(new[] { "approve:Success" }, userService.Calls);
        }

        [Fact]
        public void CasOtpSpecificationBuildsAnEmptyOtpMethodWithoutDuplicateCheck()
        {
            var factory = new AuthenticatorFactory(Loggers, new SecurIDDbFactory(Loggers), new HttpClientFactory(Loggers), new RecordingUserService());

            List<AuthMethodModel> models = factory.BuildAuthMethodsList(new AuthMethodSpecification[] { OtpAuthMethodSpecification.Create() });

            Assert.IsType<OtpAuthMethodModel>(Assert.Single(models));
        }

        /// <summary>
        /// Records the verifications the challenge method asks the server for.
        /// </summary>
        private class RecordingUserService : IUserService
        {
            public List<string> Calls { get; } = new List<string>();

            public Task<VerificationOperationStatus> VerifyApproveAsync(MfaAuthenticatorModel m, StoredNotification n, VerificationStatus s, CancellationToken ct)
            {
                Calls.Add("approve:" + s);
                return Task.FromResult(VerificationOperationStatus.Success);
            }

            public Task<VerificationOperationStatus> VerifyBiometricAsync(MfaAuthenticatorModel m, StoredNotification n, VerificationStatus s, CancellationToken ct)
            {
                Calls.Add("biometric:" + s);
                return Task.FromResult(VerificationOperationStatus.Success);
            }

            public Task<MfaAuthenticatorModel> EnrollUserAsync(AddMfaAuthenticatorRequest r, IProgress<int> p, CancellationToken ct) => throw new NotSupportedException();
            public Task UpdateClientInfoSettingsIfChangedAsync() => throw new NotSupportedException();
            public Task<UpdateDeviceOperationStatus> SendDeviceInfoUpdatesToServerAsync(MfaAuthenticatorModel m, CancellationToken ct = default) => throw new NotSupportedException();
            public Task<UpdateDeviceOperationStatus> SendFactorUpdatesToServerAsync(MfaAuthenticatorModel m, CancellationToken ct) => throw new NotSupportedException();
            public Task<UpdateDeviceOperationStatus> UnenrollDeviceAsync(MfaAuthenticatorModel m, CancellationToken ct) => throw new NotSupportedException();
            public Task<UpdateFactorPolicyOperationStatus> UpdateFactorPolicyAsync(MfaAuthenticatorModel m, CancellationToken ct) => throw new NotSupportedException();
            public Task<RetrieveNotificationsOperationResult> RetrieveStoredNotificationsFromServerAsync(MfaAuthenticatorModel m, CancellationToken ct, string refId = null) => throw new NotSupportedException();
            public Task<string> EnrollDS100OtpAsync(HwOtpAuthMethodSpecification s, CancellationToken ct) => throw new NotSupportedException();
            public Task<string> GetTenantUrl(string tenantName, CancellationToken ct) => throw new NotSupportedException();
            public Task<UpdateDS100DeviceProfileOperationStatus> UpdateDS100ProfileAsync(string tenantName, string deviceProfile, CancellationToken ct = default) => throw new NotSupportedException();
        }

        #endregion
    }
}
