/*
 * Refreshes the PIN policy of each MFA account the SDK holds and keeps a local database record of
 * the strictest minimum PIN length, the time of the last refresh and the PIN management state.
 * UpdateFactorPoliciesAsync drives the pass: for each account it refreshes at once, or through
 * RefreshPolicyForMFAAuth only once 24 hours have passed, then hands the cached policy to
 * UpdatePinPolicy. UpdatePinPolicy either writes a first record or merges into the existing one
 * through UpdatePolicyChangesInDB. Accounts the server reports as removed are deleted from the SDK
 * and from the stored authenticator list by DeleteEntryFromTheStorage, results go out as messenger
 * messages, and the ApplicationUpgraded field carries state between accounts of one pass.
 */
using EVREREN.SecurID;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using PrivoDor.Logging;
using PrivoDor.Storage.DataAccess.DataServices;
using PrivoDor.Storage.DataAccess.Models;
using System.Threading;
using PrivoDor.Core.Events;
using PrivoDor.Policies;

namespace PrivoDor.Core.Services
{
    public class ClientUserService : IClientUserService
    {
        private IMfaSecurIDService _mfaSecurIDService;
        private IMvxMessenger _messenger;
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        /// <summary>
        /// Local database holding the last policy record, the PIN management model and the
        /// comma-separated authenticator list; opened and initialized by the parameterless
        /// constructor.
        /// </summary>
        private readonly SecurIDAccessClientDb _ixbeTraClientID;
        /// <summary>
        /// Cached PIN policy of the account handled last; it is overwritten for every MFA account
        /// in the loop.
        /// </summary>
        private AuthenticatorPinPolicy _authenticatorPinPolicy;
        /// <summary>
        /// Set when the Fail branch writes a policy as a fallback, so later failing accounts in the
        /// same pass also write theirs; it is cleared at the end of a pass that recorded any
        /// success.
        /// </summary>
        private bool ApplicationUpgraded;

       /// <summary>
       /// Minimum age of the stored policy record before a non-forced pass refreshes an account
       /// again; e.g. a record written 25 hours ago is refreshed, one written 23 hours ago is not.
       /// </summary>
       private readonly TimeSpan RefreshPoliyTimerTimeSpan = TimeSpan.FromHours(24);

        /// <summary>
        /// Opens and initializes the local database, then builds the SDK service with the log file
        /// path of the SDK logger.
        /// </summary>
        public ClientUserService()
        {
            _ixbeTraClientID = new SecurIDAccessClientDb();
            _ixbeTraClientID.Initialize();
            string logSetting = new PrivoDorLoggerFactory().GetLoggerForSdkProcess().GetLogFilePath();
            _mfaSecurIDService = new MfaSecurIDService(logSetting);
        }


        public ClientUserService(IMvxMessenger mvxMessenger)
        {
            _messenger = mvxMessenger;
        }

