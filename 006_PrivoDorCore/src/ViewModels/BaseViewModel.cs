using System;
using System.Linq;
using PrivoDor.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using EVREREN.SecurID;
using System.Data;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Windows.Controls;
using PrivoDor.Core.Services;
using System.Diagnostics;
using System.Runtime.InteropServices;
using PrivoDor.Core.Lang;
using System.IO;
using PrivoDor.Storage;
using PrivoDor.Storage.DataAccess.DataServices;
using System.Collections.Generic;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using PrivoDor.Core.Events;
using PrivoDor.Logging;

namespace PrivoDor.Core.ViewModels
{
    /// <summary>
    /// This is a Wrapper around MvxViewModel to allow for creating ViewModel classes without a parameter.
    /// Basically this class just extends MvxViewModel so that both instanciations of a class deriving from
    /// BaseViewModel has the ability to inherit core properties like MvxNavigationService etc... and or when
    /// needed.
    /// </summary>
    public abstract class BaseViewModel : MvxViewModel
    {
        protected IMvxNavigationService NavigationService { get; }
        protected IMfaSecurIDService MfaSecurIDService { get; }

        /// <summary>
        /// IMvxMessenger object used for sending and receiving messages across View Models.
        /// </summary>
        ///
        protected IMvxMessenger mvxMessenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

        public BaseViewModel(IMvxNavigationService mvxNavigationService, IMfaSecurIDService mfaSecurIDService)
        {
            NavigationService = mvxNavigationService;
            MfaSecurIDService = mfaSecurIDService;
        }

        /// <summary>
        /// Opens the link which is clicked by the user in a default browser based on the operating system.
        /// </summary>
        /// <param name="link"></param>
        protected void OpenLinkWithDefaultBrowser(string link)
        {
            try
            {
                // Only absolute http and https links are opened. Any other scheme, or an
                // unparseable string, is ignored without error.
                if (Uri.TryCreate(link, UriKind.Absolute, out Uri uri) && (
                        uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps
                    ))
                {
                    // On .NET 6, Process.Start(string) does not use the shell by default, so a URL
                    // can throw. The catch below retries with UseShellExecute on Windows.
                    Process.Start(link);
                }
            }
            catch
            {
                //Windows OS
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    if (Uri.TryCreate(link, UriKind.Absolute, out Uri uri) && (
                        uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps
                    ))
                    {
                        Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
                    }
                }
                else
                {
                    // On other platforms the original exception propagates to the caller.
                    throw;
                }
            }
        }
        /// <summary>
        /// Send message to enable or disable display affinity
        /// </summary>
        public void SendMessageToEnableOrDisableDisplayAffinity(bool isScreenShareEnable)
        {
            // Subscribers to SetWindowDisplayAffinityMessage apply the setting to the window. Here
            // true means screen sharing is enabled.
            var setWindowDisplayAffinityMessage = new SetWindowDisplayAffinityMessage(this, isScreenShareEnable);
            mvxMessenger.Publish(setWindowDisplayAffinityMessage);
        }


