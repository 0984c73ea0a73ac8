using EVREREN.SecurID;
using MvvmCross;
using PrivoDor.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace PrivoDor.Core.Services
{
    /// <summary>
    /// Kind of an authenticator imported from a token file.
    /// </summary>
    public enum AuthenticatorType
    {
        HARDWARE,
        CTF,
        SOFTWARE
    }

    /// <summary>
    /// The stored tile order the imported token is added to, read when the import finished.
    /// </summary>
    public class CStorageLocationInfo
    {
        public List<string> TileOrder { get; set; } = new List<string>();
    }

    /// <summary>
    /// Outcome of ImportAuthenticatorFromFile.
    /// </summary>
    public class AuthenticatorImportResult
    {
        public bool Succeeded { get; set; }
        public AuthenticatorManager.ReCode ResultCode { get; set; }
        public string ResultMessage { get; set; }
    }

    /// <summary>
    /// Imports the token of a .sdtid file, password-protected (CTF) or not, through the SDK and
    /// remembers of which kind each imported token is.
    /// </summary>
    public sealed class AuthenticatorManager
    {
        public enum ReCode
        {
            SUCCESS,
            USERABORTED,
            FAILED
        }

        public static AuthenticatorManager Instance { get; private set; }

        private readonly Dictionary<string, AuthenticatorType> _importedTypes = new Dictionary<string, AuthenticatorType>();

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static AuthenticatorManager()
        {
            Instance = new AuthenticatorManager();
        }

        private AuthenticatorManager()
        {
        }

        /// <summary>
        /// Imports the token of the file at path into the SDK. Returns the result (element 0) and
        /// the authenticator the SDK now holds for it (element 1, null when the import failed).
        /// A password-protected file without a password is taken as the user aborting.
        /// </summary>
        public object[] ImportAuthenticatorFromFile(string path, SecureString password, IProgress<int> progress, bool passwordProtected)
        {
            if (passwordProtected && (password == null || password.Length == 0))
            {
                return new object[] { new AuthenticatorImportResult { Succeeded = false, ResultCode = ReCode.USERABORTED }, null };
            }

            IMfaSecurIDService mfaSecurIDService = Mvx.IoCProvider.Resolve<IMfaSecurIDService>();
            HashSet<string> before = new HashSet<string>(mfaSecurIDService.GetAuthenticators().Select(a => a.UniqueId));
            MfaStatus mfaStatus = mfaSecurIDService.AddFileProtectedAuthenticator(path, password, progress).GetAwaiter().GetResult();
            string message = mfaSecurIDService.GetMfaStatus(mfaStatus, ActivateOptions.ActivationCode);
            if (mfaStatus != MfaStatus.Success)
            {
                return new object[] { new AuthenticatorImportResult { Succeeded = false, ResultCode = ReCode.FAILED, ResultMessage = message }, null };
            }

            Authenticator authenticator = mfaSecurIDService.GetAuthenticators().FirstOrDefault(a => !before.Contains(a.UniqueId));
            if (authenticator != null)
            {
                lock (_importedTypes)
                {
                    _importedTypes[authenticator.UniqueId] = authenticator is HwAuthenticator
                        ? AuthenticatorType.HARDWARE
                        : (password != null && password.Length > 0 ? AuthenticatorType.CTF : AuthenticatorType.SOFTWARE);
                }
            }
            return new object[] { new AuthenticatorImportResult { Succeeded = true, ResultCode = ReCode.SUCCESS, ResultMessage = message }, authenticator };
        }

        /// <summary>
        /// The kind of an authenticator: as recorded by its file import, else hardware or software
        /// by its class.
        /// </summary>
        public AuthenticatorType GetAuthenticatorType(Authenticator authenticator)
        {
            lock (_importedTypes)
            {
                if (_importedTypes.TryGetValue(authenticator.UniqueId, out AuthenticatorType type))
                {
                    return type;
                }
            }
            return authenticator is HwAuthenticator ? AuthenticatorType.HARDWARE : AuthenticatorType.SOFTWARE;
        }
    }

    /// <summary>
    /// Authenticator.Type as the import code reads it.
    /// </summary>
    public static class AuthenticatorTypeExtensions
    {
        extension(Authenticator authenticator)
        {
            public AuthenticatorType Type => AuthenticatorManager.Instance.GetAuthenticatorType(authenticator);
        }
    }
}
