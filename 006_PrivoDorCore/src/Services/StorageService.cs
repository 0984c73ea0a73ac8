/*
 * Keeps the order of authenticators in the client database as one comma-separated string of unique
 * IDs. Reads split that string, deletions rewrite it without the given ID, and additions go
 * through the database's add-on-top and add-on-bottom calls. After a migration only the new tail
 * of the token list is appended, and key syncing adds unseen IDs and removes stored IDs that are
 * missing from the current key set.
 */
using EVREREN.SecurID;
using PrivoDor.Logging;
using PrivoDor.Storage;
using PrivoDor.Storage.DataAccess.DataServices;
using PrivoDor.Storage.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivoDor.Core.Services
{
    public class StorageService : IStorageService
    {
        private readonly MfaSecurID _mfaSecurID;
        private readonly SecurIDAccessClientDb _ixbeTraClientID;
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        /// <summary>
        /// The logger path argument is ignored; the order is kept in the client database.
        /// </summary>
        public StorageService(string loggerFilePath)
        {
            _ixbeTraClientID = new SecurIDAccessClientDb();
            // The database is initialized once here, before any method reads or writes the list.
            _ixbeTraClientID.Initialize();
        }

        public string[] GetListFromDB()
        {
            string uniqueIds = _ixbeTraClientID.GetAuthenticatorsList().ListOfAuthenticators;

            // Null and empty stored strings both give null rather than an empty array, so the
            // callers here check for null.
            if (string.IsNullOrEmpty(uniqueIds))
                return null;

            // A stored "a,b" gives two entries, while "a,b," would add a third, empty entry.
            return uniqueIds.Split(",");
        }

        public void DeleteEntryFromTheStorage(string uniqueIdOfAuth)
        {
            try
            {
                string[] listOfEntities = GetListFromDB();
                if (listOfEntities != null)
                {
                    // Removes every copy of the ID: for "a,b,a" and ID "a" the rest is "b", and
                    // deleting the only ID stores an empty string, which then reads back as null.
                    listOfEntities = listOfEntities.Where(val => val != uniqueIdOfAuth).ToArray();
                    // Rereads the stored model so that only its list field changes before it is
                    // saved.
                    var authenticatorsListModel = _ixbeTraClientID.GetAuthenticatorsList();
                    authenticatorsListModel.ListOfAuthenticators = string.Join(",", listOfEntities);
                    _ixbeTraClientID.SetAuthenticatorsList(authenticatorsListModel);
                }
            }
            catch (Exception)
            {
            }
        }

        public void UpdateSoftwareTokenInDB(Authenticator softwareToken)
        {
                // No presence check happens in this method, unlike UpdateUniqueIdInDB.
                _ixbeTraClientID.UpdateStorageToAddOnTop(softwareToken.UniqueId);
        }

        public void ReorderCredentialsAfterMigration(List<SoftwareTokenAuthenticator> listOfSoftwareCredentialsBeforeMigration, List<SoftwareTokenAuthenticator> _listOfSoftwareTokens)
        {
            SoftwareTokenAuthenticator currentCredential = null;
            // A null before-migration list is treated as empty, so every token is appended.
            if ((listOfSoftwareCredentialsBeforeMigration == null || listOfSoftwareCredentialsBeforeMigration.Count <= 0) && _listOfSoftwareTokens.Count > 0)
            {
                // With nothing before the migration, every current token is appended to the bottom
                // in list order.
                foreach (var credential in _listOfSoftwareTokens)
                {
                    _ixbeTraClientID.UpdateStorageToAddOnBottom(credential.UniqueId);
                }

            }

           else if (_listOfSoftwareTokens.Count > 0)
            {
                // Assumes the migrated tokens sit at the end of the current list; if the count did
                // not grow, the size is zero or less and nothing is appended.
                int itreationSize = _listOfSoftwareTokens.Count - listOfSoftwareCredentialsBeforeMigration.Count;
                int count = itreationSize;
                for (int i=0; i<itreationSize;i++)
                {
                    // With 3 tokens before and 5 after, count runs 2 then 1, so indexes 3 and 4
                    // are appended in that order.
                    currentCredential = _listOfSoftwareTokens[_listOfSoftwareTokens.Count - count];
                    _ixbeTraClientID.UpdateStorageToAddOnBottom(currentCredential.UniqueId);
                    count--;
                }

            }
        }

        /// <summary>
        /// Adds the ID at the top only when the stored list lacks it; exceptions are swallowed.
        /// </summary>
        public void UpdateUniqueIdInDB(string uniqueId)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    var currentEntryFromDb = _ixbeTraClientID.GetAuthenticatorsList();
                    // A null stored list is treated as empty, so the ID is added.
                    string[] uniqueIdsFromDB = (currentEntryFromDb.ListOfAuthenticators ?? string.Empty).Split(',');
                    bool isPresent = false;
                    foreach (var uniqueIdFromDB in uniqueIdsFromDB)
                    {
                        // Matching is exact and case-sensitive, and a null stored list splits into
                        // one empty entry, so any non-empty ID is added.
                        if (uniqueIdFromDB.Equals(uniqueId))
                        {
                            isPresent = true;
                            break;
                        }
                    }

                    if (!isPresent)
                    {
                        log.LogInfo("New Fido/Onyx Key found, adding UniqueID: " + uniqueId + " to database");

                        _ixbeTraClientID.UpdateStorageToAddOnTop(uniqueId);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// For stored "a,b,c" and keys a and c, only b is removed.
        /// </summary>
        public void CheckAndRemoveNonExistingKeys(List<String> listOfUniqueIdsForKeys)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    // The IDs are read once, so deletions inside the loop don't disturb it; each
                    // deletion rereads and rewrites the list.
                    string[] authenticatorUniqueIds = GetListFromDB();
                    if (authenticatorUniqueIds != null)
                    {
                        foreach (var authenticatorUniqueId in authenticatorUniqueIds)
                        {
                            // Empty entries, such as from a trailing comma, are skipped rather
                            // than deleted.
                            if (!listOfUniqueIdsForKeys.Contains(authenticatorUniqueId) && authenticatorUniqueId.Length > 0)
                            {
                                log.LogInfo("Deleting UniqueID: " + authenticatorUniqueId + " from Data base");

                                // Remove the unique ID from authenticator unique ids list
                                DeleteEntryFromTheStorage(authenticatorUniqueId);
                            }

                        }

                    }

                }
                catch (Exception e)
                {
                    log.LogError("Caught exception " + e.StackTrace);
                }
            }

        }
    }
}
