using EVREREN.SecurID;
using System;
using System.Collections.Generic;

namespace PrivoDor.Core.Services
{
    /// <summary>
    /// The saved order of the credential tiles (StorageService).
    /// </summary>
    public interface IStorageService
    {
        string[] GetListFromDB();
        void DeleteEntryFromTheStorage(string uniqueIdOfAuth);
        void UpdateSoftwareTokenInDB(Authenticator softwareToken);
        void ReorderCredentialsAfterMigration(List<SoftwareTokenAuthenticator> listOfSoftwareCredentialsBeforeMigration, List<SoftwareTokenAuthenticator> _listOfSoftwareTokens);
        void UpdateUniqueIdInDB(string uniqueId);
        void CheckAndRemoveNonExistingKeys(List<String> listOfUniqueIdsForKeys);
    }
}
