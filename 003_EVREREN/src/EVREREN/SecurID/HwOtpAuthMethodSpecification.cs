namespace EVREREN.SecurID
{
    /// <summary>
    /// Represents a DS100 OTP authentication method specification for enrolling OTP service via registration code.
    /// </summary>
    public class HwOtpAuthMethodSpecification : AuthMethodSpecification
    {
        /// <summary>
        /// Gets the tenant name.
        /// </summary>
        public string TenantName { get; }

        /// <summary>
        /// Gets the registration code.
        /// </summary>
        public string RegistrationCode { get; }

        /// <summary>
        /// Gets the user's email address.
        /// </summary>
        public string EmailAddress { get; }

        /// <summary>
        /// Gets the service credential name.
        /// </summary>
        public string CredentialName { get; }

        /// <summary>
        /// Gets the PIN.
        ///<para>
        /// A pin is not supported with the EVREREN CloudAuthenticationService.
        /// If a pin is included with a DS100 Hardware Token, and a configuration is not set on the EVREREN Service
        /// to allow a pin, enrollment of the DS100 will fail.
        /// </para>
        /// </summary>
        public string Pin { get; }

        /// <summary>
        /// DS100Authenticator sets this from the device just before enrolment, so callers never
        /// supply it.
        /// </summary>
        internal byte[] SeedRequestAttestation { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HwOtpAuthMethodSpecification"/> class.
        /// </summary>
        /// <param name="tenantName">The tenant name.</param>
        /// <param name="registrationCode">The registration code.</param>
        /// <param name="emailAddress">The user's email address.</param>
        /// <param name="credentialName">The service credential name.</param>
        /// <param name="pin">The PIN.
        ///<para>
        /// A pin is not supported with the EVREREN CloudAuthenticationService.
        /// If a pin is included with a DS100 Hardware Token, and a configuration is not set on the EVREREN Service
        /// to allow a pin, enrollment of the DS100 will fail.
        /// </para>
        /// </param>
        public HwOtpAuthMethodSpecification(string tenantName, string registrationCode, string emailAddress, string credentialName = null, string pin = null)
        {
            // No argument is validated here. When CredentialName is null or empty,
            // DS100Authenticator's credentialName falls back to TenantName.
            TenantName = tenantName;
            RegistrationCode = registrationCode;
            EmailAddress = emailAddress;
            CredentialName = credentialName;
            Pin = pin;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HwOtpAuthMethodSpecification"/> class.
        /// </summary>
        /// <param name="specification">The hardware OTP authentication method specification.</param>
        public HwOtpAuthMethodSpecification(HwOtpAuthMethodSpecification specification)
        {
            // A null specification throws NullReferenceException.
            TenantName = specification.TenantName;
            RegistrationCode = specification.RegistrationCode;
            EmailAddress = specification.EmailAddress;
            CredentialName = specification.CredentialName;
            Pin = specification.Pin;
            // The array reference is shared rather than cloned, so both specifications see changes
            // to its contents.
            SeedRequestAttestation = specification.SeedRequestAttestation;
        }
    }
}
