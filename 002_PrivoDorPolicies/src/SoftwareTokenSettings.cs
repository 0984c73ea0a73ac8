/*
 * Answers software token setting queries by reading registry values through RegistryConfig under
 * one configuration name. Most getters first read the primary pair of keys, policy then
 * preference. When that read reports the value as not configured and the instance was not built
 * with the exclusion flag, they repeat the read against the alternate fixed roots. A flag setting
 * counts as on only when the stored value equals 1. Two URL getters check a separate switch value,
 * read the URL only when the switch is 1, and then check the URL's length and form; GetCtKipURL
 * also rewrites a fallback URL into a custom scheme.
 */
using PrivoDor.Logging;
using System;
using System.Text.RegularExpressions;

namespace PrivoDor.Policies
{
    public class SoftwareTokenSettings
    {
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        /// <summary>
        /// Appended to the primary roots by RegistryConfig; the alternate roots ignore it.
        /// </summary>
        private const string ConfigName = @"Software Token Settings";

        /// <summary>
        /// Registry value names read under the configured keys; the stored names need not match the
        /// constant names, for example UserSIDName reads ActivationCode.
        /// </summary>
        private const string CtKipUrlName = @"CTKIPURL";
        private const string IsCTKIPURLConfiguredName = @"IsCTKIPURLConfigured";
        private const string UserSIDName = @"ActivationCode";
        private const string DisableDeleteTokensName = @"DisableDeleteToken";
        private const string AllowOnlyOneTokenImportName = @"OnlyOneToken";
        private const string DisableChangeTokenName = @"DisableChangeTokenName";
        private const string DisableSetSoftwareTokencodePasswordName = @"DisableSetDevicePassword";
        private const string TokenExpirationNotificationName = @"IsTokenExpirationNotification";
        private const string TokenExpirationNotificationValueName = @"TokenExpirationNotification";
        private const string IsTokenRenewalURLConfiguredName = @"IsTokenRenewalURLConfigured";
        private const string TokenRenewalURLName = @"TokenRenewalURL";

        private const string ExcludeDSTSettingsName = @"ExcludeDSTSettings";

        /// <summary>
        /// Upper bound on URL length; a longer value is treated as unusable and yields an empty
        /// string.
        /// </summary>
        private const int StringLengthMax = 1024;

        /// <summary>
        /// Defaults passed to GetPolicy. Their types choose T, so switch and flag reads are int and
        /// URL reads are string.
        /// </summary>
        private const string NotConfiguredStringValue = "";
        private const int NotConfiguredIntValue = 0;

        /// <summary>
        /// When true, each getter that has an alternate-root fallback skips it and reads only the
        /// primary keys.
        /// </summary>
        private bool IsDSTGPOSettingsExcluded = false;

        /// <summary>
        /// Leaves the exclusion flag false, so the fallback to the alternate roots stays active.
        /// </summary>
        public SoftwareTokenSettings()
        {

        }
        public SoftwareTokenSettings(bool isDSTGPOSettingsExcluded)
        {
            IsDSTGPOSettingsExcluded = isDSTGPOSettingsExcluded;
        }

