/*
 * Turns a seed source plus value and secret into an OtpAuthMethodSpecification by calling the
 * matching factory on that type, and keeps the result in a read-only property.
 */
using EVREREN.SecurID;

namespace PrivoDor.Core.Spec_Helpers
{
    public class OtpMethodSpecificationHelper
    {
        public OtpAuthMethodSpecification OtpAuthMethodSpecification { get; }

        public OtpMethodSpecificationHelper(OtpSeedSource seedSource, string seedSourceValue, string seedSourceSecretValue, bool ctkipAcceptUntrustedCertificate = false)
        {
            // A seed source other than Ctf, Ctkip or File matches no case, so the property stays
            // null; only the Ctkip case uses the certificate flag.
            switch (seedSource)
            {
                case OtpSeedSource.Ctf:
                    OtpAuthMethodSpecification = OtpAuthMethodSpecification.CreateFromCtf(seedSourceValue, seedSourceSecretValue);
                    break;

                case OtpSeedSource.Ctkip:
                    OtpAuthMethodSpecification = OtpAuthMethodSpecification.CreateFromCtkip(seedSourceValue, seedSourceSecretValue, ctkipAcceptUntrustedCertificate);
                    break;

                case OtpSeedSource.File:
                    OtpAuthMethodSpecification = OtpAuthMethodSpecification.CreateFromFile(seedSourceValue, seedSourceSecretValue);
                    break;
            }
        }

        /// <summary>
        /// Static factory that forwards its arguments unchanged to the constructor.
        /// </summary>
        public static OtpMethodSpecificationHelper CreateOtpMethodSpecification(OtpSeedSource seedSource, string seedSourceValue, string seedSourceSecretValue, bool ctkipAcceptUntrustedCertificate = false)
        {
            return new OtpMethodSpecificationHelper(seedSource, seedSourceValue, seedSourceSecretValue, ctkipAcceptUntrustedCertificate);
        }
    }
}
