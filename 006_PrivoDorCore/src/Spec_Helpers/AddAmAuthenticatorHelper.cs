/*
 * Registers an OTP authenticator from a seed URL or file data, chosen by registration type.
 * AddAmAuthenticatorAsync either navigates to the activation code view model, passing the URL and
 * options in a parameter object, or builds an OtpAuthMethodSpecification through
 * OtpMethodSpecificationHelper and hands it to AddAuthenticator. AddAuthenticator wraps that
 * specification in an AddAuthenticatorRequest and returns whatever status the injected service
 * reports. Both methods log exceptions and turn them into MfaStatus.Fail.
 */
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using EVREREN.SecurID;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Utilities;
using PrivoDor.Core.ViewModels;
using PrivoDor.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrivoDor.Core.Spec_Helpers
{
    public class AddAmAuthenticatorHelper
    {
        /// <summary>
        /// Each helper instance gets its own logger from a new factory; both methods open a log
        /// context on it named after themselves.
        /// </summary>
        IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        public MfaStatus mfaStatus { get; }
        private IMvxNavigationService navigationService;

        private IMfaSecurIDService mfaSecurIDService;

        public AddAmAuthenticatorHelper(IMvxNavigationService navigationService, IMfaSecurIDService mfaSecurIDService)
        {
            this.navigationService = navigationService;
            this.mfaSecurIDService = mfaSecurIDService;
        }

        /// <summary>
        /// Returns MfaStatus.Fail for any registration type not listed below and for any
        /// exception. Exceptions are logged and not rethrown.
        /// </summary>
        public async Task<MfaStatus> AddAmAuthenticatorAsync(
            bool IsOverwriteEnabled,
            string urlAsCopiedByUser,
            AmTokenRegistrationType amTokenRegistrationType,
            string OtpSeedValue,
            string OtpSeedSecret,
            Models.ImportCredentialsOnLaunchConfigurationsModel importCredentialsOnLaunchConfigurationsModel,
            bool ctkipAcceptUntrustedCertificate = false)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "AddAmAuthenticatorAsync"))
            {
                try
                {
                    var _mfaStatus = MfaStatus.Fail; // default error

                    OtpAuthMethodSpecification mfaCTFSpecification = null;

                    switch (amTokenRegistrationType)
                    {
                        // Without an activation code no specification is built here; the URL and
                        // flags go to AmActivationCodeViewModel instead, and once that navigation
                        // task completes the Fail default is returned.
                        case AmTokenRegistrationType.CtkipWithoutActivationCode:

                            var seedParam = new AmTokenNavigateParameter();
                            seedParam.IsAcceptUntrustCert = ctkipAcceptUntrustedCertificate;
                            // OtpSeedValue is taken as the URL without activation code, while the
                            // raw text the user copied travels alongside it unchanged.
                            seedParam.UrlWithoutActivationCode = OtpSeedValue;
                            seedParam.UnprocessedUrlAsCopiedByUser = urlAsCopiedByUser;
                            seedParam.IsOverWriteEnabled = IsOverwriteEnabled;
                            // A null model leaves the parameter's property at whatever default
                            // AmTokenNavigateParameter gives it.
                            if (importCredentialsOnLaunchConfigurationsModel != null)
                            {
                                seedParam.ImportCredentialsOnLaunchConfigurationsModel = importCredentialsOnLaunchConfigurationsModel;
                            }
                            await navigationService.Navigate<AmActivationCodeViewModel, AmTokenNavigateParameter>(seedParam);
                            return _mfaStatus;

                        case AmTokenRegistrationType.CtkipWithActivationCode:
                            // Here OtpSeedValue is the CTKIP URL and OtpSeedSecret its secret; the
                            // untrusted-certificate flag is passed on only on the CTKIP paths.
                            mfaCTFSpecification = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(OtpSeedSource.Ctkip, seedSourceValue: OtpSeedValue, seedSourceSecretValue: OtpSeedSecret, ctkipAcceptUntrustedCertificate: ctkipAcceptUntrustedCertificate).OtpAuthMethodSpecification;
                            return await AddAuthenticator(mfaCTFSpecification);

                        case AmTokenRegistrationType.Ctf:
                            // The CTF path ignores ctkipAcceptUntrustedCertificate; seed value and
                            // secret go straight to CreateFromCtf.
                            mfaCTFSpecification = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(OtpSeedSource.Ctf, seedSourceValue: OtpSeedValue, seedSourceSecretValue: OtpSeedSecret).OtpAuthMethodSpecification;
                            return await AddAuthenticator(mfaCTFSpecification);
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged; the stack trace and inner exception are dropped,
                    // and control falls through to the Fail return.
                    log.LogError("Caught Exception : " + ex.Message);
                }
            }

            return MfaStatus.Fail; // default error
        }

        public async Task<MfaStatus> AddAuthenticator(OtpAuthMethodSpecification specification)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "AddAuthenticator"))
            {
                try
                {
                    // Builds a one-element AuthMethodSpecification array holding the given
                    // specification, with null as the request's second argument.
                    AddAuthenticatorRequest mfaSeedRequest = new AddAuthenticatorRequest(new List<AuthMethodSpecification>() { specification }.ToArray(), null);

                    var _mfaStatus = await mfaSecurIDService.AddAuthenticator(mfaSeedRequest);

                    return _mfaStatus;
                }
                catch (Exception ex)
                {
                    log.LogError("Caught Exception : " + ex.Message);
                    // Exceptions from the service call become Fail here, so callers such as
                    // AddAmAuthenticatorAsync never see them.
                    return MfaStatus.Fail;
                }
            }
        }
    }
}