        /// <summary>
        /// Returns the configured URL or an empty string. If the switch reads 1, the URL comes from
        /// the primary keys and is returned as stored, without the rewriting below. If the switch
        /// is absent everywhere, the URL is read from the alternate roots and rewritten. Any other
        /// stored switch value, such as 0, counts as configured-but-off and returns empty with no
        /// fallback.
        /// </summary>
        public string GetCtKipURL()
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "GetCtKipURL");
            try
            {
                var ctkipUrl = string.Empty;

                bool isCTKIPURLConfiguredNamePreference;
                bool isCTKIPURLConfiguredNameNotConfigured;
                // True only for a stored 1. The out flag tells an explicit 0 apart from no value
                // at all.
                bool isCTKIPURLConfiguredNameConfigured = new RegistryConfig(ConfigName, false).GetPolicy(
                    IsCTKIPURLConfiguredName,
                    NotConfiguredIntValue,
                    out isCTKIPURLConfiguredNamePreference,
                    out isCTKIPURLConfiguredNameNotConfigured) == 1;


                if (isCTKIPURLConfiguredNameConfigured)
                {
                    bool ctkipUrlNamePreference;
                    bool ctkipUrlNameNotConfigured;
                    ctkipUrl = new RegistryConfig(ConfigName, false).GetPolicy(CtKipUrlName, NotConfiguredStringValue, out ctkipUrlNamePreference, out ctkipUrlNameNotConfigured);
                    // An empty or over-length URL under an enabled switch returns empty at once;
                    // the alternate roots are not consulted.
                    if (string.IsNullOrEmpty(ctkipUrl) || ctkipUrl.Length > StringLengthMax)
                    {
                        context.LogInfo("Policy CTKIPURL not found. Returning empty string");
                        return string.Empty;
                    }

                    return ctkipUrl;
                }
                
                // Reached only when the switch read found no value in either primary key and did
                // not fail. An exception inside that read leaves the not-configured flag false,
                // which skips this fallback.
                if (!isCTKIPURLConfiguredNameConfigured && isCTKIPURLConfiguredNameNotConfigured && !IsDSTGPOSettingsExcluded)
                {
                    bool ctkipUrlNamePreference;
                    bool ctkipUrlNameNotConfigured;
                    // The alternate roots are fixed, so ConfigName has no effect on this read.
                    ctkipUrl = new RegistryConfig(ConfigName, true).GetPolicy(CtKipUrlName, NotConfiguredStringValue, out ctkipUrlNamePreference, out ctkipUrlNameNotConfigured);
                    if (string.IsNullOrEmpty(ctkipUrl) || ctkipUrl.Length > StringLengthMax)
                    {
                        context.LogInfo("Policy CTKIPURL not found in Desktop Software Token GPO's. Returning empty string");
                        ctkipUrl = string.Empty;
                    }
                    else
                    {
                        string protocol = string.Empty;
                        // https is tested first because any string containing https also contains
                        // http. These are substring tests anywhere in the URL, and a URL
                        // containing neither returns empty immediately.
                        if (ctkipUrl.Contains("https"))
                        {
                            protocol = @"\bhttps://\b";
                        }
                        else if (ctkipUrl.Contains("http"))
                        {
                            protocol = @"\bhttp://\b";
                        }
                        else
                        {
                            return string.Empty;
                        }

                        // Regex to replace the protocol in the ctkip url
                        var rep = "securidauthenticator://ctkip?scheme=https&url=";
                        // Regex.Replace returns the input unchanged when the pattern finds no
                        // match at a word boundary, so such a URL passes on unrewritten.
                        ctkipUrl = Regex.Replace(ctkipUrl, protocol, rep);
                        Uri uri;
                        // TryCreate with UriKind.Absolute accepts the custom scheme produced
                        // above; a failure clears the URL to empty.
                        if (!Uri.TryCreate(ctkipUrl, UriKind.Absolute, out uri))
                        {
                            context.LogError("URL is invalid.Returning null.");
                            ctkipUrl = string.Empty;
                        }

                        // Regex to replace the protocol in the ctkip url
                        rep = "rsaauthenticator://ctkip?scheme=https&url=";
                        // Runs the same protocol pattern on the current ctkipUrl. That value is
                        // the result of the first pass, rewritten or cleared, not the URL as read
                        // from the registry.
                        ctkipUrl = Regex.Replace(ctkipUrl, protocol, rep);
                        Uri ctkipUri;
                        if (!Uri.TryCreate(ctkipUrl, UriKind.Absolute, out ctkipUri))
                        {
                            context.LogError("URL is invalid.Returning null.");
                            ctkipUrl = string.Empty;
                        }
                    }
                }
                
                // Returns the rewritten URL, or an empty string when the switch was explicitly
                // off, the exclusion flag is set, or a check cleared it.
                return ctkipUrl;
            }
            catch (Exception exception)
            {
                // Only the stack trace is logged, not the message; failure is reported as an empty
                // string.
                context.LogError("Caught Exception " + exception.StackTrace);
                return string.Empty;
            }
        }

        /// <summary>
        /// True only when the value reads 1. The primary read decides unless it reports not
        /// configured; in that case the alternate read's result replaces it. With no value
        /// anywhere, the default 0 makes it false. An exception, such as a non-integer value
        /// failing the cast, leaves the result false.
        /// </summary>
        public bool IsDisableDeleteTokensEnabled()
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "IsDisableDeleteTokensEnabled");
            var returnValue = false;

            try
            {
                bool disableDeleteTokensPreference;
                bool disableDeleteTokensNotConfigured;
                returnValue = new RegistryConfig(ConfigName, false).GetPolicy(DisableDeleteTokensName, NotConfiguredIntValue, out disableDeleteTokensPreference, out disableDeleteTokensNotConfigured) == 1;
                // A stored 0 counts as configured and blocks the fallback; only the absence of a
                // value in both primary keys triggers it.
                if (disableDeleteTokensNotConfigured && !IsDSTGPOSettingsExcluded)
                {
                    bool disableDeleteTokensDSTPreference;
                    bool disableDeleteTokensDSTNotConfigured;
                    returnValue = new RegistryConfig(ConfigName, true).GetPolicy(DisableDeleteTokensName, NotConfiguredIntValue, out disableDeleteTokensDSTPreference, out disableDeleteTokensDSTNotConfigured) == 1;
                }
            }
            catch (Exception exception)
            {
                context.LogError("Caught Exception " + exception.StackTrace);
            }

            return returnValue;
        }

        /// <summary>
        /// Same two-stage read as IsDisableDeleteTokensEnabled, applied to the one-token setting.
        /// </summary>
        public bool IsAllowOnlyOneSoftwareCredentialGPOEnabled()
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "IsAllowOnlyOneSoftwareCredentialGPOEnabled");
            var returnValue = false;

            try
            {
                bool allowOnlyOneTokenPreference;
                bool allowOnlyOneTokenNotConfigured;
                returnValue = new RegistryConfig(ConfigName, false).GetPolicy(AllowOnlyOneTokenImportName, NotConfiguredIntValue, out allowOnlyOneTokenPreference, out allowOnlyOneTokenNotConfigured) == 1;
                if (allowOnlyOneTokenNotConfigured && !IsDSTGPOSettingsExcluded)
                {
                    bool allowOnlyOneTokenDSTPreference;
                    bool allowOnlyOneTokenDSTNotConfigured;
                    returnValue = new RegistryConfig(ConfigName, true).GetPolicy(AllowOnlyOneTokenImportName, NotConfiguredIntValue, out allowOnlyOneTokenDSTPreference, out allowOnlyOneTokenDSTNotConfigured) == 1;
                }
            }
            catch (Exception exception)
            {
                context.LogError("Caught Exception " + exception.StackTrace);
            }

            return returnValue;
        }

        /// <summary>
        /// Same two-stage read as IsDisableDeleteTokensEnabled, for the change-name setting; true
        /// means the stored value is 1.
        /// </summary>
        public bool IsSoftwareCredentialChangeFriendlyName()
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "IsSoftwareCredentialChangeFriendlyName");
            var returnValue = false;

            try
            {
                bool disableChangeTokenPreference;
                bool disableChangeTokenNotConfigured;
                returnValue = new RegistryConfig(ConfigName, false).GetPolicy(DisableChangeTokenName, NotConfiguredIntValue, out disableChangeTokenPreference, out disableChangeTokenNotConfigured) == 1;
                if (disableChangeTokenNotConfigured && !IsDSTGPOSettingsExcluded)
                {
                    bool disableChangeTokenDSTPreference;
                    bool disableChangeTokenDSTNotConfigured;
                    returnValue = new RegistryConfig(ConfigName, true).GetPolicy(DisableChangeTokenName, NotConfiguredIntValue, out disableChangeTokenDSTPreference, out disableChangeTokenDSTNotConfigured) == 1;
                }
            }
            catch (Exception exception)
            {
                context.LogError("Caught Exception " + exception.StackTrace);
            }

            return returnValue;
        }

        /// <summary>
        /// Same two-stage read, for the device password setting, with the same false result on
        /// error or absence.
        /// </summary>
        public bool IsDisableDevicePasswordSettingsEnabled()
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "IsDisableDevicePasswordSettingsEnabled");
            var returnValue = false;

            try
            {
                bool disableSetSoftwareTokencodePasswordPreference;
                bool disableSetSoftwareTokencodePasswordNotConfigured;
                returnValue = new RegistryConfig(ConfigName, false).GetPolicy(DisableSetSoftwareTokencodePasswordName, NotConfiguredIntValue, out disableSetSoftwareTokencodePasswordPreference, out disableSetSoftwareTokencodePasswordNotConfigured) == 1;
                if (disableSetSoftwareTokencodePasswordNotConfigured && !IsDSTGPOSettingsExcluded)
                {
                    bool disableSetSoftwareTokencodePasswordDSTPreference;
                    bool disableSetSoftwareTokencodePasswordDSTNotConfigured;
                    returnValue = new RegistryConfig(ConfigName, true).GetPolicy(DisableSetSoftwareTokencodePasswordName, NotConfiguredIntValue, out disableSetSoftwareTokencodePasswordDSTPreference, out disableSetSoftwareTokencodePasswordDSTNotConfigured) == 1;
                }
            }
            catch (Exception exception)
            {
                context.LogError("Caught Exception " + exception.StackTrace);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads only the primary keys and never falls back to the alternate roots, whatever the
        /// exclusion flag says; true only for a stored 1.
        /// </summary>
        public bool IsSoftwareCredentialExpirationNotificationEnabled()
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "IsSoftwareCredentialExpirationNotificationEnabled");
            var returnValue = false;
            try
            {
                bool tokenExpirationNotificationPreference;
                bool tokenExpirationNotificationNotConfigured;
                returnValue = new RegistryConfig(ConfigName, false).GetPolicy(TokenExpirationNotificationName, NotConfiguredIntValue, out tokenExpirationNotificationPreference, out tokenExpirationNotificationNotConfigured) == 1;
            }
            catch (Exception exception)
            {
                context.LogError("Caught Exception " + exception.StackTrace);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns a day count from 1 to 60, with 30 as the fallback. The count is read only when
        /// the switch value is 1, or from the alternate roots when the switch is absent from both
        /// primary keys. An explicit non-1 switch keeps 30.
        /// </summary>
        public int GetConfiguredDaysToShowExpiredNotificationForSC()
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "GetConfiguredDaysToShowExpiredNotificationForSC");
            var returnValue = 30;

            try
            {
                bool isTokenExpireNotificationPreference;
                bool isTokenExpireNotificationNotConfigured;
                bool isTokenExpireNotificationConfigured;

                isTokenExpireNotificationConfigured = new RegistryConfig(ConfigName, false).GetPolicy(TokenExpirationNotificationName, NotConfiguredIntValue, out isTokenExpireNotificationPreference, out isTokenExpireNotificationNotConfigured) == 1;

                if (isTokenExpireNotificationConfigured)
                {
                    bool tokenExpirationNotificationPreference;
                    bool tokenExpirationNotificationNotConfigured;
                    returnValue = new RegistryConfig(ConfigName, false).GetPolicy(TokenExpirationNotificationValueName, 30, out tokenExpirationNotificationPreference, out tokenExpirationNotificationNotConfigured);
                }

                if (!isTokenExpireNotificationConfigured && isTokenExpireNotificationNotConfigured && !IsDSTGPOSettingsExcluded)
                {
                    bool tokenExpirationNotificationPreference;
                    bool tokenExpirationNotificationNotConfigured;
                    returnValue = new RegistryConfig(ConfigName, true).GetPolicy(TokenExpirationNotificationValueName, 30, out tokenExpirationNotificationPreference, out tokenExpirationNotificationNotConfigured);
                }

                // Out-of-range values are replaced with 30 rather than clamped: 0 gives 30, 45
                // stays 45, and 90 gives 30.
                if (returnValue < 1)
                {
                    context.LogDebug($"Value retrieved is less than minimum permitted value of {1}. Returning default value.");
                    returnValue = 30;
                }
                else if (returnValue > 60)
                {
                    context.LogDebug($"Value retrieved is greater than maximum permitted value of {60}. Returning default value.");
                    returnValue = 30;
                }
            }
            catch (Exception exception)
            {
                // Returns 30 here, because an exception in either GetPolicy call happens before
                // returnValue is assigned, and the range check is skipped.
                context.LogError("Caught Exception " + exception.StackTrace);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns an absolute http or https URL, or an empty string. The URL is read from the
        /// primary keys when the switch is 1, or from the alternate roots when the switch is absent
        /// from both primary keys. An explicit other switch value leaves the empty start value,
        /// which then fails the URI check below.
        /// </summary>
        public string GetSoftwareCredentialRenewalURL()
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "GetSoftwareCredentialRenewalURL");
            var returnValue = string.Empty;

            try
            {
                bool isTokenRenewalURLConfiguredPreference;
                bool isTokenRenewalURLConfiguredNotConfigured;
                bool isTokenRenewalURLConfiguredConfigured = new RegistryConfig(ConfigName, false).GetPolicy(IsTokenRenewalURLConfiguredName, NotConfiguredIntValue, out isTokenRenewalURLConfiguredPreference, out isTokenRenewalURLConfiguredNotConfigured) == 1;

                if (isTokenRenewalURLConfiguredConfigured)
                {
                    bool tokenRenewalURLPreference;
                    bool tokenRenewalURLNotConfigured;
                    returnValue = new RegistryConfig(ConfigName, false).GetPolicy(TokenRenewalURLName, NotConfiguredStringValue, out tokenRenewalURLPreference, out tokenRenewalURLNotConfigured);
                }

                if (!isTokenRenewalURLConfiguredConfigured && isTokenRenewalURLConfiguredNotConfigured && !IsDSTGPOSettingsExcluded)
                {
                    bool tokenRenewalURLPreference;
                    bool tokenRenewalURLNotConfigured;
                    returnValue = new RegistryConfig(ConfigName, true).GetPolicy(TokenRenewalURLName, NotConfiguredStringValue, out tokenRenewalURLPreference, out tokenRenewalURLNotConfigured);
                }

                // RetrievePolicy substitutes the empty-string default for a missing value or on
                // error, so the value here is not null. A 1025-character URL returns empty.
                if (returnValue != null && returnValue.Length > StringLengthMax)
                {
                    context.LogError($"Value retrieved exceeds maximum length of {StringLengthMax}. Returning null.");
                    return string.Empty;
                }

                Uri uri;
                if (!(Uri.TryCreate(returnValue, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)))
                {
                    context.LogError("URL is invalid.Returning null.");
                    returnValue = string.Empty;
                }
            }
            catch (Exception exception)
            {
                context.LogError("Caught Exception " + exception.StackTrace);
            }

            return returnValue;
        }

        /// <summary>
        /// Same two-stage read for the activation code setting, using a literal 0 default equal to
        /// NotConfiguredIntValue.
        /// </summary>
        public bool IsUserSIDAsActivationCodeEnabled()
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "IsUserSIDAsActivationCodeEnabled");
            var returnValue = false;

            try
            {
                bool isUserSIDAsActivationCodePolicyPreference;
                bool isUserSIDAsActivationCodePolicyNotConfigured;
                returnValue = new RegistryConfig(ConfigName, false).GetPolicy(UserSIDName, 0, out isUserSIDAsActivationCodePolicyPreference, out isUserSIDAsActivationCodePolicyNotConfigured) == 1;

                if (isUserSIDAsActivationCodePolicyNotConfigured && !IsDSTGPOSettingsExcluded)
                {
                    bool isUserSIDAsActivationCodePolicyDSTPreference;
                    bool isUserSIDAsActivationCodePolicyDSTNotConfigured;
                    returnValue = new RegistryConfig(ConfigName, true).GetPolicy(UserSIDName, 0, out isUserSIDAsActivationCodePolicyDSTPreference, out isUserSIDAsActivationCodePolicyDSTNotConfigured) == 1;
                }
            }
            catch (Exception exception)
            {
                context.LogError("Caught Exception " + exception.StackTrace);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads only the primary keys. Unlike the other getters it has no try block, so an
        /// exception from GetPolicy, such as a failed cast of a non-integer value, reaches the
        /// caller. Registry errors are still caught inside RetrievePolicy and give false.
        /// </summary>
        public bool GetExcludeDSTSettingsPolicy()
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "GetExcludeDSTSettingsPolicy");
            bool excludeDSTSettingsPreference;
            bool excludeDSTSettingsNotConfigured;
            return new RegistryConfig(ConfigName, false).GetPolicy(ExcludeDSTSettingsName, 0, out excludeDSTSettingsPreference, out excludeDSTSettingsNotConfigured) == 1;
        }
    }
}