        /// <summary>
        /// One pass over all SDK authenticators, in which only MfaAuthenticator entries are handled
        /// and other kinds are skipped; forceUpdatePolicy true refreshes every account whatever the
        /// stored time.
        /// </summary>
        public async Task UpdateFactorPoliciesAsync(bool forceUpdatePolicy)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "UpdateFactorPoliciesAsync"))
            {
                try
                {
                    // Resolved from the IoC container on each call, so IMvxMessenger must be
                    // registered before this runs.
                    _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                    MfaStatus resAuthenticators = MfaStatus.Fail;
                    // Read once before the loop; it decides for every account whether to refresh
                    // at once (no stored UniqueId) or to follow the 24-hour rule.
                    DbUpdatePolicyModel policyUpdate = _ixbeTraClientID.GetLastPolicyUpdate();
                    Authenticator[] authenticators = _mfaSecurIDService.GetAuthenticators();
                    List<string> userOrDeviceRemoved = new List<string>();
                    List<MfaAuthenticator> mfaAuthenticatorsRemoved = new List<MfaAuthenticator>();
                    bool isRefreshPolicySuccess = false;
                    foreach (Authenticator authenticator in authenticators)
                    {
                        if (authenticator is MfaAuthenticator mfaAuthenticator)
                        {
                            try
                            {
                                resAuthenticators = MfaStatus.Fail;
                                //User can change the polich from cloud anytime, hence refresh or update pinpolicy to UI.
                                if (forceUpdatePolicy || string.IsNullOrEmpty(policyUpdate.UniqueId))
                                {
                                    // With no stored record there is no time to measure against,
                                    // so the account is refreshed at once.
                                    resAuthenticators = await mfaAuthenticator.RefreshAuthenticatorPolicies(CancellationToken.None);
                                }
                                else
                                {
                                    // Refreshes only when the stored record is at least 24 hours
                                    // old; otherwise the Fail passed in comes back unchanged.
                                    resAuthenticators = await RefreshPolicyForMFAAuth(resAuthenticators, mfaAuthenticator);
                                }
                                // Read after the refresh, so it holds the server policy when the
                                // refresh worked and the earlier cache otherwise.
                                _authenticatorPinPolicy = mfaAuthenticator.GetCachedAuthenticatorPolicy<AuthenticatorPinPolicy>();
                                // resAuthenticators is reset for each account, so an account
                                // that skips its refresh is handled by the Failed branch.
                                switch (resAuthenticators)
                                {
                                    case MfaStatus.Success:
                                        // The record is read again instead of using policyUpdate,
                                        // because an earlier account in this pass may already have
                                        // written it.
                                        log.LogInfo("Refresh Pin policy is success for the account " + mfaAuthenticator.UserAccount.Email);
                                        //Update the pin policy details to database
                                        UpdatePinPolicy(_ixbeTraClientID.GetLastPolicyUpdate(), mfaAuthenticator, _authenticatorPinPolicy);
                                        isRefreshPolicySuccess = true;
                                        break;
                                    case MfaStatus.UserOrDeviceRemoved:
                                        log.LogInfo("User has been removed in the server " + mfaAuthenticator.UserAccount.Email);
                                        userOrDeviceRemoved.Add(mfaAuthenticator.UserAccount.Email);
                                        mfaAuthenticatorsRemoved.Add(mfaAuthenticator);
                                        // Deleted from the SDK first and then from the stored
                                        // list, so the check in DeleteEntryFromTheStorage for
                                        // remaining MFA authenticators runs after the awaited
                                        // delete.
                                        await _mfaSecurIDService.DeleteAuthenticator(mfaAuthenticator);
                                        DeleteEntryFromTheStorage(mfaAuthenticator.UniqueId);
                                        break;
                                    case MfaStatus.Fail:
                                        log.LogInfo("Refresh Pin policy is fail for the account " + mfaAuthenticator.UserAccount.Email);
                                        // A required PIN with a stored minimum of 0 means no
                                        // length was ever recorded; the policy is then written
                                        // from the cache even though the refresh did not succeed.
                                        if (_authenticatorPinPolicy.PinRequired && policyUpdate.MinPinLength == 0)
                                        {
                                            // Re-read so UpdatePinPolicy sees the current record;
                                            // policyUpdate keeps this value for the later accounts
                                            // of the pass.
                                            policyUpdate = _ixbeTraClientID.GetLastPolicyUpdate();
                                            log.LogInfo("Application got upgraded or database do not exist. Update the pinpolicy database");
                                            // Update pin policy only for the first time only. This is just a fallback
                                            UpdatePinPolicy(policyUpdate, mfaAuthenticator, _authenticatorPinPolicy);
                                            isRefreshPolicySuccess = true;
                                            ApplicationUpgraded = true;
                                        }
                                        else if (ApplicationUpgraded && policyUpdate != null)
                                        {
                                            // Reached when an earlier account in this pass took
                                            // the fallback above; this account's cached policy is
                                            // merged as well.
                                            log.LogInfo($"Application got upgraded and reading pinpolicy set for tenants {policyUpdate.MinPinLength}");
                                            UpdatePinPolicy(_ixbeTraClientID.GetLastPolicyUpdate(), mfaAuthenticator, _authenticatorPinPolicy);
                                            isRefreshPolicySuccess = true;
                                        }
                                        break;
                                }

                            }
                            catch (Exception ex)
                            {
                                // A failure of one account is logged and the loop moves on to the
                                // next.
                                log.LogInfo("Ex " + ex.StackTrace);
                            }
                        }
                    }

                    // Cleanup and the removal message happen only when at least one account was
                    // reported removed.
                    if (userOrDeviceRemoved.Count > 0)
                    {
                        //Remove Badpin and intial pin completion flags if are no auths left 
                        //User can delete auths from pin management window and this is check is required if user added new auth and not prompto add pin at a time.
                        if(_mfaSecurIDService.GetAuthenticators<MfaAuthenticator>().Length == 0)
                        {
                            log.LogInfo("There are no Mfaauthenticators, remove the Bad Pin retries count from the DB");
                            try
                            {
                                // Called with null once no MFA authenticator is left; any
                                // exception from it is ignored so the database reset below still
                                // runs.
                                MfaAuthenticator.RemoveOtpAuthPinProtection(null);
                            }
                            catch (Exception ex) { }

                            // The bad PIN count is zeroed and the policy record removed, so the
                            // next account added starts again with a first-time record.
                            DbPinManagementModel dbPinManagementModel = _ixbeTraClientID.GetDbPinManagementModel();
                            dbPinManagementModel.BadPinCount = 0;
                            _ixbeTraClientID.SetDbPinManagementModel(dbPinManagementModel);
                            DbUpdatePolicyModel lastPinPolicy = _ixbeTraClientID.GetLastPolicyUpdate();
                            if (!string.IsNullOrEmpty(lastPinPolicy.UniqueId))
                            {
                                _ixbeTraClientID.RemoveLastPolicyUpdateTime(lastPinPolicy);
                            }
                        }
                        // One message lists every removed email together with its authenticator
                        // object, in loop order.
                        var msg = new DeviceRemovedMessage(this, userOrDeviceRemoved, mfaAuthenticatorsRemoved);
                        _messenger.Publish(msg);
                    }

                    if (isRefreshPolicySuccess)
                    {
                        //If PIn management window is already open and if there is any change in the pin policy update DB trigger an event to update the changes
                        var msg = new PinManagementMessage(this);
                        // Sent when at least one account wrote its policy, by success or fallback;
                        // ApplicationUpgraded is cleared only here, so an exception before this
                        // point leaves it set for the next call.
                        _messenger.Publish(msg);
                        ApplicationUpgraded = false;
                    }
                }
                catch (Exception ex)
                {
                    // Failures outside the per-account try, such as in the cleanup or in
                    // publishing, end the pass and are only logged.
                    log.LogError("Caught exception " + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Writes a new policy record for this authenticator with the current time and its minimum
        /// PIN length; any exception is swallowed without logging.
        /// </summary>
        private void UpdatePinPolicyInDbForFirstTime(MfaAuthenticator mfaAuthenticator, AuthenticatorPinPolicy authenticatorPinPolicy)
        {
            try
            {
                DbUpdatePolicyModel policyUpdate = new DbUpdatePolicyModel();
                policyUpdate.LastPolicyUpdateTime = DateTime.Now;
                policyUpdate.UniqueId = mfaAuthenticator.UniqueId;
                policyUpdate.MinPinLength = authenticatorPinPolicy.PinMinLength;
                _ixbeTraClientID.SetLastPolicyUpdateTime(policyUpdate);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Merges into an existing record or writes the first one, chosen by whether the passed
        /// record has a UniqueId. Example: stored minimum 4 and new policy 6 sets
        /// ChangePinRequired, zeroes BadPinCount and stores 6; stored 6 and new 4 sets nothing and
        /// keeps 6.
        /// </summary>
        public void UpdatePinPolicy(DbUpdatePolicyModel policyUpdate, MfaAuthenticator mfaAuthenticator, AuthenticatorPinPolicy authenticatorPinPolicy)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "UpdatePinPolicy"))
            {
                try
                {
                    if (!string.IsNullOrEmpty(policyUpdate.UniqueId))
                    {
                        // A stored minimum of 0 is treated as unknown, so no PIN change is
                        // demanded for it.
                        if (authenticatorPinPolicy.PinMinLength > policyUpdate.MinPinLength && policyUpdate.MinPinLength != 0 )
                        {
                            log.LogInfo("Configured pin length is lower than the latest Pin length received from th CAS. Prompt for Change Pin policy");
                            DbPinManagementModel dbPinManagementModel = _ixbeTraClientID.GetDbPinManagementModel();
                            dbPinManagementModel.ChangePinRequired = true;
                            dbPinManagementModel.BadPinCount = 0;
                            _ixbeTraClientID.SetDbPinManagementModel(dbPinManagementModel);
                        }
                        UpdatePolicyChangesInDB(mfaAuthenticator, authenticatorPinPolicy, policyUpdate);
                        log.LogInfo("Policy modified with the latest pin policy");
                    }
                    else
                    {
                        // First record: the bad PIN count is zeroed before the record is written.
                        DbPinManagementModel dbPinManagementModel = _ixbeTraClientID.GetDbPinManagementModel();
                        dbPinManagementModel.BadPinCount = 0;
                        _ixbeTraClientID.SetDbPinManagementModel(dbPinManagementModel);

                        UpdatePinPolicyInDbForFirstTime(mfaAuthenticator, authenticatorPinPolicy);
                    }
                }
                catch (Exception ex)
                {
                    log.LogInfo("Exception caught during updating pin policy in database " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Builds a replacement record whose minimum PIN length only grows: the larger of the
        /// stored and new values, or the new one when the stored value is 0. E.g. stored 6 and new
        /// 4 gives 6; stored 0 and new 4 gives 4. The time is set to now, which restarts the
        /// 24-hour window, and UniqueId becomes this authenticator's even if the old record named
        /// another.
        /// </summary>
        private void UpdatePolicyChangesInDB(MfaAuthenticator mfaAuthenticator, AuthenticatorPinPolicy authenticatorPinPolicy, DbUpdatePolicyModel lastPinPolicy)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "UpdatePolicyChangesInDB"))
            {
                try
                {
                    DbUpdatePolicyModel policyUpdate = new DbUpdatePolicyModel();
                    policyUpdate.LastPolicyUpdateTime = DateTime.Now;
                    policyUpdate.UniqueId = mfaAuthenticator.UniqueId;
                    if (authenticatorPinPolicy.PinMinLength > lastPinPolicy.MinPinLength || lastPinPolicy.MinPinLength == 0)
                    {
                        policyUpdate.MinPinLength = authenticatorPinPolicy.PinMinLength;
                    }
                    else
                    {
                        policyUpdate.MinPinLength = lastPinPolicy.MinPinLength;
                    }
                    _ixbeTraClientID.SetLastPolicyUpdateTime(policyUpdate);
                }
                catch (Exception ex)
                {
                    log.LogInfo("Exception caught during updating pin policy in database " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Removes every occurrence of the id from the stored comma-separated list; removing the
        /// only entry stores an empty string. Once no MFA authenticator remains, the policy record
        /// is dropped too.
        /// </summary>
        private void DeleteEntryFromTheStorage(string uniqueIdOfAuth)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "DeleteEntryFromTheStorage"))
            {
                try
                {
                    string[] tempListOfUserIds = GetListFromDB();
                    // A missing or empty list comes back as null and is left untouched.
                    if (tempListOfUserIds != null)
                    {
                        tempListOfUserIds = tempListOfUserIds.Where(val => val != uniqueIdOfAuth).ToArray();
                        AuthenticatorsListModel authenticatorsListModel = _ixbeTraClientID.GetAuthenticatorsList();
                        authenticatorsListModel.ListOfAuthenticators = string.Join(",", tempListOfUserIds);
                        _ixbeTraClientID.SetAuthenticatorsList(authenticatorsListModel);
                    }

                    //Remove the UpdatePolicy changes only if the there are no authenticators.
                    Authenticator[] authenticators = _mfaSecurIDService.GetAuthenticators<MfaAuthenticator>();
                    if (authenticators.Length == 0)
                    {
                        DbUpdatePolicyModel lastPinPolicy = _ixbeTraClientID.GetLastPolicyUpdate();
                        if (!string.IsNullOrEmpty(lastPinPolicy.UniqueId))
                        {
                            _ixbeTraClientID.RemoveLastPolicyUpdateTime(lastPinPolicy);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.LogInfo("Exception caught during updating pin policy in database " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Splits the stored list on commas, e.g. "a,b" gives two ids; null or empty returns null
        /// rather than an empty array.
        /// </summary>
        private string[] GetListFromDB()
        {
            string listFromDB = _ixbeTraClientID.GetAuthenticatorsList().ListOfAuthenticators;
            if (string.IsNullOrEmpty(listFromDB))
            {
                return null;
            }
            return listFromDB.Split(",");
        }

        /// <summary>
        /// Returns the status passed in unless the stored record is at least 24 hours old, in which
        /// case the SDK refresh result is returned; an exception is logged and the passed status
        /// returned.
        /// </summary>
        private async Task<MfaStatus> RefreshPolicyForMFAAuth(MfaStatus resAuthenticators, MfaAuthenticator mfaAuthenticator)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), "RefreshPolicyForMFAAuth"))
            {
                try
                {
                    DbUpdatePolicyModel policyUpdate = _ixbeTraClientID.GetLastPolicyUpdate();
                    // Only a null UniqueId skips the check; the caller reaches this method only
                    // with a non-empty one.
                    if (policyUpdate.UniqueId != null)
                    {
                        DateTime lastPolicyUpdatedDateTime = policyUpdate.LastPolicyUpdateTime;
                        if (DateTime.Now - lastPolicyUpdatedDateTime >= RefreshPoliyTimerTimeSpan)
                        {
                            resAuthenticators = await mfaAuthenticator.RefreshAuthenticatorPolicies(CancellationToken.None);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.LogError("Caught exception " + ex.StackTrace);
                }
                return resAuthenticators;
            }
        }
    }
}
