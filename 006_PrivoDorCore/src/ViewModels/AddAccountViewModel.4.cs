/*
 * Parses the text in the registration-code box to decide whether it is an OTP registration link,
 * and runs the import of a token file, including a retry when the file is password protected.
 * CheckIfOtpRegistration sends the text by its prefix to one of three parsers: a query-string
 * parser for the two authenticator schemes, a CTF-data parser it falls back to when that query
 * holds only ctfData, and an '&'-splitting parser for http(s) or prefix-less URLs. The parsers
 * share view-model state: they write OtpSeedValue, OtpSeedSecret and _serverHostName, and set
 * flags such as IsOtpMethodRegistration, IsCtkipUrl, IsCtfData and the tooltip and error flags the
 * view binds to. File import goes from the picker through ImportSdtidFile, which checks token
 * limits and the device password before calling the MFA service. An incorrect-file-password result
 * opens a dialog whose submit command runs AddFileProtectedImportToken with the saved _filepath.
 */
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using MvvmCross.Commands;
using EVREREN.SecurID;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Spec_Helpers;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using PrivoDor.Storage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Authenticator = EVREREN.SecurID.Authenticator;

namespace PrivoDor.Core.ViewModels
{
    public partial class AddAccountViewModel : BaseViewModel<MfaAuthenticatorModel>, IDataErrorInfo, IDropTarget, IDisposable
    {
        /// <summary>
        /// Classifies RegCode and fills the OTP seed fields through one of the parsers below. It is
        /// only a dispatcher: the parsers set the result flags themselves, and any exception they
        /// let through is logged here with its stack trace and otherwise ignored, leaving the flags
        /// as far as they got.
        /// </summary>
        private void CheckIfOtpRegistration()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    // An empty box returns the page to manual entry: the name and email boxes are
                    // re-enabled and every link-related flag and error is cleared.
                    if ((string.IsNullOrEmpty(RegCode)))
                    {
                        IsOtpMethodRegistration = false;
                        IsAccountNameTextBoxEnabled = true;
                        IsEmailTextBoxEnabled = true;
                        IsCtkipUrl = false;
                        IsCtkipWithoutActCodeUrl = false;
                        IsRegCodeToolTipEnabled = false;
                        IsMultipleError = false;
                        return;
                    }

                    // Text that has none of the four prefixes and that Uri.TryCreate also rejects
                    // as an absolute URI is not treated as a registration link. Only
                    // IsOtpMethodRegistration is cleared here; tooltip and error flags keep
                    // whatever they held before.
                    if ((!RegCode.StartsWith("securidauthenticator://")) && (!RegCode.StartsWith("rsaauthenticator://")) && (!RegCode.StartsWith("http://")) && (!RegCode.StartsWith("https://")) && (!Uri.TryCreate(RegCode, UriKind.Absolute, out _)))
                    {

                        log.LogInfo("Entered URL is not a CTKIP-URL, so returning");
                        IsOtpMethodRegistration = false;
                        return;
                    }

                    if (RegCode.StartsWith("securidauthenticator://") || RegCode.StartsWith("rsaauthenticator://"))
                    {
                        CheckAndExtractCtkipUrlData(RegCode);
                        // All three flags are false after the query parser has seen a query whose
                        // only key is ctfData, because that branch clears them and returns. Its
                        // success paths set IsCtkipUrl or IsCtkipWithoutActCodeUrl, and its error
                        // paths turn the tooltip on, so those outcomes skip the CTF parse.
                        if (IsCtkipUrl == false && IsCtkipWithoutActCodeUrl == false && IsRegCodeToolTipEnabled == false)
                        {
                            CheckAndExtractCtfData();
                        }
                    }

