using EVREREN.SecurID;

namespace PrivoDor.Core.Spec_Helpers
{
    /// <summary>
    /// Builds the OtpAuthMethodSpecification for the given seed source. Any source not listed
    /// leaves the property null.
    /// </summary>
    public class OtpMethodSpecificationHelper
    {
        public OtpAuthMethodSpecification OtpAuthMethodSpecification { get; }

        public OtpMethodSpecificationHelper(OtpSeedSource seedSource, string seedSourceValue, string seedSourceSecretValue, bool ctkipAcceptUntrustedCertificate = false)
        {
            switch (seedSource)
            {
                case OtpSeedSource.semicosoCtf:
                    OtpAuthMethodSpecification = OtpAuthMethodSpecification.CreateFromCtf(seedSourceValue, seedSourceSecretValue);
                    break;

                case OtpSeedSource.semicosoCtkip:
                    // Only the CTKIP source uses ctkipAcceptUntrustedCertificate.
                    OtpAuthMethodSpecification = OtpAuthMethodSpecification.CreateFromCtkip(seedSourceValue, seedSourceSecretValue, ctkipAcceptUntrustedCertificate);
                    break;

                case OtpSeedSource.emailOrFile:
                    OtpAuthMethodSpecification = OtpAuthMethodSpecification.CreateFromFile(seedSourceValue, seedSourceSecretValue);
                    break;
            }
        }

        public static OtpMethodSpecificationHelper CreateOtpMethodSpecification(OtpSeedSource seedSource, string seedSourceValue, string seedSourceSecretValue, bool ctkipAcceptUntrustedCertificate = false)
        {
            return new OtpMethodSpecificationHelper(seedSource, seedSourceValue, seedSourceSecretValue, ctkipAcceptUntrustedCertificate);
        }
    }
}
