/*
 * Reads named values from the local machine registry in two tiers and writes values into the
 * second tier. The first tier is a policies key and the second is a preferences key. The
 * constructor fixes both key paths once. They are either the configuration name appended under two
 * roots, or a separate fixed pair that ignores that name. GetPolicy reports through its out flags
 * which tier supplied the value, or that neither did and the caller's default was used.
 */
using System;
using Microsoft.Win32;
using PrivoDor.Logging;

namespace PrivoDor.Policies
{
    public class RegistryConfig
    {
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        private const string PoliciesRootKeyName = @"SOFTWARE\Policies\SecurID\SecurID Authenticator";
        private const string PreferencesRootKeyName = @"SOFTWARE\SecurID\SecurID Authenticator Preferences";

        private const string DSTPoliciesRootKeyName = @"SOFTWARE\Policies\RSA\Software Token";
        private const string DSTPreferencesRootKeyName = @"SOFTWARE\RSA\Software Tokens";

        /// <summary>
        /// Read by RetrievePolicy before _preferencesKeyName, so a value found here wins over the
        /// preferences tier.
        /// </summary>
        private string _policiesKeyName;

        private string _preferencesKeyName;

        /// <summary>
        /// configName must be non-empty even when the flag is true, although that path then does
        /// not use it. For example, configName "A" with the flag false gives the policies path
        /// PoliciesRootKeyName\A.
        /// </summary>
        public RegistryConfig(string configName, bool isDSTGPOSettingsReadingExcluded)
        {
            if (string.IsNullOrEmpty(configName))
            {
                throw new ArgumentException("Argument is null or empty", "configName");
            }

            if (isDSTGPOSettingsReadingExcluded)
            {
                _policiesKeyName = DSTPoliciesRootKeyName;
                _preferencesKeyName = DSTPreferencesRootKeyName;
            }
            else
            {
                _policiesKeyName = $@"{PoliciesRootKeyName}\{configName}";
                _preferencesKeyName = $@"{PreferencesRootKeyName}\{configName}";
            }
        }

        /// <summary>
        /// The cast runs outside RetrievePolicy's try block. A stored value whose registry type
        /// does not match T, such as a string read as int, therefore throws InvalidCastException to
        /// the caller instead of falling back to the default.
        /// </summary>
        public T GetPolicy<T>(string policyName, T defaultValue, out bool isPreference, out bool isPolicyNotConfigured)
        {
            return (T)RetrievePolicy(policyName, defaultValue, out isPreference, out isPolicyNotConfigured);
        }

        private object RetrievePolicy(string policyName, object defaultValue, out bool isPreference, out bool isPolicyNotConfigured)
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "RetrievePolicy");
            // Starts as true, so it stays true when the default is used; only a hit in the
            // policies key sets it to false.
            isPreference = true;
            isPolicyNotConfigured = false;
            object retrievedValue = null;

            try
            {
                context.LogInfo($"Get {policyName} policy.");
                // OpenSubKey returns null when the key is absent, and that is treated like a
                // missing value rather than an error.
                using (RegistryKey policiesKey = Registry.LocalMachine.OpenSubKey(_policiesKeyName))
                {
                    if (policiesKey != null)
                    {
                        retrievedValue = policiesKey.GetValue(policyName);
                    }

                    // GetValue returns null for a missing value name, so null is the signal to
                    // fall through to the preferences key.
                    if (retrievedValue == null)
                    {
                        context.LogInfo("No policy found, check for preference.");
                        using (RegistryKey preferencesKey = Registry.LocalMachine.OpenSubKey(_preferencesKeyName))
                        {
                            if (preferencesKey != null)
                            {
                                retrievedValue = preferencesKey.GetValue(policyName);
                            }

                            if (retrievedValue == null)
                            {
                                retrievedValue = defaultValue;
                                // Set only in this branch; a missing key and a missing value in
                                // both tiers both end up here.
                                isPolicyNotConfigured = true;
                                context.LogInfo($"No policy or preference was found, using default={defaultValue}.");
                            }
                            else
                            {
                                context.LogInfo($"Preference was found, preference={retrievedValue}.");
                            }
                        }
                    }
                    else
                    {
                        isPreference = false;
                        context.LogInfo("Policy was found.");
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception, for example denied access, yields the default but leaves
                // isPolicyNotConfigured false. Callers that fall back only on that flag therefore
                // do not fall back after an error.
                context.LogError($"Caught an exception: {exception}");
                retrievedValue = defaultValue;
                context.LogInfo($"Using default={defaultValue}.");
            }
            
            return retrievedValue;
        }

        /// <summary>
        /// Writes to the preferences key, never the policies key, and creates the key path if it is
        /// absent. Any failure is logged and reported as false.
        /// </summary>
        public bool SetPreference(string policyName, object value)
        {
            using var context = new PrivoDorLogContext(_logger, GetType(), "SetPreference");
            try
            {
                context.LogInfo($"Set {policyName} preference, value={value}.");
                using (RegistryKey preferencesKey = Registry.LocalMachine.CreateSubKey(_preferencesKeyName))
                {
                    // Enums are stored as their int value, which GetPolicy<int> can read back. The
                    // (int) unboxing only succeeds for enums whose underlying type is int; any
                    // other enum takes the exception path and the method returns false.
                    if (value is Enum)
                    {
                        preferencesKey.SetValue(policyName, (int)value);
                    }
                    else
                    {
                        preferencesKey.SetValue(policyName, value);
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                context.LogError($"Caught an exception: {exception}");
                return false;
            }
        }
    }
}
