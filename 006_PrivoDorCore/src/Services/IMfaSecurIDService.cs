using EVREREN.SecurID;
using EVREREN.SecurID.DataAccess.Legacy.DesktopToken;
using PrivoDor.Core.Models;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace PrivoDor.Core.Services
{
    /// <summary>
    /// The authenticator operations of the SDK as the view models use them (MfaSecurIDService).
    /// </summary>
    public interface IMfaSecurIDService
    {
        event EventHandler<EventArgs> HwAuthenticatorChanged;

        ILogger Logger { get; set; }
        string DeviceClassGuid { get; }
        string BindingId { get; }

        Task<MfaStatus> AddAuthenticator(AddAuthenticatorRequest request, IProgress<int> progress = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<MfaStatus> UpdateAuthenticator(Authenticator authenticator, UpdateAuthenticatorRequest request, CancellationToken cancellationToken = default(CancellationToken));
        Task<MfaStatus> DeleteAuthenticator(Authenticator authenticator, CancellationToken cancellation = default(CancellationToken));
        Authenticator[] GetAuthenticators();
        T[] GetAuthenticators<T>() where T : Authenticator;
        MfaAuthenticator GetAuthenticator(UserAccount userAccount);
        MfaAuthenticator GetAuthenticatorByUserId(string userId);
        List<Authenticator> GetListOfSoftwareTokensFromSDK(bool tokencodelistExceptRecentlyAddedToken = false);
        List<SoftwareTokenAuthenticator> GetListOfRegisteredSoftwareCredentials();
        UserSIDForActivationCodeModel CheckUserSIDImportNeedsToBePerformed();
        bool ValidateCtkipURL(string ctkipUrl);
        Task<Authenticator> UpdateFriendlyName(List<Authenticator> listOfSoftwareTokens);
        bool IsDesktopSoftwareTokenMigrationAvailableAndNeeded();
        bool IsDesktopSoftwareTokenDevicePasswordRequired();
        DesktopSoftwareTokenMigrationResult MigrateDesktopSoftwareTokens(string password = null);
        EVREREN.SecurID.Hardware.HardwareAccessibility GetHardwareAccessibility();
        bool ObtainHardwareAccess();
        bool CheckIfFidoServiceInstalled(out string version);

        bool DoesDuplicateSoftwareCredentialExists(byte[] seedBytes);
        Task<MfaStatus> AddFileProtectedAuthenticator(string filePath, SecureString password, IProgress<int> progress);
        string GetMfaStatus(MfaStatus mfaStatus, ActivateOptions activateOptions);

        void DeleteSettingInformationFromStorageLocation();
        void AddHwAuthenticator(Authenticator authenticator, bool addOnTop, CStorageLocationInfo storageLocationInfo);
        void AddCTFAuthenticator(Authenticator authenticator, bool addOnTop, CStorageLocationInfo storageLocationInfo, SecureString password);
        void AddAuthenticator(Authenticator authenticator, bool addOnTop, bool replaceExisting, CStorageLocationInfo storageLocationInfo);
    }
}
