/*
 * Turns a stored authentication method model into its live counterpart. The model's exact runtime
 * type picks which class is built, so a subclass of a listed model type is not matched. Only
 * challenge methods also need the owning authenticator's model and the user service; QR-code and
 * OTP methods use just their own model.
 */
using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using System;

namespace EVREREN.SecurID
{
    internal class AuthMethodFactory : LoggableObject
    {
        private readonly IUserService _userService;

        public AuthMethodFactory(ILoggerFactory loggerFactory, IUserService userService)
            : base(loggerFactory)
        {
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        }

        public AuthMethod CreateAuthMethod(AuthMethodModel authMethodModel, AuthenticatorModel authenticatorModel)
        {
            using (Logging.LogContext logContext = new Logging.LogContext(Logger, typeof(AuthMethodFactory), nameof(CreateAuthMethod)))
            {
                Type authMethodType = authMethodModel.GetType();
                if (authMethodType == typeof(ChallengeAuthMethodModel))
                {
                    // A non-null authenticator model of another type fails this cast. A null one
                    // passes the cast, but then the ChallengeAuthMethod constructor rejects it
                    // with ArgumentNullException.
                    return new ChallengeAuthMethod((ChallengeAuthMethodModel)authMethodModel, (MfaAuthenticatorModel)authenticatorModel, LoggerFactory, _userService);
                }
                else if (authMethodType == typeof(QRCodeAuthMethodModel))
                {
                    return new QRCodeAuthMethod((QRCodeAuthMethodModel)authMethodModel, LoggerFactory);
                }
                else if (authMethodType == typeof(OtpAuthMethodModel))
                {
                    return new OtpAuthMethod((OtpAuthMethodModel)authMethodModel, LoggerFactory);
                }

                // Reached for any model type other than the three above.
                throw new ArgumentException("Invalid value", nameof(authMethodModel));
            }
        }
    }
}
