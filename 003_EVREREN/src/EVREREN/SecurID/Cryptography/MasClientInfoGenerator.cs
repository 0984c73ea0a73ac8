using System;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// Generates Cryptographic credentials and a client identifier used in MAS communication.
/// </summary>
internal class MasClientInfoGenerator
{
    /// <summary>
    /// The RSA key size is in bits.
    /// </summary>
    private const int KeyLength = 2048;

    private MasClientInfo _nextMasClientInfo;
    private Task _masClientInfoGeneratorTask;

    /// <summary>
    /// The first key pair is generated in the background straight away, so the slow RSA generation
    /// overlaps with other startup work.
    /// </summary>
    public MasClientInfoGenerator()
    {
        StartClientInfoGeneratorTask();
    }

    /// <summary>
    ///  Returns this client's certificate and private key. Generates a new one for the next call.
    /// </summary>
    public MasClientInfo GetNewMasClientInfo()
    {
        try
        {
            // This waits for the pending generation. The result is taken and a new generation is
            // started before returning, so each caller gets a distinct identity.
            _masClientInfoGeneratorTask.Wait();
            var masClientInfo = _nextMasClientInfo;
            _nextMasClientInfo = null;
            StartClientInfoGeneratorTask();
            return masClientInfo;
        }
        catch (AggregateException ex)
        {
            // The task's original exception is rethrown instead of the AggregateException wrapper.
            // Its stack trace is lost.
            throw ex.InnerException;
        }
    }

    private void StartClientInfoGeneratorTask()
    {
        _masClientInfoGeneratorTask = Task.Factory.StartNew(GenerateMasClientInfo);
    }

    /// <summary>
    /// Generates client certificate and private key, and a client identifier.
    /// </summary>
    private void GenerateMasClientInfo()
    {
        var rsa = new RSACryptoServiceProvider(KeyLength);
        var commonName = GenerateClientId();

        var clientReq = new CertificateRequest("CN=" + commonName, rsa, HashAlgorithmName.SHA256,
                                               RSASignaturePadding.Pkcs1);
        // Identifies the key pair
        clientReq.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(clientReq.PublicKey, false));
        // Include key usage for encryption, not strictly needed
        clientReq.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment |
            X509KeyUsageFlags.DigitalSignature, true));
        // Certificate is valid for 100 years today to avoid the 20 year certificate limit in Windows which results in a connection error.
        // Please note, this validity period has no bearing on CertificateDuration setting, which controls how often we send a
        // new certificate to MAS in order to renew. This 100 year validitiy is required because that is what is returned
        // to MAS by the current device.
        var notBefore = DateTime.UtcNow.Date;
        var notAfter = notBefore.AddYears(100);

        var clientCert = clientReq.CreateSelfSigned(notBefore, notAfter);
        // Only the PKCS#8 private key protected for the current user is stored, never the
        // plaintext key.
        var protectedKey = DataProtector.ProtectData(rsa.ExportParameters(true).PrivateKeyToPKCS8());

        var clientSettings = new MasClientInfo
        {
            Certificate = clientCert.RawData,
            ProtectedPrivateKey = protectedKey,
            ClientId = commonName
        };

        // The result is handed over through a field. Readers must wait on the task before using
        // it.
        _nextMasClientInfo = clientSettings;
    }

    private static string GenerateClientId()
    {
        return Guid.NewGuid().ToString().ToLower();
    }
}
