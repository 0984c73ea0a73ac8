/*
 * Produces one-time passcodes for a stored authentication method and wraps each one with its
 * remaining lifetime. OtpAuthMethod works out from the parent authenticator whether a PIN
 * protection token is needed (an MFA authenticator with a PIN policy) or a password protection
 * token (a software-token authenticator with password protection configured). The caller's tokens
 * must match those needs exactly and must be valid. SecurIDLib then computes the current or next
 * code, which is returned as an Otp holding its value and seconds left.
 */
using EVREREN.SecurID.IxbeTra.device;
using EVREREN.SecurID.IxbeTra.tcgen;
using EVREREN.SecurID.IxbeTra;
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using EVREREN.SecurID.Exceptions;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID
{
    public class Otp
    {
        public string OtpValue
        {
            get;
        }

        public int TimeRemaining
        {
            get;
        }

        /// <summary>
        /// A null or empty value is rejected with ArgumentException, while the remaining time is
        /// stored without any range check.
        /// </summary>
        internal Otp(string otpValue, int timeRemaining)
        {
            if (String.IsNullOrEmpty(otpValue))
            {
                throw new ArgumentException("Argument cannot be null or empty", nameof(otpValue));
            }

            OtpValue = otpValue;
            TimeRemaining = timeRemaining;
        }
    }
    public class OtpAuthMethod : AuthMethod
    {
        /// <summary>
        /// Casts the base model, so reading this throws InvalidCastException if the model is of
        /// another type.
        /// </summary>
        private OtpAuthMethodModel OtpAuthMethodModel
        {
            get
            {
                return (OtpAuthMethodModel)AuthMethodModel;
            }
        }

        public TokenMetadata TokenMetadata
        {
            get;
        }

        public static string DeviceClassGuid
        {
            get
            {
                return DeviceInfo.DeviceClassGuid;
            }
        }

        public static string BindingId
        {
            get
            {
                return DeviceInfo.BindingId;
            }
        }
        /// <summary>
        /// The base constructor runs first with the model, and then a model without Metadata is
        /// rejected.
        /// </summary>
        internal OtpAuthMethod(OtpAuthMethodModel otpAuthMethod, ILoggerFactory loggerFactory) : base(otpAuthMethod, loggerFactory)
        {
            using (_ = new LogContext(Logger, typeof(OtpAuthMethod), ".ctor"))
            {
                if (otpAuthMethod.Metadata == null)
                {
                    throw new ArgumentException("Metadata property cannot be null", nameof(otpAuthMethod));
                }

                TokenMetadata = new TokenMetadata(otpAuthMethod.Metadata);
            }
        }

        /// <summary>
        /// Only an MFA authenticator can require a PIN, and only the first PIN policy in its list
        /// decides. With no such policy, or any other authenticator type, the result is false.
        /// </summary>
        private bool IsPinRequiredForOtp()
        {
            var pinRequired = false;
            
            if (AuthMethodModel.AuthenticatorModel is MfaAuthenticatorModel mfaAuthenticatorModel)
            {
                foreach (var autheticatorPolicy in mfaAuthenticatorModel.AuthenticatorPolicies)
                {
                    if (autheticatorPolicy is AuthenticatorPinPolicyModel authenticatorPinPolicyModel)
                    {
                        pinRequired = authenticatorPinPolicyModel.PinRequired;
                        break;
                    }
                }
            }

            return pinRequired;
        }

        private bool IsPasswordRequiredForOtp()
        {
            var passwordRequired = false;
            // Needs an exact SoftwareTokenAuthenticatorModel; a null parent gives null from
            // ?.GetType(), which never equals the type, so the result is false.
            if (AuthMethodModel.AuthenticatorModel?.GetType() == typeof(SoftwareTokenAuthenticatorModel))
            {
                SecureStorage secureStorage = new SecureStorage(LoggerFactory);
                passwordRequired = secureStorage.IsPasswordProtectionConfigured();
            }

            return passwordRequired;
        }

        public Otp GetOtp(string securIDPin, OtpAuthPinProtectionToken pinProtectionToken, OtpAuthPasswordProtectionToken passwordProtectionToken)
        {
            using (_ = new LogContext(Logger, typeof(OtpAuthMethod), nameof(GetOtp)))
            {
                return GetOtpOrNextOtp(false, securIDPin, pinProtectionToken, passwordProtectionToken);
            }
        }

        /// <summary>
        /// Passes no PIN token, so for an authenticator whose PIN policy requires one this always
        /// throws OtpAuthPinProtectionTokenRequiredException.
        /// </summary>
        public Otp GetNextOtp(string securIDpin, OtpAuthPasswordProtectionToken passwordProtectionToken)
        {
            using (_ = new LogContext(Logger, typeof(OtpAuthMethod), nameof(GetNextOtp)))
            {
                return GetOtpOrNextOtp(true, securIDpin, null, passwordProtectionToken);
            }
        }

        private Otp GetOtpOrNextOtp(bool isNextOtp, string securIDpin, OtpAuthPinProtectionToken pinProtectionToken, OtpAuthPasswordProtectionToken passwordProtectionToken)
        {
            using (_ = new LogContext(Logger, typeof(OtpAuthMethod), nameof(GetOtpOrNextOtp)))
            {
                var pinRequired = IsPinRequiredForOtp();
                var passwordRequired = IsPasswordRequiredForOtp();
                // Each token must be present exactly when it is required. For example, an MFA
                // authenticator with PinRequired false that is given a PIN token throws
                // PinProtectionTokenNotRequired instead of ignoring it.
                if (pinRequired && pinProtectionToken == null)
                {
                    throw new OtpAuthPinProtectionTokenRequiredException();
                }
                if (!pinRequired && pinProtectionToken != null)
                {
                    throw new OtpAuthPinProtectionTokenNotRequiredException();
                }
                if (passwordRequired && passwordProtectionToken == null)
                {
                    throw new OtpAuthPasswordProtectionTokenRequiredException();
                }
                if (!passwordRequired && passwordProtectionToken != null)
                {
                    throw new OtpAuthPasswordProtectionTokenNotRequiredException();
                }

                // After the presence checks, each required protection must be configured in secure
                // storage and then its token must pass IsValid, and each failure has its own
                // exception.
                if (pinRequired)
                {
                    SecureStorage secureStorage = new SecureStorage(LoggerFactory);

                    if (!secureStorage.IsPinProtectionConfigured())
                    {
                        throw new OtpAuthPinProtectionNotConfiguredException();
                    }
                    if (!pinProtectionToken.IsValid())
                    {
                        throw new OtpAuthPinProtectionTokenInvalidException();
                    }
                }

                if (passwordRequired)
                {
                    SecureStorage secureStorage = new SecureStorage(LoggerFactory);

                    if (!secureStorage.IsPasswordProtectionConfigured())
                    {
                        throw new OtpAuthPasswordProtectionNotConfiguredException();
                    }
                    if (!passwordProtectionToken.IsValid())
                    {
                        throw new OtpAuthPasswordProtectionTokenInvalidException();
                    }
                }

                // A null or empty PIN is replaced by the UTF-8 bytes of "0000"; the using
                // declaration disposes the pinned buffer when the enclosing block ends, after the
                // library call.
                using var securIDpinByteArray = securIDpin != null && securIDpin != string.Empty ? new PinnedByteArray(Encoding.UTF8.GetBytes(securIDpin)) : new PinnedByteArray(Encoding.UTF8.GetBytes("0000"));


                IxbeTra.tcgen.Otp otp = null;
                if (isNextOtp)
                {
                    otp = SecurIDLib.GetNextOtp(OtpAuthMethodModel, securIDpinByteArray, true);
                }
                else
                {
                    otp = SecurIDLib.GetOtp(OtpAuthMethodModel, securIDpinByteArray, true);
                }

                // If the library returns an empty value, the Otp constructor throws
                // ArgumentException.
                return new Otp(otp.Value, otp.TimeRemaining);
            }
        }
    }
}
