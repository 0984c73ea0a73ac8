/*
 * Builds and stores new authenticators from add requests. CreateAuthenticator enforces per-kind
 * limits and request rules, then sends software-token requests down a local path and MFA requests
 * down a server enrollment path. Both paths save the result through the database that the injected
 * factory returns. BuildAuthMethodsList turns specifications into method models, importing OTP
 * seeds from CTF strings, CTKIP servers or files. Along the way it rejects a second method of the
 * same kind and a token serial that is already stored; an existing CTKIP token is overwritten in
 * place.
 */
using EVREREN.SecurID.CloudServices;
using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.Exceptions;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.IxbeTra;
using EVREREN.SecurID.IxbeTra.exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EVREREN.SecurID
{
    internal class AuthenticatorFactory : LoggableObject, IAuthenticatorFactory
    {
        /// <summary>
        /// Limits are compared with &gt;=, so adding is refused once the count already equals the
        /// limit.
        /// </summary>
        private const int _maxSoftwareTokenAuthenticators = 25;
        private const int _maxMfaAuthenticators = 10;

        private readonly ISecurIDDbFactory _securIDDbFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IUserService _userService;

        public static int MaxSoftwareTokenAuthenticators => _maxSoftwareTokenAuthenticators;

        /// <summary>
        /// Each access calls the factory again, so every use below asks it for a database instance.
        /// </summary>
        private ISecurIDDb SecurIDDb
        {
            get
            {
                return _securIDDbFactory.GetSecurIDDbInstance();
            }
        }

        public AuthenticatorFactory(ILoggerFactory loggerFactory, ISecurIDDbFactory securIDDbFactory, IHttpClientFactory httpClientFactory, IUserService userService)
            : base(loggerFactory)
        {
            _securIDDbFactory = securIDDbFactory ?? throw new ArgumentNullException(nameof(securIDDbFactory));
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        }

        /// <summary>
        /// Neither this method nor CreateSoftwareTokenAuthenticator is async, so validation and
        /// software-token build errors are thrown straight to the caller rather than carried in the
        /// returned task.
        /// </summary>
        public Task<Authenticator> CreateAuthenticator(AuthenticatorRequest request, IProgress<int> progress, CancellationToken cancellationToken)
        {
            using (LogContext logContext = new LogContext(Logger, typeof(AuthenticatorFactory), nameof(CreateAuthenticator)))
            {
                // The first progress value reported is the MFA limit constant, 10.
                progress?.Report(_maxMfaAuthenticators);
                cancellationToken.ThrowIfCancellationRequested();

                Type authenticatorRequestType = request.GetType();
                MfaSecurID mfa = MfaSecurID.GetInstance();

                // Request kinds are matched by exact runtime type, so subclasses of these request
                // types fall through to the ArgumentException.
                if (authenticatorRequestType == typeof(AddAuthenticatorRequest))
                {
                    // Check max authenticators
                    if (mfa.GetAuthenticators().Where(a => (a.GetType() == typeof(SoftwareTokenAuthenticator)) &&
                                                           a.GetAuthMethods().Any(am => am.GetType() == typeof(OtpAuthMethod))).Count() >= _maxSoftwareTokenAuthenticators)
                    {
                        throw new MaxAuthenticatorsException();
                    }

                    progress?.Report(20);
                    cancellationToken.ThrowIfCancellationRequested();

                    return CreateSoftwareTokenAuthenticator((AddAuthenticatorRequest)request, progress, cancellationToken);
                }
                else if (authenticatorRequestType == typeof(AddMfaAuthenticatorRequest))
                {
                    // Check max authenticators
                    if (mfa.GetAuthenticators().Where(a => (a.GetType() == typeof(MfaAuthenticator))).Count() >= _maxMfaAuthenticators)
                    {
                        throw new MaxAuthenticatorsException();
                    }

                    // An MFA request may include OTP only when its seed comes from the Cas source.
                    // Other specification kinds pass this loop unchecked, and a null specification
                    // array throws here.
                    foreach (AuthMethodSpecification specification in request.Specifications)
                    {
                        Type specificationType = specification.GetType();
                        if ((specificationType == typeof(OtpAuthMethodSpecification)) &&
                            (((OtpAuthMethodSpecification)specification).SeedSource != OtpSeedSource.Cas))
                        {
                            throw new AddMfaAuthenticatorInvalidAuthMethodException();
                        }
                    }

                    progress?.Report(20);
                    cancellationToken.ThrowIfCancellationRequested();

                    // Progress goes 10, then 20, then 90 from the create methods.
                    return CreateMfaAuthenticator((AddMfaAuthenticatorRequest)request, progress, cancellationToken);
                }

                throw new ArgumentException("Request type invalid", nameof(request));
            }
        }

        private Task<Authenticator> CreateSoftwareTokenAuthenticator(AddAuthenticatorRequest request, IProgress<int> progress, CancellationToken cancellationToken)
        {
            using (LogContext logContext = new LogContext(Logger, typeof(AuthenticatorFactory), nameof(CreateSoftwareTokenAuthenticator)))
            {
                SoftwareTokenAuthenticatorModel model = new SoftwareTokenAuthenticatorModel
                {
                    UniqueId = Guid.NewGuid().ToString(),
                    FriendlyName = request.FriendlyName
                };

                // Any import, duplicate or unsupported-source exception escapes here before the
                // model is saved.
                List<AuthMethodModel> authMethodModels = BuildAuthMethodsList(request.Specifications);
                model.AuthMethods.AddRange(authMethodModels);

                // With no name given, the nickname from the OTP method's metadata is used. At most
                // one OTP model can be in the list, so the loop assigns at most once. A request
                // with no OTP method keeps the empty or null name.
                if (model.FriendlyName == null || model.FriendlyName.Length == 0)
                {
                    foreach (AuthMethodModel atm in authMethodModels)
                    {
                        if (atm is OtpAuthMethodModel om)
                        {
                            model.FriendlyName = om.Metadata.Nickname;
                        }
                    }
                }

                // Saved before the wrapper is built, so the stored model and the returned
                // authenticator share the same model object.
                SecurIDDb.AddAuthenticator(model);

                progress?.Report(90);

                return Task.FromResult<Authenticator>(new SoftwareTokenAuthenticator(model, LoggerFactory, SecurIDDb, _userService, this));
            }
        }

        private async Task<Authenticator> CreateMfaAuthenticator(AddMfaAuthenticatorRequest request, IProgress<int> progress, CancellationToken cancellationToken)
        {
            using (LogContext logContext = new LogContext(Logger, typeof(AuthenticatorFactory), nameof(CreateMfaAuthenticator)))
            {
                // Enrollment with the server produces the model and receives the cancellation
                // token. If it throws, nothing is saved locally.
                MfaAuthenticatorModel model = await _userService.EnrollUserAsync(request, progress, cancellationToken);

                progress?.Report(90);

                // The local save happens only after enrollment succeeds and progress reaches 90.
                SecurIDDb.AddAuthenticator(model);

                return new MfaAuthenticator(model, LoggerFactory, SecurIDDb, _userService, this);
            }
        }

        /// <summary>
        /// Public so other callers can build method lists too. Specifications are handled in order,
        /// and each kind may appear once. For example, two challenge specifications give one
        /// ChallengeAuthMethodModel, then the second one throws.
        /// </summary>
        public List<AuthMethodModel> BuildAuthMethodsList(AuthMethodSpecification[] specifications)
        {
            using (LogContext logContext = new LogContext(Logger, typeof(AuthenticatorFactory), nameof(BuildAuthMethodsList)))
            {
                List<AuthMethodModel> authMethodModels = new List<AuthMethodModel>();

                foreach (AuthMethodSpecification specification in specifications)
                {
                    Type authMethodSpecificationType = specification.GetType();

                    if (authMethodSpecificationType == typeof(ChallengeAuthMethodSpecification))
                    {
                        ThrowIfDuplicateAuthMethodModel(authMethodModels, typeof(ChallengeAuthMethodModel));
                        authMethodModels.Add(new ChallengeAuthMethodModel());
                    }
                    else if (authMethodSpecificationType == typeof(QRCodeAuthMethodSpecification))
                    {
                        ThrowIfDuplicateAuthMethodModel(authMethodModels, typeof(QRCodeAuthMethodModel));
                        authMethodModels.Add(new QRCodeAuthMethodModel());
                    }
                    else if (authMethodSpecificationType == typeof(OtpAuthMethodSpecification))
                    {
                        // Unrecognised specification kinds are skipped without error.
                        OtpAuthMethodSpecification otpSpecification = (OtpAuthMethodSpecification)specification;
                        OtpAuthMethodModel otpAuthMethodModel = null;

                        switch (otpSpecification.SeedSource)
                        {
                            case OtpSeedSource.Ctf:
                                // The password is encoded as UTF-8 and held in a PinnedByteArray
                                // that is disposed as soon as the import returns.
                                using (PinnedByteArray pinnedPassword = new PinnedByteArray(Encoding.UTF8.GetBytes(otpSpecification.CtfPassword)))
                                {
                                    otpAuthMethodModel = SecurIDLib.ImportTokenFromCtf(otpSpecification.CtfString, pinnedPassword, false);
                                }
                                break;

                            case OtpSeedSource.Ctkip:
                                bool ctkipAcceptUntrustedCertificate = otpSpecification.CtkipAcceptUntrustedCertificate;
                                // A new HttpClient is created for each CTKIP import, and the
                                // untrusted-certificate flag from the specification is passed
                                // through to the client factory.
                                System.Net.Http.HttpClient httpClient = _httpClientFactory.CreateHttpClient(ctkipAcceptUntrustedCertificate);
                                otpAuthMethodModel = SecurIDLib.ImportTokenFromCtkip(otpSpecification.CtkipUrl, otpSpecification.CtkipActivationCode, httpClient, false);
                                break;

                            case OtpSeedSource.File:
                                using (PinnedByteArray filePassword = new PinnedByteArray(Encoding.UTF8.GetBytes(otpSpecification.FilePassword)))
                                {
                                    otpAuthMethodModel = SecurIDLib.ImportTokenFromFile(otpSpecification.FilePath, filePassword, false);
                                }
                                break;

                            // Cas produces an empty model with no seed import, and the
                            // stored-serial check below is skipped for it.
                            case OtpSeedSource.Cas:
                                otpAuthMethodModel = new OtpAuthMethodModel();
                                break;

                            default:
                                // Reached for any seed source value outside the four handled
                                // cases.
                                throw new Exception("Unsupported otpSpecification.SeedSource");
                        }

                        // Only check tokens for duplicates if we are adding a new token (not Cas)
                        if ((otpSpecification.SeedSource != OtpSeedSource.Cas) && DoesTokenExist(otpAuthMethodModel.Metadata.TokenSerial))
                        {
                            logContext.LogError("OtpAuthMethodSpecification contains a duplicate token");
                            // For a CTKIP import whose serial is already stored, the stored
                            // token's metadata and seed are overwritten and ReplacedTokenException
                            // reports it. The new model is still not added to the list.
                            if (otpSpecification.SeedSource == OtpSeedSource.Ctkip && ReplaceToken(otpAuthMethodModel.Metadata.TokenSerial, otpAuthMethodModel))
                            {
                                throw new ReplacedTokenException(otpAuthMethodModel.Metadata.TokenSerial);
                            }

                            // File, CTF, and CTKIP imports that found no stored token to replace
                            // all end here.
                            throw new DuplicateTokenException(otpAuthMethodModel.Metadata.TokenSerial);
                        }

                        // This list check runs after the import, so a second OTP specification
                        // still performs its import, including any CTKIP network call, before it
                        // is rejected.
                        ThrowIfDuplicateAuthMethodModel(authMethodModels, typeof(OtpAuthMethodModel));
                        authMethodModels.Add(otpAuthMethodModel);
                    }
                }

                return authMethodModels;
            }
        }

        /// <summary>
        /// Only the first OTP method of each stored authenticator is compared against the serial.
        /// </summary>
        private bool DoesTokenExist(string tokenSerial)
        {
            foreach (AuthenticatorModel authenticatorModel in SecurIDDb.GetAuthenticators())
            {
                AuthMethodModel authMethodModel = authenticatorModel.AuthMethods.FirstOrDefault(x => x is OtpAuthMethodModel);
                if ((authMethodModel != null) && (((OtpAuthMethodModel)authMethodModel).Metadata.TokenSerial == tokenSerial))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same match rule as DoesTokenExist, changes only the first matching
        /// authenticator, and saves that whole authenticator back. Returns false when no serial
        /// matches.
        /// </summary>
        private bool ReplaceToken(string tokenSerial, OtpAuthMethodModel otpAuthMethodModel)
        {
            foreach (AuthenticatorModel authenticatorModel in SecurIDDb.GetAuthenticators())
            {
                AuthMethodModel authMethodModel = authenticatorModel.AuthMethods.FirstOrDefault(x => x is OtpAuthMethodModel);
                if ((authMethodModel != null) && (((OtpAuthMethodModel)authMethodModel).Metadata.TokenSerial == tokenSerial))
                {
                    OtpAuthMethodModel otpMethodModel = (OtpAuthMethodModel)authMethodModel;
                    // The old model's reference is kept and only its metadata and seed are
                    // replaced, so its place in the stored authenticator stays the same.
                    otpMethodModel.Metadata = otpAuthMethodModel.Metadata;
                    otpMethodModel.Seed = otpAuthMethodModel.Seed;
                    SecurIDDb.UpdateAuthenticator(authenticatorModel);
                    return true;
                }
            }

            return false;
        }

        private void ThrowIfDuplicateAuthMethodModel(List<AuthMethodModel> existingAuthMethods, Type authMethodTypeToAdd)
        {
            foreach (AuthMethodModel existingAuthMethod in existingAuthMethods)
            {
                // The match is on exact type, so at most one model of each listed kind can be
                // present.
                if (existingAuthMethod.GetType() == authMethodTypeToAdd)
                {
                    throw new UpdateAuthenticatorInvalidAuthMethodException();
                }
            }
        }
    }
}