        /// <summary>
        /// Enables or disable current page screenshare
        /// </summary>
        public void EnableOrDisableCurrentPagescreenshare(bool enableScreenShareByDefault)
        {
            if (enableScreenShareByDefault)
            {
                // True forces capture to be allowed regardless of the shared flag.
                SendMessageToEnableOrDisableDisplayAffinity(true);
                return;
            }
            //Once view has appeared  check if the flag is still enabled, if yes send a sign to the other
            //subscription for enabling WDA for the current just loaded viewmodel.
            if (SingletonEnableOrDisableWindowDisplayAffinity.Instance.IsDisplayAffinityNeedsToBeEnabled)
            {
                SendMessageToEnableOrDisableDisplayAffinity(true);
            }
            else
            {
                SendMessageToEnableOrDisableDisplayAffinity(false);
            }
        }
    }

    public abstract class BaseViewModel<TParameter> : MvxViewModel<TParameter>
    {
        protected SecurIDAccessClientDb _ixbeTraClientID;
        protected IMvxNavigationService NavigationService { get; }
        protected IMfaSecurIDService MfaSecurIDService { get; }
        protected IStorageService _storageService;

        /// <summary>
        /// Creates a logger object.
        /// </summary>
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        /// <summary>
        /// IMvxMessenger object used for sending and receiving messages across View Models.
        /// </summary>
        protected IMvxMessenger fm = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        /// <summary>
        /// With this overload the storage service stays null.
        /// </summary>
        public BaseViewModel(IMvxNavigationService mvxNavigationService, IMfaSecurIDService mfaSecurIDService)
        {
            NavigationService = mvxNavigationService;
            MfaSecurIDService = mfaSecurIDService;
        }

        public BaseViewModel(IMvxNavigationService mvxNavigationService, IMfaSecurIDService mfaSecurIDService, IStorageService storageService)
        {
            NavigationService = mvxNavigationService;
            MfaSecurIDService = mfaSecurIDService;
            _storageService = storageService;
        }

        /// <summary>
        /// Opens the link which is clicked by the user in a default browser based on the operating system.
        /// </summary>
        /// <param name="link"></param>
        protected void OpenLinkWithDefaultBrowser(string link)
        {
            try
            {
                // This is the same http/https filter and shell-execute retry as in the non-generic
                // base.
                if (Uri.TryCreate(link, UriKind.Absolute, out Uri uri) && (
                        uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps
                    ))
                {
                    Process.Start(link);
                }
            }
            catch
            {
                //Windows OS
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    if (Uri.TryCreate(link, UriKind.Absolute, out Uri uri) && (
                        uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps
                    ))
                    {
                        Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// 1. Updated the Storage redistribute those tiles on the service page
        /// 2. If the FriendlyName of the soft token is empty or null, set it to Serial Number i.e
        /// tokenMetadata.TokenSerialNumber
        /// </summary>
        protected async void UpdateFriendlyNameAndStorage()
        {
            try
            {
                // This returns an empty list, not null, when the service throws, so the Count
                // check is enough.
                List<SoftwareTokenAuthenticator> listOfSoftwareTokens = GetListOfRegisteredSoftwareCredentials();
                SoftwareTokenAuthenticator softToken = null;
                if (listOfSoftwareTokens.Count > 0)
                {
                    // The last registered software token is taken to be the one just added. A
                    // different ordering from the service would rename and move another token.
                    softToken = listOfSoftwareTokens[^1];
                    if (string.IsNullOrEmpty(softToken.FriendlyName))
                    {
                        string serialNo = softToken.GetAuthMethod<OtpAuthMethod>().TokenMetadata.TokenSerialNumber;
                        if (string.IsNullOrEmpty(serialNo))
                        {
                            // A token with no friendly name and no serial number gets this literal
                            // text as its name.
                            serialNo = "Serial Number";
                        }
                        UpdateFriendlyNameRequest request = new UpdateFriendlyNameRequest(serialNo);
                        await MfaSecurIDService.UpdateAuthenticator(softToken, request);
                    }

                    // The token's id is moved to the bottom of the stored order. This runs whether
                    // or not it was renamed.
                    _ixbeTraClientID = new SecurIDAccessClientDb();
                    _ixbeTraClientID.Initialize();
                    //Update Storage
                    _ixbeTraClientID.UpdateStorageToAddOnBottom(softToken.UniqueId);
                }
            }
            catch (Exception) { }
            finally
            {
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
            }
        }

        /// <summary>
        /// Enables or disable current page screenshare
        /// </summary>
        public void EnableOrDisableCurrentPagescreenshare(bool enableScreenShareByDefault)
        {
            if (enableScreenShareByDefault)
            {
                SendMessageToEnableOrDisableDisplayAffinity(true);
                return;
            }
            //Once view has appeared  check if the flag is still enabled, if yes send a sign to the other
            //subscription for enabling WDA for the current just loaded viewmodel.
            if (SingletonEnableOrDisableWindowDisplayAffinity.Instance.IsDisplayAffinityNeedsToBeEnabled)
            {
                SendMessageToEnableOrDisableDisplayAffinity(true);
            }
            else
            {
                SendMessageToEnableOrDisableDisplayAffinity(false);
            }
        }

        /// <summary>
        /// Update Storage Service with the list of migrated Soft tokens if its not present already
        /// </summary>
        /// <param name="SoftTokensMigrated"></param>
        protected void UpdateStorageWithMigratedSoftTokens(List<Tuple<string, string>> SoftTokensMigrated)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(UpdateStorageWithMigratedSoftTokens)))
            {
                try
                {
                    // Item2 of each tuple is treated as the serial number. Item1 is not used.
                    List<string> serialNumComparerStrList = new List<string>();
                    foreach (var sTokenMigrated in SoftTokensMigrated)
                    {
                        log.LogInfo("Soft Token with Serial Number :" + sTokenMigrated.Item2 + " is being added to storage.");
                        serialNumComparerStrList.Add(sTokenMigrated.Item2);
                    }
                    _ixbeTraClientID = new SecurIDAccessClientDb();
                    _ixbeTraClientID.Initialize();

                    var listOfAuthenticators = GetListOfRegisteredSoftwareCredentials();

                    foreach (var serialNumb in serialNumComparerStrList)
                    {
                        foreach (var authenticator in listOfAuthenticators)
                        {
                            // Only the first token with a matching serial is stored. Serials with
                            // no registered token are skipped without logging.
                            if (serialNumb.Equals(authenticator.GetAuthMethod<OtpAuthMethod>().TokenMetadata.TokenSerialNumber))
                            {
                                _ixbeTraClientID.UpdateStorageToAddOnBottom(authenticator.UniqueId);
                                log.LogInfo("Soft Token with Serial Number :" + serialNumb + " is added successfully to storage.");
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.LogError("Caught Exception during Update to Storage during Migration, " + e.StackTrace);
                }
                finally
                {
                    // The database field is shared by several methods, so each one disposes it and
                    // nulls it when done.
                    _ixbeTraClientID?.Dispose();
                    _ixbeTraClientID = null;
                }
            }
        }
        /// <summary>
        /// This API returns the list of registered Software Credentials
        /// </summary>
        /// <returns></returns>
        private List<SoftwareTokenAuthenticator> GetListOfRegisteredSoftwareCredentials()
        {
            List<SoftwareTokenAuthenticator> listOfSoftwareTokencodes = new List<SoftwareTokenAuthenticator>();
            try
            {
                var authenticators = MfaSecurIDService.GetAuthenticators<Authenticator>();

                foreach (Authenticator authenticator in authenticators)
                {
                    // Only software tokens are kept. Nulls and other authenticator types are
                    // skipped.
                    if (authenticator != null && authenticator is SoftwareTokenAuthenticator)
                    {
                        listOfSoftwareTokencodes.Add((SoftwareTokenAuthenticator)authenticator);
                    }
                }
            }
            catch (Exception) { }
            return listOfSoftwareTokencodes;
        }
        /// <summary>
        /// This API gets the list of SDTID files under desktop and mydocuments folder on Windows
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetSDTIDfilesFromDefaultLocation()
        {
            var desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var myDocumentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // EnumerateFiles throws if a folder is missing. The null coalescing below does not
            // guard against that.
            IEnumerable<string> desktopFiles = Directory.EnumerateFiles(desktopFolder, "*.sdtid");
            IEnumerable<string> myDocumentsFiles = Directory.EnumerateFiles(myDocumentsFolder, "*.sdtid");

            // Union drops duplicate paths, for example when Desktop and Documents resolve to the
            // same folder.
            return (desktopFiles ?? Enumerable.Empty<string>()).Union(myDocumentsFiles ?? Enumerable.Empty<string>());
        }
        /// <summary>
        /// Send message to enable or disable display affinity
        /// </summary>
        public void SendMessageToEnableOrDisableDisplayAffinity(bool isScreenShareEnable)
        {
            var setWindowDisplayAffinityMessage = new SetWindowDisplayAffinityMessage(this, isScreenShareEnable);
            fm.Publish(setWindowDisplayAffinityMessage);
        }

        /// <summary>
        /// Overwrite the software token, delete the existing software token and 
        /// delete the entry from the storage
        /// </summary>
        ///
        protected async void OverWriteSoftwareToken()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(OverWriteSoftwareToken)))
            {
                // Every token this call returns is deleted, not just one. The true argument is
                // passed to the service unchanged.
                List<Authenticator> listOfSoftwareTokencodes = MfaSecurIDService.GetListOfSoftwareTokensFromSDK(true);
                foreach (var softwareTokencode in listOfSoftwareTokencodes)
                {
                    try
                    {
                        log.LogInfo("Deleting following Software Token " + softwareTokencode.FriendlyName);
                        MfaStatus status = await MfaSecurIDService.DeleteAuthenticator(softwareTokencode);
                        if (status == MfaStatus.Success)
                        {
                            // The stored order is changed only after a successful delete. Offline
                            // and other failures leave the id in storage.
                            DeleteEntryFromTheStorage(softwareTokencode.UniqueId);
                        }
                        else if (status == MfaStatus.DeviceOffline)
                        {
                            log.LogError("Device is in offline, check your internet connection");
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one token is logged and the loop continues with the rest.
                        log.LogError("Caught Exception" + e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Delete entry from the storage, obtain the list from the storage service,
        /// delete the authenticator and update the storage service with new list
        /// </summary>
        /// <param name="uniqueIdOfAuth"></param>
        private void DeleteEntryFromTheStorage(string uniqueIdOfAuth)
        {
            try
            {
                string[] listFromDB = GetListFromDB();
                if (listFromDB != null)
                {
                    // Every occurrence of the id is removed. The rest are rewritten as a
                    // comma-joined string, for example "a,b,c" minus "b" gives "a,c".
                    listFromDB = listFromDB.Where(val => val != uniqueIdOfAuth).ToArray();
                    _ixbeTraClientID = new SecurIDAccessClientDb();
                    _ixbeTraClientID.Initialize();
                    var authenticatorModel = _ixbeTraClientID.GetAuthenticatorsList();
                    authenticatorModel.ListOfAuthenticators = string.Join(",", listFromDB);
                    _ixbeTraClientID.SetAuthenticatorsList(authenticatorModel);
                }
            }
            catch (Exception) { }
            finally
            {
                _ixbeTraClientID?.Dispose();
                _ixbeTraClientID = null;
            }
        }

        /// <summary>
        /// Get the list from Database
        /// </summary>
        /// <returns></returns>
        private string[] GetListFromDB()
        {
            _ixbeTraClientID = new SecurIDAccessClientDb();
            _ixbeTraClientID.Initialize();
            var listOfAuthenticatorsFromDb = _ixbeTraClientID.GetAuthenticatorsList().ListOfAuthenticators;
            // GetListFromDB disposes its own handle before returning. DeleteEntryFromTheStorage
            // can then open a new one on the same field.
            _ixbeTraClientID?.Dispose();
            _ixbeTraClientID = null;
            // Null or empty storage returns null, so the caller skips rewriting the list.
            if (string.IsNullOrEmpty(listOfAuthenticatorsFromDb))
            {
                return null;
            }
            return listOfAuthenticatorsFromDb.Split(",");
        }
    }
}
