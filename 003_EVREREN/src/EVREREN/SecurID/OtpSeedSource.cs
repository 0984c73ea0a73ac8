namespace EVREREN.SecurID;

/// <summary>
/// Contains supported import source types for OTP seed.
/// </summary>
public enum OtpSeedSource
{
    /// <summary>
    /// Which means the OTP seed came from a Cloud Authentication Service (CAS)
    /// </summary>
    Cas,

    /// <summary>
    /// Which means the OTP seed came from an XML file
    /// </summary>
    Ctf,

    /// <summary>
    /// Which means the OTP seed came from a Cloud Token Imprort Portal (CTKIP)
    /// </summary>
    Ctkip,

    /// <summary>
    /// Which means the OTP seed came from an SDTID file
    /// </summary>
    File
}
