/*
 * Holds a single shared instance, built once by the static constructor, whose settable properties
 * carry state about a password-protected OTP token across the app: the token object, two flags, a
 * screen point and a window height.
 */
using System.Windows;

namespace PrivoDor.Core.Singleton_Instances
{
    public sealed class SingletonAmOtpAuthPwdToken
    {
        public static SingletonAmOtpAuthPwdToken Instance { get; private set; }

        public EVREREN.SecurID.OtpAuthPasswordProtectionToken OtpAuthPwdToken { get; set; }

        public bool IsConfigInProgress { get; set; }

        public bool IsOtpAuthPwdProtected { get; set; }

        public Point PointOnTheScreen { get; set; }

        public double CurrentWindowHeight { get; set; }

        static SingletonAmOtpAuthPwdToken()
        {
            Instance = new SingletonAmOtpAuthPwdToken();
        }

        // Private constructor to prevent instance creation
        private SingletonAmOtpAuthPwdToken()
        {
        }
    }
}
