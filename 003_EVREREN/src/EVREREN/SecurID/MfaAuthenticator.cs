using Microsoft.EntityFrameworkCore;
using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.Exceptions;
using EVREREN.SecurID.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Multi-factor authenticator that keeps its own policy cache under _lockObj. The static PIN
    /// members act on device-wide secure storage, not on this instance.
    /// </summary>
    public class MfaAuthenticator : Authenticator
    {
        private readonly object _lockObj = new object();
        private readonly List<AuthenticatorPolicy> _authenticatorPolicies = new();
        private readonly IUserService _userService;

        // ReSharper disable MemberCanBePrivate.Global
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        public string PushToken { get; }
        public UserAccount UserAccount { get; }
        // ReSharper restore UnusedAutoPropertyAccessor.Global
        // ReSharper restore MemberCanBePrivate.Global

        /// <summary>
        /// OTPAuth PIN protection PIN minimum length.
        /// </summary>
        private const int OtpAuthPinProtectionPinMinLength = 4;

        /// <summary>
        /// OTPAuth PIN protection PIN maximum length.
        /// </summary>
        private const int OtpAuthPinProtectionPinMaxLength = 10;

        #region Constructor
        /// <summary>
        /// Create a new instance of Authenticator
        /// </summary>
        /// <param name="mfaAuthenticatorModel"></param>
        /// <param name="loggerFactory"></param>
        /// <param name="securIDDb"></param>
        /// <param name="userService"></param>
        /// <param name="authenticatorFactory"></param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        internal MfaAuthenticator(MfaAuthenticatorModel mfaAuthenticatorModel, ILoggerFactory loggerFactory, ISecurIDDb securIDDb, IUserService userService, IAuthenticatorFactory authenticatorFactory)
            : base(mfaAuthenticatorModel, loggerFactory, securIDDb, userService, authenticatorFactory)
        {
            using LogContext logContext = new(Logger, typeof(MfaAuthenticator));

            // These checks run after the base constructor, which has already received the model.
            if (mfaAuthenticatorModel.UserAccount is null)
            {
                throw new ArgumentException("UserAccount cannot be null", nameof(mfaAuthenticatorModel));
            }

            if (mfaAuthenticatorModel.UserAccount.TenantAlias is null)
            {
                throw new ArgumentException("UserAccount.TenantAlias cannot be null", nameof(mfaAuthenticatorModel));
            }

            if (mfaAuthenticatorModel.UserAccount.Email is null)
            {
                throw new ArgumentException("UserAccount.Email cannot be null", nameof(mfaAuthenticatorModel));
            }

            _userService = userService ?? throw new ArgumentNullException(nameof(userService));

            PushToken = mfaAuthenticatorModel.PushToken;
            UserAccount = new UserAccount(mfaAuthenticatorModel.UserAccount);

            // Only PIN policy models become cached policies, and any other model subtype is
            // skipped. This bypasses the duplicate-type check in AddAuthenticatorPolicy, so two
            // PIN models would both be cached.
            foreach (AuthenticatorPolicyModel authenticatorPolicyModel in mfaAuthenticatorModel.AuthenticatorPolicies)
            {
                switch (authenticatorPolicyModel)
                {
                    case AuthenticatorPinPolicyModel authenticatorPinPolicyModel:
                        AuthenticatorPinPolicy authenticatorPinPolicy = new(authenticatorPinPolicyModel);
                        _authenticatorPolicies.Add(authenticatorPinPolicy);
                        break;
                }
            }
        }
        #endregion

        #region AddAuthenticatorPolicy
        internal void AddAuthenticatorPolicy(AuthenticatorPolicy policy)
        {
            using LogContext logContext = new(Logger, typeof(MfaAuthenticator));
            if (policy is null)
            {
                throw new ArgumentNullException(nameof(policy));
            }

            lock (_lockObj)
            {
                // At most one policy per exact runtime type. Because GetType is compared, a
                // subclass of an existing policy type counts as a different type and can be added
                // alongside it.
                if (_authenticatorPolicies.Any(x => x.GetType() == policy.GetType()))
                {
                    throw new AuthenticatorPolicySubtypeAlreadyExistsException();
                }

                _authenticatorPolicies.Add(policy);
            }
        }
        #endregion

        #region RemoveAuthenticatorPolicy
        internal void RemoveAuthenticatorPolicy(AuthenticatorPolicy policy)
        {
            using LogContext logContext = new(Logger, typeof(MfaAuthenticator));
            if (policy is null)
            {
                throw new ArgumentNullException(nameof(policy));
            }

            lock (_lockObj)
            {
                // Removal matches by type, not by instance. Any cached policy of the same exact
                // type is dropped, even if it is a different object than the one passed.
                _authenticatorPolicies.RemoveAll(x => x.GetType() == policy.GetType());
            }
        }
        #endregion

        #region RefreshAuthenticatorPolicies
        /// <summary>
        /// Updates the cached authenticator policies with from the service and updates flow backup file.
        /// <para>Network access required.</para>
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> used to propagate notification that this operation should be canceled.</param>
        /// <returns><see cref="MfaStatus"/></returns>
        public async Task<MfaStatus> RefreshAuthenticatorPolicies(CancellationToken cancellationToken = default)
        {
            using LogContext logContext = new(Logger, typeof(MfaAuthenticator));
            // This stays Fail when the service call throws, including on cancellation. Every
            // exception is logged and swallowed, so callers only ever see a status.
            MfaStatus mfaStatus = MfaStatus.Fail;

            try
            {
                // The cast assumes AuthenticatorModel is the MfaAuthenticatorModel passed to the
                // constructor.
                mfaStatus = MfaSecurID.UpdateFactorPolicyOperationStatusToMfaStatus(await _userService.UpdateFactorPolicyAsync((MfaAuthenticatorModel)AuthenticatorModel, cancellationToken));
            }
            catch (Exception e)
            {
                logContext.LogError($"Exception occurred: {e}");
            }

            logContext.LogVerbose($"Returning {mfaStatus}");
            return mfaStatus;
        }
        #endregion

        #region GetCachedAuthenticatorPolicies
        public AuthenticatorPolicy[] GetCachedAuthenticatorPolicies()
        {
            using LogContext logContext = new(Logger, typeof(MfaAuthenticator));
            lock (_lockObj)
            {
                // The list is copied while locked, so callers can iterate without holding the
                // lock. The policy objects inside are still the shared instances.
                return _authenticatorPolicies.ToArray();
            }
        }
        #endregion

        #region GetCachedAuthenticatorPolicy
        public T? GetCachedAuthenticatorPolicy<T>() where T : AuthenticatorPolicy
        {
            using LogContext logContext = new(Logger, typeof(MfaAuthenticator));
            lock (_lockObj)
            {
                // This needs an exact type match, so asking for a base policy type never returns a
                // derived instance. Returns null when no policy of type T is cached.
                return _authenticatorPolicies.FirstOrDefault(x => x.GetType() == typeof(T)) as T;
            }
        }
        #endregion

        #region OtpAuthPinProtection
        /// <summary>
        /// Checks if the <see cref="MfaAuthenticator"/> is OtpAuth PIN protected. <br/>
        /// If the <see cref="MfaAuthenticator"/> does not have a an <see cref="AuthenticatorPinPolicy"/>, it will always return false. <br/>
        /// Otherwise, depending on whether, the <see cref="AuthenticatorPinPolicy.PinRequired"/> is true, it will return true, else false. <br/>
        /// Note: For a successful OtpAuth flow, the <see cref="OtpAuthPinProtectionToken"/> must be passed to <see cref="StartOtpAuthFlow"/>.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="MfaAuthenticatorException"></exception>
        public bool IsOtpAuthPinProtected()
        {
            using LogContext logContext = new(MfaSecurID.GetLogger(), typeof(MfaAuthenticator));
            bool isOtpAuthPinProtected = false;

            // This reads only the cached policy. If a refresh has not happened, the result
            // reflects the last loaded state.
            AuthenticatorPinPolicy authenticatorPinPolicy = GetCachedAuthenticatorPolicy<AuthenticatorPinPolicy>();
            if (authenticatorPinPolicy is not null)
            {
                // A missing PIN policy and a policy with PinRequired false both give false.
                if (authenticatorPinPolicy.PinRequired)
                {
                    isOtpAuthPinProtected = true;
                }
            }

            return isOtpAuthPinProtected;
        }
        #endregion

        public static bool IsOtpAuthPinProtectionConfigured()
        {
            using LogContext logContext = new(MfaSecurID.GetLogger(), typeof(MfaAuthenticator));

            // A new SecureStorage is created on each call, so configuration state lives in storage
            // and not in this class.
            SecureStorage securityManager = new(new LoggerFactory(() => { return MfaSecurID.GetLogger(); }));

            return securityManager.IsPinProtectionConfigured();
        }

        /// <summary>
        /// Validates that the <paramref name="pin"/> used for OTPAuth PIN protection meets the PIN requirements. <br/>
        /// If the <paramref name="pin"/> is null, <seealso cref="ArgumentNullException"/> will be thrown. <br/>
        /// If the <paramref name="pin"/> length requirements are not met, <see cref="OtpAuthPinProtectionInvalidPinException"/> will be thrown.
        /// </summary>
        /// <param name="pin"></param>
        private static void ValidateOtpAuthPinProtectionPinRequirements(string pin)
        {
            using LogContext logContext = new(MfaSecurID.GetLogger(), typeof(MfaAuthenticator));

            if (pin is null)
            {
                throw new ArgumentNullException(nameof(pin));
            }

            // Validate pin length requirements
            if (pin.Length < OtpAuthPinProtectionPinMinLength || pin.Length > OtpAuthPinProtectionPinMaxLength)
            {
                logContext.LogError("The OtpAuthPinProtection pin does not meet the requirements. " +
                                            $"The pin length must be between {OtpAuthPinProtectionPinMinLength} and {OtpAuthPinProtectionPinMaxLength}.");
                throw new OtpAuthPinProtectionInvalidPinException();
            }
        }

        /// <summary>
        /// Adds configuration data needed for OTPAuth PIN protection.
        /// <param name="pin"> Custom PIN used for OTPAuth PIN protection.</param>
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="OtpAuthPinProtectionInvalidPinException"></exception>
        /// <exception cref="OtpAuthPinProtectionSecureStorageException"></exception>
        public static void AddOtpAuthPinProtection(string pin)
        {
            using LogContext logContext = new(MfaSecurID.GetLogger(), typeof(MfaAuthenticator));

            // Null is rejected before the length check and before any storage object is created.
            if (pin is null)
            {
                throw new ArgumentNullException(nameof(pin));
            }

            // Throws if requirements not met
            ValidateOtpAuthPinProtectionPinRequirements(pin);

            SecureStorage securityManager = new(new LoggerFactory(() => { return MfaSecurID.GetLogger(); }));
            securityManager.ConfigureProtectionPin(pin);
        }

        /// <summary>
        /// Removes configuration data needed for OTPAuth PIN protection and deletes all OTPAuth PIN protection profile resources.
        /// <param name="pin"> Custom PIN used to unlock configuration data.</param>
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="OtpAuthPinProtectionNotConfiguredException"/>
        /// <exception cref="OtpAuthPinProtectionInvalidPinException"></exception>
        /// <exception cref="OtpAuthPinProtectionSecureStorageException"></exception>
        public static void RemoveOtpAuthPinProtection(string pin)
        {
            using LogContext logContext = new(MfaSecurID.GetLogger(), typeof(MfaAuthenticator));

            // The configuration check comes first, so an unconfigured device reports NotConfigured
            // whatever PIN is supplied.
            if (!MfaAuthenticator.IsOtpAuthPinProtectionConfigured())
            {
                throw new OtpAuthPinProtectionNotConfiguredException();
            }

            // A null or empty PIN is allowed only when no cached MfaAuthenticator policy has
            // PinRequired set. If any authenticator requires a PIN, an empty string also throws
            // ArgumentNullException. Otherwise the null or empty value is passed on to
            // RemoveProtectionPin.
            if (pin is null || pin.Length == 0)
            {
                bool pinIsRequired = false;

                // This scans the cached policies of every registered MfaAuthenticator, so no
                // network call is made. It stops at the first one that requires a PIN.
                foreach (MfaAuthenticator authenticator in MfaSecurID.GetInstance().GetAuthenticators<MfaAuthenticator>())
                {
                    AuthenticatorPinPolicy pinPolicy = authenticator.GetCachedAuthenticatorPolicy<AuthenticatorPinPolicy>();
                    if (pinPolicy != null && pinPolicy.PinRequired == true)
                    {
                        pinIsRequired = true;
                        break;
                    }
                }

                if (pinIsRequired)
                {
                    throw new ArgumentNullException(nameof(pin));
                }
            }
            SecureStorage securityManager = new(new LoggerFactory(() => { return MfaSecurID.GetLogger(); }));
            securityManager.RemoveProtectionPin(pin);
        }

        /// <summary>
        /// Updates the PIN used for OtpAuth PIN Protection
        /// </summary>
        /// <param name="oldPin">The old PIN</param>
        /// <param name="newPin">The new PIN</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="OtpAuthPinProtectionSecureStorageException"></exception>
        /// <exception cref="OtpAuthPinProtectionInvalidPinException"></exception>
        /// <exception cref="OtpAuthPinProtectionNotConfiguredException"/>
        public static void UpdateOtpAuthPinProtectionPin(string oldPin, string newPin)
        {
            using LogContext logContext = new(MfaSecurID.GetLogger(), typeof(MfaAuthenticator));

            // This is checked before the argument null checks, so with no PIN configured the
            // caller gets NotConfigured even for null arguments.
            if (!MfaAuthenticator.IsOtpAuthPinProtectionConfigured())
            {
                throw new OtpAuthPinProtectionNotConfiguredException();
            }

            if (oldPin is null)
            {
                throw new ArgumentNullException(nameof(oldPin));
            }

            if (newPin is null)
            {
                throw new ArgumentNullException(nameof(newPin));
            }

            // Throws if requirements not met
            ValidateOtpAuthPinProtectionPinRequirements(newPin);

            SecureStorage securityManager = new(new LoggerFactory(() => { return MfaSecurID.GetLogger(); }));
            securityManager.ReconfigureProtectionPin(oldPin, newPin);
        }

        /// <summary>
        /// Gets a token that can be passed to StartOtpAuthFlow.
        /// </summary>
        /// <param name="pin">OTPAuth pin</param>
        /// <returns>A <see cref="OtpAuthPinProtectionToken"/> to pass to StartOtpAuthFlow</returns>
        /// <exception cref="OtpAuthPinProtectionNotConfiguredException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="OtpAuthPinProtectionInvalidPinException"></exception>
        /// <exception cref="OtpAuthPinProtectionSecureStorageException"></exception>
        public static OtpAuthPinProtectionToken GetOtpAuthPinProtectionToken(string pin)
        {
            using LogContext logContext = new(MfaSecurID.GetLogger(), typeof(MfaAuthenticator));

            // As in the other PIN operations, the configuration is checked before the argument, so
            // NotConfigured takes precedence over a null PIN.
            if (!IsOtpAuthPinProtectionConfigured())
            {
                throw new OtpAuthPinProtectionNotConfiguredException();
            }

            if (pin is null)
            {
                throw new ArgumentNullException(nameof(pin));
            }

            // Constructor can throw
            return new OtpAuthPinProtectionToken(pin);
        }
    }
}
