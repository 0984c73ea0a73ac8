/*
 * Keeps one shared reference to a PIN-protection token from the imported library; it stays null
 * until some caller sets it.
 */
using EVREREN.SecurID;

namespace PrivoDor.Core.Singleton_Instances
{
    public sealed class SingletonMfaOtpAuthPinToken
    {
        public static SingletonMfaOtpAuthPinToken Instance { get; private set; }

        public OtpAuthPinProtectionToken OtpAuthPinProtectionToken { get; set; }

        static SingletonMfaOtpAuthPinToken()
        {
            Instance = new SingletonMfaOtpAuthPinToken();
        }

        // Private constructor to prevent instance creation
        private SingletonMfaOtpAuthPinToken()
        {
        }
    }
}
