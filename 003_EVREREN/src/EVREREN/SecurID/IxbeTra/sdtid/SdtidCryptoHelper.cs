using System;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.Cryptography;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace EVREREN.SecurID.IxbeTra.sdtid
{
    internal class SdtidCryptoHelper
    {
        public const int AES_BLOCKBYTES = 16;
        private const string TKN_BATCHENCRYPT_TEXT = "BatchEncrypt";
        private const string TKN_BATCHMAC_TEXT = "BatchMAC";
        private const string TKN_TOKENENCRYPT_TEXT = "TokenEncrypt";
        private const string TKN_TOKENMAC_TEXT = "TokenMAC";
        private const int MAX_ORIGIN_LENGTH = 32;
        private const int MAX_DEST_LENGTH = 32;
        private const int MAX_PASSPHRASE_LENGTH = 32;

        private static readonly PinnedByteArray _abIVBatchEncrypt = new PinnedByteArray(new byte[] { 0x32, 0x43, 0xF6, 0xA8, 0x88, 0x5A, 0x30, 0x8D, 0x31, 0x31, 0x98, 0xA2, 0xE0, 0x37, 0x07, 0x34 });

        private static readonly PinnedByteArray _abIVBatchMAC = new PinnedByteArray(new byte[] { 0x2B, 0x7E, 0x15, 0x16, 0x28, 0xae, 0xd2, 0xa6, 0xab, 0xf7, 0x15, 0x88, 0x09, 0xCF, 0x4F, 0x3C });

        private readonly SdtidTokenParser _tokenParser;

        private static readonly PinnedByteArray _abIVTokenEncrypt = new PinnedByteArray(new byte[] { 0x16, 0xA0, 0x9E, 0x66, 0x7F, 0x3B, 0xCC, 0x90, 0x8B, 0x2F, 0xB1, 0x36, 0x6E, 0xA9, 0x57, 0xD3 } );
        private static readonly PinnedByteArray _abIVTokenMAC = new PinnedByteArray(new byte[] { 0x1B, 0xB6, 0x7A, 0xE8, 0x58, 0x4C, 0xAA, 0x73, 0xB2, 0x57, 0x42, 0xD7, 0x07, 0x8B, 0x83, 0xB8 } );
        private static readonly string DOT_SEPARATOR = ".";
        private static readonly string BLANK_SPACE_SEPARATOR = " ";
        private const char LINE_FEED = '\n';

        

        private const int MAX_KEY_LEN_BYTES = 16;

        private string Base64EncodedAM7Cert = "MIICeTCCAWGgAwIBAgIQM0NFNTU4NTMzMDlGODEzMDANBgkqhkiG9w0BAQQFADBBMT8wPQYDVQQDEzZTZWN1cml0eSBEeW5hbWljcyBUZWNobm9sb2dpZXMsIEluYy4gUHJpbWFyeSBDQSBSb290IDEwHhcNMDIwNTE3MTkyMTU1WhcNMjIwNTEyMTkyMTU1WjA0MTIwMAYDVQQDEylTZWN1cml0eSBEeW5hbWljcyBUZWNobm9sb2dpZXMgQUNFL1NlcnZlcjCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEA1np1DIf3HOHAK2ahcRzZCJsqIC1QMEqtsdanKSEn5CGtLCdLv9LbLUYo6cQxKSJtwvigpeDgBAb/UYcUNXy/7dY7rA5WpYlsaA9h5C9qzPMBHxVGSIe5k61uUbAwdFhCMfLh776wR//VZ7cuypo5d3cCbvgHGwqw4ZuECbKvONMCAwEAATANBgkqhkiG9w0BAQQFAAOCAQEAq8MMJs1SczwpfcZqn9loM+2RhFmN1IZiXyevz1VvGD9GUrlLalm/Et989zR/dVhciGXmAAxYnV/MoZmshjXozmJgjRmfqqHLS46UJ9nLZ2BuEVcrHnn6f9meIjeMWm+Dvh+8Vi9KJOLozYbDoaUMm+5F7ywKsUuBPRSJ1ykGJG6dOCBZlJGmM3kbZ54lRAK2TYcu2JM21i7BKdeE9xItyabJzEk3QCsX0erY7h3V//okIfKWLh8LieoWbV4+VtrQEoiUwyqdYswwgMOyRiKuGTkk3DhHdoqhG8SqHSxkPto42hEnpOx9j2rqcsOWosvNyfm9nwkqJfhuJClLwOzw5Q==";
        public SdtidCryptoHelper(SdtidTokenParser tokenParser)
        {
            this._tokenParser = tokenParser ?? throw new InvalidParameterException();

        }

        public PinnedByteArray GetDecryptedSeed(string strSeed, string tokenSN, SecureContainer password)
        {

            using (PinnedByteArray decryptedBatchSecret = GetDecryptedBatchSecret(password))
            {
                using (PinnedByteArray tokenEncryptKey = GenerateTokenEncryptionKey(decryptedBatchSecret))
                {
                    return TKNDecryptSeed(strSeed, tokenSN, tokenEncryptKey);
                }
            }
        }

        private PinnedByteArray TKNDecryptSecret(string batch, string origin, string dest, string batchsecret, SecureContainer passphrase)
        {
            int cryptoutilkeybytesAES_AES256 = MAX_KEY_LEN_BYTES;
            int aesblocksize = AES_BLOCKBYTES;
            PinnedByteArray key = new PinnedByteArray(new byte[cryptoutilkeybytesAES_AES256]);
            PinnedByteArray mactext = new PinnedByteArray(new byte[cryptoutilkeybytesAES_AES256]);
            PinnedByteArray blob = new PinnedByteArray(new byte[5 * aesblocksize]);
            PinnedByteArray zeroiv = new PinnedByteArray(new byte[aesblocksize]);
            PinnedByteArray macTemp = null;

            try
            {
                byte[] cryptTextkeyBytes = System.Text.Encoding.UTF8.GetBytes(batch);
                Buffer.BlockCopy(cryptTextkeyBytes, 0, key.Value, 0, cryptTextkeyBytes.Length);
                int bytestocopy, passphraseLen;
                using (JBAESCBCMACwithIV macEngine = new JBAESCBCMACwithIV())
                {
                    macEngine.Init(key, zeroiv);

                    using (PinnedByteArray passphraseData = passphrase.GetData())
                    {
                        if ((passphraseData == null) || (passphraseData.Value.Length == 0))
                        {
                            bytestocopy = System.Text.Encoding.UTF8.GetByteCount(origin);
                            if (bytestocopy > MAX_ORIGIN_LENGTH)
                            {
                                bytestocopy = MAX_ORIGIN_LENGTH;
                            }
                            Buffer.BlockCopy(System.Text.Encoding.UTF8.GetBytes(origin), 0, blob.Value, 0, bytestocopy);
                        } else
                        {
                            passphraseLen = passphraseData.Value.Length;
                            if (passphraseLen > MAX_PASSPHRASE_LENGTH)
                            {
                                passphraseLen = MAX_PASSPHRASE_LENGTH;
                            }
                            Buffer.BlockCopy(passphraseData.Value, 0, blob.Value, 0, passphraseLen);
                        }
                    }

                    bytestocopy = System.Text.Encoding.UTF8.GetByteCount(dest);
                    if (bytestocopy > MAX_DEST_LENGTH)
                    {
                        bytestocopy = MAX_DEST_LENGTH;
                    }
                    Buffer.BlockCopy(System.Text.Encoding.UTF8.GetBytes(dest), 0, blob.Value, MAX_DEST_LENGTH, bytestocopy);

                    int lsb = 0x00;
                    int msb = 0x00;
                    for (passphraseLen = 0; passphraseLen < 0x3E8; passphraseLen++)
                    {
                        blob.Value[0x4F] = (byte)lsb;
                        blob.Value[0x4E] = (byte)msb;
                        lsb += 1;
                        if (lsb == 0x100)
                        {
                            lsb = 0x00;
                            msb++;
                        }
                        macEngine.Reset();
                        macEngine.Update(blob, aesblocksize * 5);
                        macTemp = macEngine.DoFinalize();
                        for (bytestocopy = 0; bytestocopy < cryptoutilkeybytesAES_AES256; bytestocopy++)
                        {
                            mactext.Value[bytestocopy] = (byte)(mactext.Value[bytestocopy] ^ macTemp.Value[bytestocopy]);
                        }
                    }
                }

                using (PinnedByteArray encryptedBatchSecret = new PinnedByteArray(Convert.FromBase64String(batchsecret)))
                {
                    int ADDED_TOKEN_TYPE_LEN = 8;
                    PinnedByteArray zeroiv2 = new PinnedByteArray(new byte[aesblocksize]);
                    byte[] cryptTextstr;
                        try
                        {
                            cryptTextstr = new byte[] { 0x53, 0x65, 0x63, 0x72, 0x65, 0x74, 0x00, 0x00 };

                            //Init zeroiv                        
                            for (passphraseLen = 0; passphraseLen < aesblocksize; passphraseLen++)
                            {
                                zeroiv2.Value[passphraseLen] = 0;
                            }

                            Buffer.BlockCopy(cryptTextstr, 0, zeroiv2.Value, 0, aesblocksize / 2);
                            int len = System.Text.Encoding.UTF8.GetByteCount(batch);
                            if (len < ADDED_TOKEN_TYPE_LEN)
                            {
                                ADDED_TOKEN_TYPE_LEN = len;
                            }

                            Buffer.BlockCopy(System.Text.Encoding.UTF8.GetBytes(batch), 0, zeroiv2.Value, aesblocksize / 2, ADDED_TOKEN_TYPE_LEN);

                            AesCtr aesctr = new AesCtr();
                            macTemp = aesctr.Encrypt(mactext, zeroiv2, encryptedBatchSecret);
                            return macTemp;
                        } finally
                        {
                            zeroiv2?.Dispose();
                        }
                }
            }
            catch (Exception)
            {
                macTemp?.Dispose();
                throw new CryptoException();
            }
            finally
            {
                key?.Dispose();
                mactext?.Dispose();
                blob?.Dispose();
                zeroiv?.Dispose();
            }
        }

        private PinnedByteArray TKNDecryptSeed(string b64encryptedSeed, string serialNumber, PinnedByteArray key)
        {
            int aesblocksize = AES_BLOCKBYTES;
            try
            {
                using (PinnedByteArray encryptedSeed = new PinnedByteArray(System.Convert.FromBase64String(b64encryptedSeed.Substring(1))))
                {
                    using (PinnedByteArray zeroiv = new PinnedByteArray(new byte[aesblocksize]))
                    {
                        byte[] ADDED_TOKEN_TYPE = { (byte)'S', (byte)'e', (byte)'e', (byte)'d', (byte)0, (byte)0, (byte)0, (byte)0 };
                        //Init zeroiv 
                        for (int idx = 0; idx < aesblocksize; idx++)
                        {
                            zeroiv.Value[idx] = (byte)0;
                        }

                        Buffer.BlockCopy(System.Text.Encoding.UTF8.GetBytes(serialNumber), 0, zeroiv.Value, 0, aesblocksize/2);
                        Buffer.BlockCopy(ADDED_TOKEN_TYPE, 0, zeroiv.Value, aesblocksize/2, aesblocksize/2);
                
                        AesCtr aesctr = new AesCtr();
                        return aesctr.Encrypt(key, zeroiv, encryptedSeed);
                    }
                }
            }
            catch (Exception)
            {
                throw new CryptoException();
            }
        }

        private PinnedByteArray TKNDeriveKey(string keyName, string recordID, PinnedByteArray baseKey, PinnedByteArray iv)
        {
            int aesblocksize = AES_BLOCKBYTES;
            using (PinnedByteArray blob = new PinnedByteArray(new byte[aesblocksize*4]))
            {
                int copySize = System.Text.Encoding.UTF8.GetByteCount(keyName);
                if (copySize > (aesblocksize * 2))
                {
                    copySize = aesblocksize * 2;
                }
                Buffer.BlockCopy(System.Text.Encoding.UTF8.GetBytes(keyName), 0, blob.Value, 0, copySize);

                copySize = System.Text.Encoding.UTF8.GetByteCount(recordID);
                if (copySize > (aesblocksize * 2))
                {
                    copySize = aesblocksize * 2;
                }				
                Buffer.BlockCopy(System.Text.Encoding.UTF8.GetBytes(recordID), 0, blob.Value, aesblocksize * 2, copySize);

                PinnedByteArray retKey = null;
                try
                {
                    Aes aesCbc = new Aes(Aes.CipherMode.CBC);
                    using (PinnedByteArray cipherText = aesCbc.EncryptBlock(baseKey, iv, blob))
                    {
                        retKey = new PinnedByteArray(new byte[aesblocksize]);
                        Buffer.BlockCopy(cipherText.Value, aesblocksize * 3, retKey.Value, 0, aesblocksize);
                        return retKey;
                    }
                }
                catch (Exception)
                {
                    retKey?.Dispose();   
                    throw new CryptoException();
                }
            }
        }

        private PinnedByteArray GetDecryptedBatchSecret(SecureContainer tokenFilePassword)
        {
            string batchName = this._tokenParser.GetBatchName();
            string batchOrigin = this._tokenParser.GetBatchOrigin();
            string batchDest = this._tokenParser.GetBatchDest();
            string batchSecret = this._tokenParser.GetBatchSecret();
            return this.TKNDecryptSecret(batchName, batchOrigin, batchDest, batchSecret, tokenFilePassword);
        }

        private PinnedByteArray GenerateTokenEncryptionKey(PinnedByteArray decryptedBatchSecret)
        {
            string serialNumber = this._tokenParser.GetSerialNumber();
            return this.TKNDeriveKey(TKN_TOKENENCRYPT_TEXT, serialNumber, decryptedBatchSecret, _abIVTokenEncrypt);
        }

        private PinnedByteArray GenerateTKNHeaderMACKey(PinnedByteArray decryptedBatchSecret)
        {
            string batchName = this._tokenParser.GetBatchName();
            return this.TKNDeriveKey(TKN_BATCHMAC_TEXT, batchName, decryptedBatchSecret, _abIVBatchMAC);
        }

        private PinnedByteArray GenerateTKNMACKey(PinnedByteArray decryptedBatchSecret)
        {
            string serialNumber = this._tokenParser.GetSerialNumber();
            return this.TKNDeriveKey(TKN_TOKENMAC_TEXT, serialNumber, decryptedBatchSecret, _abIVTokenMAC);
        }

        public PinnedByteArray CalculateMac(string toptag, string headerElementTag, JBAESCBCMACwithIV macEngine)
        {
            if (headerElementTag == null)
            {
                throw new ArgumentNullException("headerElementTag");
            }

            string[] nodeNames = { headerElementTag };
            List<SdtidMacNode> sdtidMacNodeList = this._tokenParser.GetSdtidMacNodes(toptag, nodeNames, false);

            for (int idx = 0; idx < sdtidMacNodeList.Count; idx++)
            {
                SdtidMacNode sdtidMacNode = sdtidMacNodeList[idx];
                this.UpdateMACEngine(sdtidMacNode.Prefix, sdtidMacNode.NodeName, sdtidMacNode.Utf8NodeValue, macEngine);
            }

            return macEngine.DoFinalize();
        }

        private void UpdateMACEngine(string prefix, string nodeName, string nodeValue, JBAESCBCMACwithIV macEngine)
        {
            if (prefix == null)
            {
                throw new ArgumentNullException("prefix");
            }

            if (nodeName == null)
            {
                throw new ArgumentNullException("nodeName");
            }

            if (macEngine == null)
            {
                throw new ArgumentNullException("macEngine");
            }

            try
            { 
                StringBuilder buff = new StringBuilder("");
                if (prefix.Length > 0)
                {
                    buff.Append(prefix);
                    buff.Append(DOT_SEPARATOR);
                }
                buff.Append(nodeName);
                buff.Append(BLANK_SPACE_SEPARATOR);
                buff.Append(nodeValue);
                buff.Append(LINE_FEED);
                using (PinnedByteArray dataBA = new PinnedByteArray(System.Text.Encoding.GetEncoding(this._tokenParser.GetEncoding()).GetBytes(buff.ToString())))
                {
                    macEngine.Update(dataBA, dataBA.Value.Length);
                }
            }
            catch (Exception)
            {
                throw new CryptoException();
            }
        }
        private void CheckMAC(PinnedByteArray key, PinnedByteArray iv, string prefix, string macTag)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (key.Value.Length == 0)
            {
                throw new ArgumentException("Value Length cannot be zero", "key");
            }

            if (iv == null)
            {
                throw new ArgumentNullException("iv");
            }
            if (iv.Value.Length == 0)
            {
                throw new ArgumentException("Value Length cannot be zero", "iv");
            }

            if (prefix == null)
            {
                throw new ArgumentNullException("prefix");
            }

            if (macTag == null)
            {
                throw new ArgumentNullException("macTag");
            }
            if ((macTag != "HeaderMAC") && (macTag != TKN_TOKENMAC_TEXT))
            {
                throw new ArgumentException("Invalid value", "macTag");
            }

            int macBytes = AES_BLOCKBYTES;
            byte[] macString = new byte[macBytes];

            using (JBAESCBCMACwithIV macEngine = new JBAESCBCMACwithIV())
            {
                macEngine.Init(key, iv);
                using (PinnedByteArray ba = this.CalculateMac("", prefix, macEngine))
                {
                    string knownMac;
                    if (macTag == "HeaderMAC")
                    {
                        knownMac = this._tokenParser.GetHeaderMac();
                    }
                    else // macTag equals TKN_TOKENMAC_TEXT
                    {
                        knownMac = this._tokenParser.GetTokenMac();
                    }

                    macString = Convert.FromBase64String(knownMac);
                    for (int idx = 0; idx < macBytes; idx++)
                    {
                        if (macString[idx] != ba.Value[idx])
                        {
                            throw new SdtidPasswordIncorrectException();
                        }
                    }
                }
            }
        }

        private void CheckHeaderMAC(PinnedByteArray key, PinnedByteArray iv)
        {
            this.CheckMAC(key, iv, "TKNHeader", "HeaderMAC");
        }

        private void CheckTknMAC(PinnedByteArray key, PinnedByteArray iv)
        {
            this.CheckMAC(key, iv, "TKN", TKN_TOKENMAC_TEXT);
        }

        public void ValidateTokenFileMACs(SecureContainer passphrase)
        {
            using (PinnedByteArray decryptedBatchSecret = GetDecryptedBatchSecret(passphrase))
            {
                using (PinnedByteArray tknHeaderMACKey = GenerateTKNHeaderMACKey(decryptedBatchSecret))
                {
                    CheckHeaderMAC(tknHeaderMACKey, _abIVBatchMAC);
                    using (PinnedByteArray tknMACKey = GenerateTKNMACKey(decryptedBatchSecret))
                    {
                        CheckTknMAC(tknMACKey, _abIVTokenMAC);
                    }
                }
            }
        }

        private void UpdateCertEngine(string prefix, string nodeName, string nodeValue, System.IO.MemoryStream dataStream)
        {
            if (prefix == null)
            {
                throw new ArgumentNullException("prefix");
            }

            if (nodeName == null)
            {
                throw new ArgumentNullException("nodeName");
            }

            if (nodeValue == null)
            {
                throw new ArgumentNullException("nodeValue");
            }

            if (dataStream == null)
            {
                throw new ArgumentNullException("dataStream");
            }

            try
            {
                StringBuilder buff = new StringBuilder();
                if (prefix.Length > 0)
                {
                    buff.Append(prefix);
                    buff.Append(DOT_SEPARATOR);
                }
                buff.Append(nodeName);
                buff.Append(BLANK_SPACE_SEPARATOR);
                buff.Append(nodeValue);
                buff.Append(LINE_FEED);

                byte[] b = System.Text.Encoding.GetEncoding(this._tokenParser.GetEncoding()).GetBytes(buff.ToString());
                dataStream.Write(b, 0, b.Length);
            }
            catch (Exception)
            {
                throw new CryptoException();
            }
        }

        internal void ValidateTokenFileSignature()
        {
            string fileBatchCertificate = this._tokenParser.GetBatchCertificate();
            if (fileBatchCertificate == null)
            {
                throw new CryptoException();
            }

            if (this.CompareBatchCertWithAM7Cert(fileBatchCertificate))
            {
                return;
            }

            try
            {
                byte[] fileCertBytes = Convert.FromBase64String(fileBatchCertificate);
                string[] nodeNames = { "TKNHeader", "TKN" };
                List<SdtidMacNode> sdtidMacNodeList = this._tokenParser.GetSdtidMacNodes("", nodeNames, true);
                System.IO.MemoryStream dataStream = new System.IO.MemoryStream();
                for (int idx = 0; idx < sdtidMacNodeList.Count; idx++)
                {
                    SdtidMacNode sdtidMacNode = sdtidMacNodeList[idx];
                    this.UpdateCertEngine(sdtidMacNode.Prefix, sdtidMacNode.NodeName, sdtidMacNode.Utf8NodeValue, dataStream);
                }
                string batchSignature = this._tokenParser.GetBatchSignature();
                if (batchSignature == null)
                {
                    throw new CryptoException();
                }
                byte[] sigBytes = Convert.FromBase64String(batchSignature);
                byte[] signableData = dataStream.ToArray();

                using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
                {
                    var hashValue = sha1.ComputeHash(signableData);
                    var rsa = (new System.Security.Cryptography.X509Certificates.X509Certificate2(fileCertBytes)).GetRSAPublicKey();
                    bool signatureIsValid = rsa.VerifyHash(hashValue, sigBytes, System.Security.Cryptography.HashAlgorithmName.SHA1, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
                    if (!signatureIsValid)
                    {
                        throw new CryptoException();
                    }
                }

            }
            catch (ArgumentNullException)
            {
                throw new CryptoException();
            }
            catch (ArgumentException)
            {
                throw new CryptoException();
            }
        }

        private bool CompareBatchCertWithAM7Cert(string fileBatchCertificate)
        {
            if (fileBatchCertificate != null &&
                fileBatchCertificate == Base64EncodedAM7Cert)
            {
                return true;
            }
            return false;
        }
    }
}