                    else if (RegCode.StartsWith("http://") || RegCode.StartsWith("https://"))
                    {
                        CheckAndExtractCtkipUrlDataWithHttpPrefix(RegCode);
                    }
                    else
                    {
                        CheckAndExtractCtkipUrlDataWithHttpPrefix(RegCode, true);
                    }

                }
                catch (Exception ex)
                {
                    log.LogError("Caught Exception " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Website might be in the form of https://ctf.example/getCtfData?ctfData=ABCDEF
        /// </summary>
        private void CheckAndExtractCtfData()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType()))
            {
                // urlData, registrationCodeString and the 20-slot array are not read anywhere in
                // this method; s holds the query part after the first '?'.
                var urlData = new string[20];
                var s = string.Empty;
                var registrationCodeString = string.Empty;
                IsCtfData = false;

                try
                {
                    // Only the part before the first '?' is logged, so the query carrying ctfData
                    // is kept out of the log.
                    log.LogInfo("URL in process: " + RegCode.Split('?')[0]);
                    var split2 = RegCode.Split('?');
                    // Text without a '?' throws IndexOutOfRangeException on index 1. The catch
                    // below turns that into the CTF error tooltip.
                    s = RegCode.Split('?')[1];

                    if ((!split2[0].Contains("://ctf")))
                    {
                        log.LogError("Entered URL is not a CTF URL, so returning.");
                        IsMultipleError = true;
                        IsRegCodeToolTipEnabled = true;
                        RegCodeToolTipText = Resources.SoftTokenCtfErrorMessage;
                        return;
                    }

                }
                catch (Exception ex)
                {
                    log.LogError("Entered URL is not a CTF URL, so returning: Exception: " + ex.Message);
                    IsMultipleError = true;
                    IsRegCodeToolTipEnabled = true;
                    RegCodeToolTipText = Resources.SoftTokenCtfErrorMessage;
                    return;
                }

                // A non-empty query that lacks the text "ctfData" anywhere is rejected. An empty
                // query (text ending in '?') skips this check but fails the key comparison below,
                // because "".Split('=')[0] is "".
                if (!string.IsNullOrEmpty(s) && (!RegCode.Split('?')[1].Contains("ctfData")))
                {
                    log.LogError("Entered URL is not a CTF URL, so returning.");
                    IsMultipleError = true;
                    IsRegCodeToolTipEnabled = true;
                    RegCodeToolTipText = Resources.SoftTokenCtfErrorMessage;
                    return;
                }

                try
                {
                    // The query must be exactly one key=value pair whose key is literally
                    // "ctfData". With "ctfData=abc&x=1" the key passes, but only a second '='
                    // makes the length check fail; "&x" stays inside the value.
                    if (!s.Split('=')[0].Equals("ctfData"))
                    {
                        log.LogError("Entered URL is not a CTF URL, so returning");
                        IsMultipleError = true;
                        IsRegCodeToolTipEnabled = true;
                        RegCodeToolTipText = Resources.SoftTokenCtfErrorMessage;
                        OtpSeedValue = string.Empty;
                        return;
                    }

                    if (s.Split('=').Length != 2)
                    {
                        log.LogError("Entered URL is not a CTF URL, so returning");
                        IsMultipleError = true;
                        IsRegCodeToolTipEnabled = true;
                        RegCodeToolTipText = Resources.SoftTokenCtfErrorMessage;
                        OtpSeedValue = string.Empty;
                        return;
                    }


                    #region Value Activation Code Extraction from RegCode
                    // The value is trimmed, so surrounding spaces are dropped, while spaces inside
                    // it are caught by the whitespace check below.
                    OtpSeedValue = s.Split('=')[1].Trim();

                    #endregion
                }
                catch (Exception ex)
                {
                    log.LogError("Entered URL is not a CTF URL, so returning: Exception: " + ex.Message);
                    IsMultipleError = true;
                    IsRegCodeToolTipEnabled = true;
                    RegCodeToolTipText = Resources.SoftTokenCtfErrorMessage;
                    OtpSeedValue = string.Empty;
                    return;
                }
                // The CTF path clears any activation code left by an earlier CTKIP parse, so only
                // OtpSeedValue carries data for this kind of registration.
                OtpSeedSecret = string.Empty;
                if (!string.IsNullOrEmpty(OtpSeedValue))
                {
                    if (OtpSeedValue.Any(char.IsWhiteSpace))
                    {
                        IsOtpMethodRegistration = false;
                        log.LogError("Entered URL is having CTF Data with Whitespace. So returning.");
                        IsMultipleError = true;
                        IsRegCodeToolTipEnabled = true;
                        RegCodeToolTipText = Resources.SoftTokenCtfErrorMessage;
                        OtpSeedValue = string.Empty;
                        return;
                    }
                    
                    // The trimmed value must be exactly 81 characters long. Any other length
                    // clears OtpSeedValue and shows the CTF error tooltip.
                    if (OtpSeedValue.Length != 81)
                    {
                        IsOtpMethodRegistration = false;
                        log.LogError("Entered URL is NOT having CTF Data with expected 81 characters. So returning.");
                        IsMultipleError = true;
                        IsRegCodeToolTipEnabled = true;
                        RegCodeToolTipText = Resources.SoftTokenCtfErrorMessage;
                        OtpSeedValue = string.Empty;
                        return;
                    }

                    // Success marks the text as an OTP registration and sets IsCtfData, which the
                    // rest of the view model can use to tell this case from a CTKIP link.
                    // IsMultipleError is not touched on this path.
                    IsOtpMethodRegistration = true;

                    log.LogInfo("Entered URL is having Valid CTF Data.");
                    IsRegCodeToolTipEnabled = false;
                    IsCtfData = true;
                }
                else
                {
                    // "ctfData=" with nothing after it ends here. It shows the tooltip but, unlike
                    // the other rejections, leaves IsMultipleError unchanged.
                    IsOtpMethodRegistration = false;
                    log.LogError("Entered URL is not a CTF URL, so returning.");
                    IsRegCodeToolTipEnabled = true;
                    RegCodeToolTipText = Resources.SoftTokenCtfErrorMessage;
                    return;
                }
            }
        }

        private void CheckAndExtractCtkipUrlData(string regCode)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType()))
            {
                // The caller never passes an empty string, but if one arrives the name and email
                // boxes are re-enabled and all other state is left as it was.
                if (string.IsNullOrEmpty(regCode))
                {
                    IsEmailTextBoxEnabled = true;
                    IsAccountNameTextBoxEnabled = true;
                    return;
                }

                // Only the text before '?' is logged, keeping the activation code out of the log.
                log.LogInfo("URL in CTKTIP Extraction: " + regCode.Split('?')[0]);

                var isOldRevisionBarCode = false;
                // Error state is cleared first so that a previous rejection doesn't linger once
                // the text becomes valid; each failure below sets it again.
                IsMultipleError = false;
                IsRegCodeToolTipEnabled = false;
                RegCodeToolTipText = string.Empty;

                var dictionary = new Dictionary<string, string>();

                var urlData = new string[20];

                IsCtkipUrl = false;

                var scheme = string.Empty;
                var url = string.Empty;

                try
                {
                    // Text without a '?' throws on index 1 and is reported as an invalid CTKIP
                    // URL. Anything after a second '?' is dropped.
                    urlData = regCode.Split('?')[1].Split('&');
                }
                catch (Exception ex)
                {
                    log.LogError("Entered URL is not a CTKIP-URL, so returning: Exception: " + ex.Message);
                    IsRegCodeToolTipEnabled = true;
                    IsMultipleError = true;
                    RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                    return;
                }

                // string.Split always returns at least one element, so after a successful split
                // this flag is true and the final else shows the tooltip.
                if ((urlData != null) && (urlData.Length != 0))
                {
                    isOldRevisionBarCode = true;
                }

                try
                {
                    foreach (string s in urlData)
                    {
                        // An empty segment, from "&&", a trailing '&' or a query that is just "?",
                        // rejects the whole link.
                        if (string.IsNullOrEmpty(s))
                        {
                            log.LogError("Entered URL is not a CTKIP-URL, so returning.");
                            IsRegCodeToolTipEnabled = true;
                            IsMultipleError = true;
                            RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                            return;
                        }

                        // A segment without '=' throws on token[1], and a repeated key throws in
                        // Dictionary.Add; both reach the catch below as an invalid URL. Text after
                        // a second '=' is dropped, so "activationCode=a=b" stores "a".
                        var token = s.Split('=');

                        dictionary.Add(token[0], token[1]);
                    }

                    // Keys are sorted on both sides before SequenceEqual, so parameter order in
                    // the link doesn't matter, but any missing or extra key fails the match.
                    var ctkipWithCodeKeys = new[] { "scheme", "url", "activationCode" }.OrderBy(x => x).ToArray();
                    var ctkipWithoutCodeKeys = new[] { "scheme", "url" }.OrderBy(x => x).ToArray();
                    var ctfKeys = new[] { "ctfData" }.OrderBy(x => x).ToArray();
                    var linkKeys = dictionary.Keys.ToArray().OrderBy(x => x).ToArray();

                    if (!ctkipWithCodeKeys.SequenceEqual(linkKeys))
                    {
                        if (!ctkipWithoutCodeKeys.SequenceEqual(linkKeys))
                        {
                            // A query holding only ctfData is not an error here: clearing the
                            // three flags without setting the tooltip is the signal
                            // CheckIfOtpRegistration uses to run CheckAndExtractCtfData.
                            if (ctfKeys.SequenceEqual(linkKeys))
                            {
                                log.LogInfo("This URL requires CTF Data Extraction.");
                                IsCtkipWithoutActCodeUrl = false;
                                IsCtkipUrl = false;
                                IsRegCodeToolTipEnabled = false;
                                return;
                            }
                            else
                            {
                                log.LogError("Entered URL is not containing required Values like \"scheme\" or \"url\" or \"activationCode\".");
                                IsOtpMethodRegistration = false;
                                IsRegCodeToolTipEnabled = true;
                                IsMultipleError = true;
                                RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                                return;
                            }
                        }
                        else
                        {
                            // scheme+url without activationCode is accepted as a link that
                            // registers against the server without a code.
                            IsCtkipWithoutActCodeUrl = true;
                        }
                    }

                    // The secret is cleared before reading the pairs so that a link without
                    // activationCode leaves no code from an earlier parse.
                    OtpSeedSecret = string.Empty;
                    foreach (var entry in dictionary)
                    {
                        switch (entry.Key)
                        {
                            case "scheme":
                                scheme = entry.Value;
                                break;
                            case "url":
                                url = entry.Value;
                                break;
                            case "activationCode":
                                OtpSeedSecret = entry.Value.Trim();
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty(url))
                    {
                        // The host is the url value up to its first ':', so "host.example:443"
                        // gives "host.example"; a url without ':' is kept whole.
                        _serverHostName = url.Split(':')[0];
                    }
                }
                catch (Exception ex)
                {
                    log.LogError("Entered URL is not a CTKIP-URL, so returning: Exception: " + ex.Message);
                    IsRegCodeToolTipEnabled = true;
                    IsMultipleError = true;
                    RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                    return;
                }

                OtpSeedValue = scheme + "://" + url;

                if (!string.IsNullOrEmpty(OtpSeedValue) && !string.IsNullOrEmpty(scheme) && !string.IsNullOrEmpty(url))
                {
                    // With no activation code the method returns here, before the http/https
                    // check, and leaves IsCtkipUrl false.
                    if (string.IsNullOrEmpty(OtpSeedSecret) && IsCtkipWithoutActCodeUrl)
                    {
                        IsOtpMethodRegistration = true;
                        return;
                    }

                    // The scheme value is compared case-sensitively with exactly "http" and
                    // "https"; anything else, e.g. "HTTPS", is rejected.
                    if ((scheme != "http") && (scheme != "https"))
                    {
                        log.LogError("Entered URL is not containing valid Scheme value like \"http\" or \"https\".");
                        IsOtpMethodRegistration = false;
                        IsRegCodeToolTipEnabled = true;
                        IsMultipleError = true;
                        RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                        return;
                    }

                    IsOtpMethodRegistration = true;
                    IsCtkipUrl = true;
                }
                else
                {

                    // Reached when scheme or url is empty, for example "scheme=&url=host".
                    IsOtpMethodRegistration = false;
                    if (isOldRevisionBarCode)
                    {
                        IsRegCodeToolTipEnabled = true;
                        IsMultipleError = true;
                        log.LogError("Entered URL is not Valid CTKIP-URL.");
                        RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                    }
                }

                log.LogInfo("URL At the End of  CTKTIP Extraction: " + regCode.Split('?')[0]);
            }
        }

        private void CheckAndExtractCtkipUrlDataWithHttpPrefix(string regCode, bool IsWithoutPrefix = false)
        {
            using (var log = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    // Registration is cleared first so every early return below leaves it false;
                    // only the two accepted shapes set it back to true.
                    IsOtpMethodRegistration = false;
                    if (string.IsNullOrEmpty(regCode))
                    {
                        IsEmailTextBoxEnabled = true;
                        IsAccountNameTextBoxEnabled = true;
                        return;
                    }

                    // Only the text before the first '&' is logged, so in the two-part form the
                    // activationCode pair is not written.
                    log.LogInfo("URL in CTKIP Extraction: " + regCode.Split('&')[0]);

                    IsMultipleError = false;
                    IsRegCodeToolTipEnabled = false;
                    RegCodeToolTipText = string.Empty;

                    var dictionary = new Dictionary<string, string>();

                    var urlData = new string[20];

                    IsCtkipUrl = false;

                    var scheme = string.Empty;
                    var url = string.Empty;

                    try
                    {
                        urlData = regCode.Split('&');
                    }
                    catch (Exception ex)
                    {
                        log.LogError("Entered URL is not a CTKIP-URL, so returning: Exception: " + ex.Message);
                        IsRegCodeToolTipEnabled = true;
                        IsMultipleError = true;
                        RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                        return;
                    }
                    if ((urlData == null))
                    {
                        log.LogError("Entered URL is not a CTKIP-URL, so returning");
                        IsRegCodeToolTipEnabled = true;
                        IsMultipleError = true;
                        RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                        return;
                    }
                    #region Cases where prefix is present in Url string.
                    if ((urlData.Length == 1))
                    {
                        // A single part is taken as the server URL with no code.
                        // IsCtkipWithoutActCodeUrl is set, and IsCtkipUrl is left false by the
                        // reset above.
                        IsCtkipWithoutActCodeUrl = true;

                        if (IsWithoutPrefix == false)
                        {
                            OtpSeedValue = urlData[0];
                        }

                        else
                        {
                            OtpSeedValue = "https://" + urlData[0];

                            SingletonCtkipImportInfo.Instance.IsSchemaProgrammaticallyAppended = true;
                            SingletonCtkipImportInfo.Instance.IsHttpSecureProtocolRequestCompleted = false;
                            SingletonCtkipImportInfo.Instance.UrlValueWithoutSchemaPrefixed = urlData[0];

                        }

                        OtpSeedSecret = string.Empty;
                        IsOtpMethodRegistration = true;

                        try
                        {
                            if (IsWithoutPrefix == false)
                            {
                                _serverHostName = urlData[0].Split("://")[1].Split(':')[0];
                            }

                            else
                            {
                                _serverHostName = urlData[0].Split(':')[0];
                            }
                        }
                        catch (Exception)
                        {
                        }
                        return;
                    }
                    #endregion
                    else if ((urlData.Length == 2))
                    {
                        // The second part must split into exactly two pieces on '=', so an
                        // activation code that itself contains '=' is rejected.
                        var token = urlData[1].Split('=');

                        if (token == null || token.Length != 2)
                        {
                            log.LogError("Entered URL is not a CTKIP-URL, so returning");
                            IsRegCodeToolTipEnabled = true;
                            IsMultipleError = true;
                            RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                            return;
                        }

                        //check key
                        if (!string.IsNullOrEmpty(token[0]) && token[0] == "activationCode")
                        {
                            if (IsWithoutPrefix == false)
                            {
                                OtpSeedValue = urlData[0];
                            }

                            else
                            {
                                OtpSeedValue = "https://" + urlData[0];

                                SingletonCtkipImportInfo.Instance.IsSchemaProgrammaticallyAppended = true;
                                SingletonCtkipImportInfo.Instance.IsHttpSecureProtocolRequestCompleted = false;
                                SingletonCtkipImportInfo.Instance.UrlValueWithoutSchemaPrefixed = urlData[0];

                            }

                            // The code is trimmed before it is stored; the server URL in
                            // OtpSeedValue comes from the first part only.
                            OtpSeedSecret = token[1].Trim();
                            IsOtpMethodRegistration = true;
                            IsCtkipUrl = true;
                        }
                        else
                        {
                            log.LogError("Entered URL is not a CTKIP-URL, so returning");
                            IsRegCodeToolTipEnabled = true;
                            IsMultipleError = true;
                            RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                            return;
                        }

                        try
                        {
                            if (IsWithoutPrefix == false)
                            {
                                _serverHostName = urlData[0].Split("://")[1].Split(':')[0];
                            }

                            else
                            {
                                _serverHostName = urlData[0].Split(':')[0];
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    else
                    {
                        // Three or more '&'-separated parts are rejected as an invalid CTKIP URL.
                        log.LogError("Entered URL is not a CTKIP-URL, so returning.");
                        IsRegCodeToolTipEnabled = true;
                        IsMultipleError = true;
                        RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                        return;
                    }

                    log.LogInfo("URL At the End of  CTKTIP Extraction: " + regCode.Split('&')[0]);
                }
                catch (Exception ex)
                {
                    // Any exception not handled above is reported with the same invalid-URL
                    // tooltip, leaving IsOtpMethodRegistration false unless it was already set
                    // true before the throw.
                    log.LogError("Entered URL is not a CTKIP-URL, so returning: Exception: " + ex.Message);
                    IsRegCodeToolTipEnabled = true;
                    IsMultipleError = true;
                    RegCodeToolTipText = Resources.SoftTokenCtKipInvalidURL;
                    return;
                }
            }
        }

        /// <summary>
        /// Deletes the sdtid file, ignoring any failure.
        /// </summary>
        /// <param name="filepath"></param>
        private static void DeleteSDTIDFile(string filepath)
        {
            try
            {
                File.Delete(filepath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Navigates to the authenticators list view model and passes on the given parameter. The
        /// caller below uses it after a successful protected-file import with SetSelectedItem set.
        /// </summary>
        private async Task ShowDialog(DialogNavigateParameter dialogNavigateParameter)
        {
            await NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dialogNavigateParameter);
        }

        /// <summary>
        /// Shows the file-path error only for a path that is set but doesn't exist on disk. Both
        /// error flags are cleared first, so an empty path or an existing file leaves no error
        /// shown.
        /// </summary>
        private void ValidateImportFilePath()
        {
            using (new PrivoDorLogContext(_logger, GetType()))
            {
                IsStMultipleError = false;
                IsImportFilePathErrorToolTipEnabled = false;

                if (string.IsNullOrEmpty(ImportFilePath))
                {
                    return;
                }

                if (!File.Exists(ImportFilePath))
                {
                    IsStMultipleError = true;
                    IsImportFilePathErrorToolTipEnabled = true;
                }
            }
        }

        /// <summary>
        /// Opens file picker for Sdtid files
        /// </summary>
        private void OpenFilePickerForSdtidFiles()
        {
            using (new PrivoDorLogContext(_logger, GetType()))
            {
                // Shows a single-select dialog filtered to *.sdtid. Cancelling changes nothing,
                // and an exception from the dialog is swallowed with no state changed.
                var openFileDialog = new OpenFileDialog();
                try
                {
                    openFileDialog.Multiselect = false;
                    openFileDialog.Filter = "Token Import Files (*.sdtid)|*.sdtid";
                    var result = openFileDialog.ShowDialog();
                    if (result == true)
                    {
                        // On a chosen file the path and its display name are stored, and drag-drop
                        // and the choose button are turned off so only one file is queued at a
                        // time.
                        ImportFilePath = openFileDialog.FileName;
                        DisplayFileName = Path.GetFileName(ImportFilePath);
                        IsFileSelectedForImport = true;
                        EnableDragDropFiles = false;
                        IsChooseFileBtnEnabled = false;
                    }
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    openFileDialog = null;
                }
            }
        }

        /// <summary>
        /// Imports the sdtid file.
        /// </summary>
        private async Task ImportSdtidFile()
        {
            // Imports the file at ImportFilePath in stages, each of which can stop the flow: the
            // one-token rule, the token-count limit and the device password. Only then is the
            // service called.
            using var log = new PrivoDorLogContext(_logger, GetType());
            var listOfSoftwareTokens = MfaSecurIDService.GetListOfSoftwareTokensFromSDK();

            // A true result means the import is blocked and the warning dialog is already open;
            // the flag records that this attempt came from browsing.
            if (IsAppAllowedToImportSingleAMCredential(listOfSoftwareTokens))
            {
                _isImportFromBrowse = true;
                return;
            }

            // With 25 or more tokens already present, the page is restored to its editable state
            // with the limit message, and the main window is re-enabled through the published
            // message.
            if (listOfSoftwareTokens.Count >= 25)
            {
                ProgressProvider.Report(0);
                IsFilePathTextBoxEnabled = true;
                RegCode = _registrationCodeEnteredByUser;
                IsStImportSpinnerVisible = false;
                IsError = true;
                EnableorDisableAddAccountPage(true);
                _isUserAcceptforOverwriteSoftwareToken = false;
                Result = Resources.SoftTokenMaxRegLimitReachedErrorMessage;

                log.LogError("Maximum MFA credential are added to the SecurID Authentiator.");

                var controlMainWindowMessageFlag = new ControlMainWindowMessage(this, true);

                _messenger.Publish(controlMainWindowMessageFlag);

                return;
            }

            // When the stored OTP data is password protected and no device-password token is held
            // yet, the password dialog is shown and this import stops; it does not continue by
            // itself here.
            if (EVREREN.SecurID.SoftwareTokenAuthenticator.IsOtpAuthPasswordProtected())
            {
                if (SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                {
                    ShowDevicePasswordDialog(DevicePasswordConfigState.ImportSoftThroughFile);
                    return;
                }
            }


            // Fail is the default so that an exception before the service returns still reaches
            // the status handler at the end as a failure.
            MfaStatus mfaStatus = MfaStatus.Fail;
            IsError = false;
            IsCtkipUrlError = false;
            IsStMultipleError = false;
            Result = string.Empty;
            IsStImportSpinnerVisible = true;
            var previousStateOfAddAccountSubmitBtn = false;

            // The message is published with false before the service call and with true after it,
            // on the success, exception and limit paths.
            var controlMainWindowMessageFlagPublish = new ControlMainWindowMessage(this, false);

            _messenger.Publish(controlMainWindowMessageFlagPublish);
            try
            {
                await Task.Delay(500);
                var serverUrl = string.Empty;

                // The path is copied to _filepath because the password-retry dialog uses it after
                // ImportFilePath might have changed.
                _filepath = ImportFilePath;
                // A file-sourced specification gets an empty server URL; the file path is what
                // identifies the token.
                var authenticator = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(OtpSeedSource.File, ImportFilePath, serverUrl).OtpAuthMethodSpecification;
                var request = new AddAuthenticatorRequest(new List<AuthMethodSpecification> { authenticator }.ToArray());

                IsEmailTextBoxEnabled = false;
                IsAccountNameTextBoxEnabled = false;
                IsRegCodeTextBoxEnabled = false;
                // The submit button's state is saved before it is disabled and put back
                // afterwards. If an exception occurs before this point, the catch restores the
                // initial false.
                previousStateOfAddAccountSubmitBtn = IsSubmitBtnEnabled;
                IsSubmitBtnEnabled = false;
                IsFilePathTextBoxEnabled = false;
                mfaStatus = await MfaSecurIDService.AddAuthenticator(request, ProgressProvider);

                var controlMainWindowMessageFlagPublish01 = new ControlMainWindowMessage(this, true);

                _messenger.Publish(controlMainWindowMessageFlagPublish01);

                EnableorDisableAddAccountPage(true);
                IsSubmitBtnEnabled = previousStateOfAddAccountSubmitBtn;
                IsFilePathTextBoxEnabled = true;
                RegCode = _registrationCodeEnteredByUser;
                IsStImportSpinnerVisible = false;

                // A wrong file password opens the password dialog and returns without calling
                // ImportTokenFromFileStatus. Its submit command leads to
                // AddFileProtectedImportToken with IsCtfImport false, and its cancel command hides
                // the dialog.
                if (mfaStatus == MfaStatus.SdtidPasswordIncorrect)
                {
                    IsAddAccountViewControlsEnabled = false;
                    PasswordManagementModel = new PasswordManagementModel()
                    {
                        IsEnterFileProtectedPasswordDialogVisible = true,
                        IsCtfImport = false,
                        EnterFileProtectedPasswordInstruction = string.Format(Resources.EnterStdidFilePwdPriInstruct, Path.GetFileName(_filepath)),
                        EnterFileProtectedPasswordInstruction2 = Resources.EnterStdidFilePwdSecInstruct,
                        EnterFileProtectedPasswordInstruction3 = Resources.EnterStdidFilePwdSecInstruct,
                        EnterFileProtectedPassword = StringUtils.StringToSecureString(string.Empty),
                        EnterFileProtectedPasswordSubmitButtonCommand = new MvxCommand(OnFileProtectedPasswordSubmitted),
                        CancelFileProtectedPasswordButtonCommand = new MvxCommand(OnFileProtectedPasswordCancelled),
                    };

                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Caught exception : " + ex.Message);

                var controlMainWindowMessageFlagException = new ControlMainWindowMessage(this, true);

                _messenger.Publish(controlMainWindowMessageFlagException);
                // Chained assignment sets IsMultipleError, IsFilePathTextBoxEnabled and IsError
                // all to true; the failure text replaces any earlier result.
                IsMultipleError = IsFilePathTextBoxEnabled = IsError = true;
                IsStImportSpinnerVisible = false;
                IsSubmitBtnEnabled = previousStateOfAddAccountSubmitBtn;
                Result = Resources.Add_Account_Reg_Failed;
                ProgressProvider.Report(0);
                EnableorDisableAddAccountPage(true);
            }

            // Set on every non-SdtidPasswordIncorrect outcome, including success. The displayed Result
            // decides what the user actually sees.
            IsError = true;
            IsStMultipleError = true;
            // The status handler gets the token list read before the import, so it can compare it
            // with the state after the service call.
            await ImportTokenFromFileStatus(listOfSoftwareTokens, mfaStatus);
        }

        /// <summary>
        /// Determines whether app is allowed to import single am credential.
        /// </summary>
        /// <param name="listOfSoftwareTokens">The list of software tokens.</param>
        /// <returns>
        ///   <c>true</c> if [is application allowed to import single am credential] [the specified list of software tokens]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsAppAllowedToImportSingleAMCredential(List<Authenticator> listOfSoftwareTokens)
        {
            // Returns true when the import must stop: only one software token is allowed, at least
            // one already exists, and the user has not accepted overwriting it. In that case the
            // warning dialog is opened and the page controls are locked.
            var result = false;

            if (_isOnlyOneSoftwareTokenImportAllowed && listOfSoftwareTokens.Count >= 1 && !_isUserAcceptforOverwriteSoftwareToken)
            {
                UpdateDialog(Resources.SoftTokenWarningDialogHeading, Resources.SoftTokenWarningDialogContent, Resources.OK_Btn_Text);

                IsAllowOnlySoftTokenDialogVisible = true;
                IsAddAccountViewControlsEnabled = false;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Cancelling also clears any earlier consent to overwrite, so the next import attempt asks
        /// again.
        /// </summary>
        private void OnFileProtectedPasswordCancelled()
        {
            IsAddAccountViewControlsEnabled = true;
            _isUserAcceptforOverwriteSoftwareToken = false;
            PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;
        }

        /// <summary>
        /// Controls are re-enabled before the empty check, but an empty password returns with the
        /// dialog still visible. Otherwise IsCtfImport decides whether the CTF path (started
        /// without awaiting) or the file path gets the password. Any exception is swallowed.
        /// </summary>
        private void OnFileProtectedPasswordSubmitted()
        {
            try
            {
                IsAddAccountViewControlsEnabled = true;
                var fileProtectedPassword = PasswordManagementModel.EnterFileProtectedPassword;

                if (string.IsNullOrEmpty(StringUtils.SecureStringToString(fileProtectedPassword)))
                {
                    return;
                }

                PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;
                if (PasswordManagementModel.IsCtfImport)
                {
                    _ = AddCtfToken();
                }
                else
                {
                    AddFileProtectedImportToken(fileProtectedPassword);
                }
            }
            catch (Exception)
            {
                // Do not process File Password Submitted
            }
        }

        /// <summary>
        /// Add a File Protected Import Token
        /// </summary>
        /// <param name="fileProtectedPassword"></param>
        private void AddFileProtectedImportToken(SecureString fileProtectedPassword)
        {
            // Retries the protected-file import with the user's password. The service runs on a
            // thread-pool task, and all UI state is changed in a Dispatcher.BeginInvoke callback
            // because view-model properties bound to the view are set there.
            using var log = new PrivoDorLogContext(_logger, GetType());
            try
            {
                IsStImportSpinnerVisible = true;

                var controlMainWindowMessageFlag = new ControlMainWindowMessage(this, false);

                _messenger.Publish(controlMainWindowMessageFlag);
                
                // The Task.Run result is not awaited, so this method returns at once and the outer
                // catch covers only the setup before this point.
                Task.Run(async () =>
                {
                    var mfaStatus = await MfaSecurIDService.AddFileProtectedAuthenticator(_filepath,
                        fileProtectedPassword, ProgressProvider);

                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        IsAddAccountViewControlsEnabled = true;
                        IsFilePathTextBoxEnabled = true;
                        IsSubmitBtnEnabled = true;
                        RegCode = _registrationCodeEnteredByUser;
                        IsStImportSpinnerVisible = IsAccountNameTextBoxEnabled = false;
                        IsEmailTextBoxEnabled = false;
                        // IsError is set on both outcomes; the Result text decides whether success
                        // or a failure message is shown.
                        IsError = true;
                        PasswordManagementModel.IsEnterFileProtectedPasswordDialogVisible = false;
                        _messenger.Publish(new ControlMainWindowMessage(this, true));

                        // The service status is turned into a display string, and success is
                        // detected by comparing that string with the Success resource.
                        var result = MfaSecurIDService.GetMfaStatus(mfaStatus, ActivateOptions.ActivationCode);

                        if (string.Equals(result, Resources.Success))
                        {
                            this.Result = result;
                            EnableorDisableAddAccountPage(false);
                            // On success the page is disabled and the app navigates to the
                            // authenticators list with the new item selected; the navigation task
                            // is not awaited.
                            ShowDialog(new DialogNavigateParameter
                            {
                                SetSelectedItem = true
                            });
                        }
                        else
                        {
                            // On failure the progress bar is reset to 0 and the page stays
                            // editable with the error text shown.
                            ProgressProvider.Report(0);
                            this.Result = result;
                            EnableorDisableAddAccountPage(true);
                        }

                    }));
                });

            }
            catch (Exception ex)
            {
                log.LogError("Caught Exception "+ex.StackTrace);
            }
        }
    }
}
