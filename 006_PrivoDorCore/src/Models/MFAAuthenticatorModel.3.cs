/*
 * Holds the bindable state and UI handlers for an authenticator: MFA and software-token credential
 * rows, and the hardware key management panels. Most setters store a value and raise
 * PropertyChanged. Several handlers set a flag false and then true so a binding sees a new change
 * each time. Info and delete popups are placed using a list item's vertical offset from a stored
 * screen origin, then requested by publishing an AuthenticatorInfoMessage through the messenger.
 * Key management moves between ChangeVisibilityOfManageAccount, GotoEditSetFidoPinPanel and
 * GoBackToManageHomeView, each rewriting flags on the shared Ds100AuthenticatorModel and
 * FidoAuthenticatorModel, and failures go to UpdateUIWhenExceptionOccured.
 */
using GongSolutions.Wpf.DragDrop;
using ModernWpf;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using EVREREN.SecurID;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.ViewModels;
using PrivoDor.Logging;
using PrivoDor.Policies;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PrivoDor.Core.Models
{
    public partial class MfaAuthenticatorModel : INotifyPropertyChanged, IDisposable
    {
        public bool IsDialogOpened
        {
            get => _isDialogOpened;
            set
            {
                _isDialogOpened = value;
                OnPropertyChanged(nameof(IsDialogOpened));
            }
        }

        public double MaxHeightOfIndividualScroll
        {
            get => _maxHeightOfIndividualScroll;
            set
            {
                _maxHeightOfIndividualScroll = value;
                OnPropertyChanged(nameof(MaxHeightOfIndividualScroll));
            }
        }

        public bool IsEnterCodeTextBoxFocusable
        {
            get => isEnterCodeTextBoxFocusable;
            set
            {
                isEnterCodeTextBoxFocusable = value;
                OnPropertyChanged(nameof(IsEnterCodeTextBoxFocusable));
            }
        }

        /// <summary>
        /// Every assignment, even of the same value, raises the change and then re-runs
        /// HandleNewCredAddedUi, so focusing or unfocusing a row recomputes its button visibility.
        /// </summary>
        public bool IsNewCredentialFocus
        {
            get => _isNewCredentialFocus;
            set
            {
                _isNewCredentialFocus = value;
                OnPropertyChanged(nameof(IsNewCredentialFocus));
                // Runs after the field is stored, because HandleNewCredAddedUi reads
                // IsNewCredentialFocus to choose its branch.
                HandleNewCredAddedUi();
            }
        }

        /// <summary>
        /// Shows or hides the edit, done and delete buttons for the focused row, and restores
        /// read-only state when focus leaves. The MFA branch is checked first, so the
        /// software-token branch runs only when IsMfaAuthenticatorVisible is not true. If neither
        /// is true, nothing changes.
        /// </summary>
        public void HandleNewCredAddedUi()
        {
            if (IsNewCredentialFocus)
            {
                if (IsMfaAuthenticatorVisible == true)
                {
                    FriendlyNameButtonVisibility = true;
                    DoneEditButtonClickedVisibility = false;
                    DeleteButtonVisibility = true;
                }
                else if (IsSoftwareTokenVisible == true)
                {
                    // The exclude-DST policy is read first with a parameterless settings object,
                    // and its result is passed to a second settings object that reads the other
                    // two policies. That makes the order of these two constructions matter.
                    var excludeDSTSettingsPolicyDetails = new SoftwareTokenSettings();
                    SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy = excludeDSTSettingsPolicyDetails.GetExcludeDSTSettingsPolicy();

                    var tokenSettings = new SoftwareTokenSettings(SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy);
                    SingletonGPOSettingData.Instance.IsDisableDeleteTokensEnabled = tokenSettings.IsDisableDeleteTokensEnabled();
                    SingletonGPOSettingData.Instance.IsSoftwareCredentialChangeFriendlyName = tokenSettings.IsSoftwareCredentialChangeFriendlyName();
                    // A true friendly-name policy hides the rename button, so the button shows
                    // only when that policy is off.
                    if (SingletonGPOSettingData.Instance.IsSoftwareCredentialChangeFriendlyName)
                    {
                        STFriendlyNameButtonVisibility = false;
                    }
                    else
                    {
                        STFriendlyNameButtonVisibility = true;
                    }

                    // A true disable-delete policy hides the delete button for software tokens.
                    if (SingletonGPOSettingData.Instance.IsDisableDeleteTokensEnabled)
                    {
                        STDeleteButtonVisibility = false;
                    }
                    else
                    {
                        STDeleteButtonVisibility = true;
                    }
                    STDoneEditButtonClickedVisibility = false;
                }
            }
            else
            {
                // On losing focus, any unfinished rename is dropped: the edit view is hidden and
                // FriendlyName is reset from the saved name.
                if (IsMfaAuthenticatorVisible == true)
                {
                    FriendlyNameButtonVisibility = false;
                    DoneEditButtonClickedVisibility = false;
                    DeleteButtonVisibility = false;
                    IsEditViewForFriendlyNameVisible = false;
                    IsNonEditViewForFriendlyNameVisible = true;
                    // The saved name is applied only when non-empty, so an empty saved value
                    // leaves the current text in place.
                    if(!string.IsNullOrEmpty(_existingFriendlyName))
                    {
                        FriendlyName = _existingFriendlyName;
                    }
                    IsReadyOnly = true;
                }
                else
                {
                    if (IsSoftwareTokenVisible == true)
                    {
                        STFriendlyNameButtonVisibility = false;
                        STDoneEditButtonClickedVisibility = false;
                        STDeleteButtonVisibility = false;
                        IsSTFriendlyNameEditVisible = false;
                        IsSTFriendlyNameNonEditVisible = true;
                        // Same restore rule as the MFA branch, using the saved software-token
                        // name.
                        if (!string.IsNullOrEmpty(_oldSTFriendlyName))
                        {
                            STFriendlyName = _oldSTFriendlyName;
                        }
                        IsSTReadOnly = true;
                    }
                }
            }
        }

        /// <summary>
        /// Prepares and requests the software-token information popup. It places the popup below
        /// the clicked row, fills in the device name, token serial and expiry, and publishes an
        /// Information message for a subscriber to show the dialog. Any exception is logged with
        /// its stack trace only, and the popup is not requested.
        /// </summary>
        private void LoadStTokenInfo(object obj)
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, this.GetType(), nameof(LoadStTokenInfo)))
            {
                try
                {
                    var item = obj as ListViewItem;
                    var offset = CalculateAbsoluteVerticalOffSet(item);
                    // Zero is treated as "no position", so it stays 0. Any other offset gets 20
                    // added, so an offset of 150 places the dialog at 170.
                    VerticalOffsetOfInfoDialogDisplay = offset == 0 ? 0 : (offset + 20);
                    ReEnterPinBtnText = Resources.ReEnterPinBtnText;
                    DeviceName = Environment.MachineName;

                    // Serial and expiry labels are made visible only when an OTP method exists.
                    // Without one, they keep whatever TokenInformationCloseMethod last left them
                    // at.
                    if (OtpAuthMethod != null)
                    {
                        TokenSerialNumberLabelTextVisibility = true;
                        TokenSerialNumber = OtpAuthMethod.TokenMetadata.TokenSerialNumber;
                        TokenExpirationDateLabelTextVisibility = true;
                        // The expiry is milliseconds since the Unix epoch. With the format below,
                        // 0 ms renders as 01 followed by the month name for January, then 1970
                        // 12:00:00, the AM designator and UTC. Month and AM/PM text come from the
                        // current culture.
                        var date = OtpAuthMethod.TokenMetadata.TokenExpirationDate;
                        TokenExpirationDate = GetUTCTime(date).ToString("dd MMMM, yyy hh:mm:ss tt UTC");
                    }
                    // Set true and then false, so a binding that reacts to the true value sees it
                    // on every call, and the flag is left false for the next one.
                    BringInfoBtnToFocus = true;
                    BringInfoBtnToFocus = false;
                    IsDialogOpened = true;
                    var AuthenticatorInfoMsg = new AuthenticatorInfoMessage(this, AuthenticatorPopUpType.Information);
                    _messenger.Publish(AuthenticatorInfoMsg);
                }
                catch (Exception ex)
                {
                    logContext.LogError("Caught Exception " + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Returns the top of the list item relative to the origin stored in
        /// SingletonAmOtpAuthPwdToken. For example, an item at screen point (300, 450) with origin
        /// (100, 200) gives 250. Width and height build the rectangle but do not change the
        /// returned Top. It returns 0 for a null item or on any exception, and callers read 0 as
        /// "no offset".
        /// </summary>
        public double CalculateAbsoluteVerticalOffSet(ListViewItem listViewItem)
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, this.GetType(), nameof(CalculateAbsoluteVerticalOffSet)))
            {
                if (listViewItem == null)
                {
                    return 0;
                }

                try
                {
                    // WPF's PointToScreen throws when the item is not attached to a presentation
                    // source, such as a row that has been removed. That case falls into the catch
                    // and yields 0.
                    var absolutePos = listViewItem.PointToScreen(new Point(0, 0));
                    var origin = SingletonAmOtpAuthPwdToken.Instance.PointOnTheScreen;
                    var absolutePosition = new Point((absolutePos.X - origin.X), (absolutePos.Y - origin.Y));
                    var absoluteViewRect = new Rect(absolutePosition.X, absolutePosition.Y, listViewItem.ActualWidth, listViewItem.ActualHeight);
                    return absoluteViewRect.Top;
                }
                catch (Exception ex)
                {
                    logContext.LogError($"Unable to Calculate hieght of the Window: Exception: {ex.Message}");
                    return 0;
                }
            }
        }


        public IMvxCommand TokenInformationClose
        {
            get => _tokenInformationClose;
            set
            {
                _tokenInformationClose = value;
                OnPropertyChanged(nameof(TokenInformationClose));
            }
        }

        /// <summary>
        /// Converts epoch milliseconds into a DateTime of kind Utc. For example, 86,400,000 gives
        /// midnight on 2 January 1970. A value too large for TimeSpan or DateTime throws, and
        /// LoadStTokenInfo catches and logs that.
        /// </summary>
        private DateTime GetUTCTime(ulong millsecSinceEpoch)
        {
            var utcTime = DateTime.UnixEpoch + TimeSpan.FromMilliseconds(millsecSinceEpoch);
            return utcTime;
        }

        /// <summary>
        /// Hides both info popups and both token labels, so the next LoadStTokenInfo without an OTP
        /// method opens with the labels hidden.
        /// </summary>
        private void TokenInformationCloseMethod()
        {
            IsInfoPopUpVisible = false;
            IsStInfoPopUpVisible = false;
            TokenSerialNumberLabelTextVisibility = false;
            TokenExpirationDateLabelTextVisibility = false;
        }

        public OtpAuthMethod CurrentAuthMethodForMfa { get; set; }

        public bool IsLoadedAfterHwChanged { get; set; }

        public bool IsTimerChanged
        {
            get => _isTimerChanged;
            set
            {
                _isTimerChanged = value;
                OnPropertyChanged(nameof(IsTimerChanged));
            }
        }

        public int RemainingTimeOfOtp
        {
            get => _remainingTimeOfOtp;
            set
            {
                _remainingTimeOfOtp = value;
                OnPropertyChanged(nameof(RemainingTimeOfOtp));
            }
        }

        /// <summary>
        /// Fetches the current MFA OTP and stores it in Tokencode, grouped in fours for display. It
        /// does nothing while the authenticator is not visible to the user, while another view is
        /// shown, or while the code is locked, so Tokencode keeps its previous value in those
        /// cases.
        /// </summary>
        public void CheckAndGetNextTokencode()
        {
            if (!IsVisibleToUser)
            {
                /* If visible to user is false then returning from here
                 * because MFA Authenticator is not selected.
                 * Hence not generating the otp and just returning from here.
                 */
    
                return;
            }
                     
            String gotOtp = null;
            try
            {
                if (IsMfaAuthenticatorVisible == true)
                {
                    if (!IsTokencodeLockVisible)
                    {
                        // A PIN-protected authenticator needs the protection token held in
                        // SingletonMfaOtpAuthPinToken. Otherwise both protection arguments are
                        // passed as typed nulls.
                        if (this.MfaAuthenticator.IsOtpAuthPinProtected())
                        {
                            gotOtp = CurrentAuthMethodForMfa.GetOtp(null, SingletonMfaOtpAuthPinToken.Instance.OtpAuthPinProtectionToken, null).OtpValue;
                        }
                        else
                        {
                            gotOtp = CurrentAuthMethodForMfa.GetOtp(null, (OtpAuthPinProtectionToken)null, (OtpAuthPasswordProtectionToken)null).OtpValue;
                        }
                        
                        // Adds a space after every complete group of four characters. "12345678"
                        // becomes "1234 5678 " with a trailing space, and "123456" becomes "1234
                        // 56".
                        gotOtp = Regex.Replace(gotOtp, ".{4}", "$0" + " ");
                        Tokencode = gotOtp;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is matched by type name text, not by type. Only an invalid
                // protection token switches the view to locked, and every other exception is
                // swallowed without logging.
                if (e.GetType().ToString().Contains("OtpAuthProtectionTokenInvalidException"))
                {
                    IsTokencodeLockVisible = true;
                    IsTokencodeUnlockVisible = false;
                }
            }
            finally
            {
                gotOtp = string.Empty;
                gotOtp = null;
            }
        }

        /// <summary>
        /// Called with the seconds left for the current OTP, and copies the value into both
        /// remaining-time properties.
        /// </summary>
        public void UpdateRemainingOtpTimeForMfa(int seconds)
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, this.GetType(), nameof(UpdateRemainingOtpTimeForMfa)))
            {
                try
                {

                    OtpRemainingTime = seconds;
                    RemainingTimeOfOtp = seconds;
                    // Set false and then true, so IsTimerChanged raises a change on every update
                    // even though it ends true each time, and anything bound to it can restart per
                    // tick.
                    IsTimerChanged = false;
                    IsTimerChanged = true;
                }
                catch (Exception ex)
                {
                    logContext.LogError("Exception occured during update of Remaining Time for OTP of MFA Auth. :" + ex.StackTrace);
                }
            }
           
        }

        /// <summary>
        /// Places the MFA delete confirmation below the clicked row and publishes a DeletionOfMfa
        /// message. An offset of 0 or a non-ListViewItem argument puts it at 0; otherwise 10 is
        /// added, so 250 becomes 260. Exceptions are swallowed without logging, and no message is
        /// sent then.
        /// </summary>
        public void UpdateMfaDeleteDialog(object obj)
        {
            try
            {
                var item = obj as ListViewItem;
                double offset = 0;
                if (item != null)
                {
                    offset = CalculateAbsoluteVerticalOffSet(item);
                    VerticalOffsetOfDeleteDialogDisplay = offset == 0 ? 0 : (offset + 10);
                }
                else
                {
                    VerticalOffsetOfDeleteDialogDisplay = 0;
                }

                var AuthenticatorInfoMsg = new AuthenticatorInfoMessage(this, AuthenticatorPopUpType.DeletionOfMfa);
                _messenger.Publish(AuthenticatorInfoMsg);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same placement rule as UpdateMfaDeleteDialog, but publishes DeletionOfSoftToken so the
        /// subscriber shows the software-token delete dialog.
        /// </summary>
        private void SoftTokenDeletePopupDisplay(object obj)
        {
            try
            {
                var item = obj as ListViewItem;
                double offset = 0;
                if (item != null)
                {
                    offset = CalculateAbsoluteVerticalOffSet(item);
                    VerticalOffsetOfDeleteDialogDisplay = offset == 0 ? 0 : (offset + 10);
                }
                else
                {
                    VerticalOffsetOfDeleteDialogDisplay = 0;
                }

                var AuthenticatorInfoMsg = new AuthenticatorInfoMessage(this, AuthenticatorPopUpType.DeletionOfSoftToken);
                _messenger.Publish(AuthenticatorInfoMsg);
            }
            catch (Exception)
            {
            }
        }

        public IMvxNavigationService NavigationService { get; set; }

        public IMfaSecurIDService mfaSecurIDService { get; set; }

        public bool IsDS100Token { get; set; }

        public bool IsNonDS100Token { get; set; }

        public DS100Authenticator DS100Authenticator { get; set; }

        public FidoKeyAuthenticator FidoKeyAuthenticator { get; set; }

        public FidoKeyInfo FidoKeyInfo { get; set; }

        public bool PerformingReset { get; set; }

        public HwFidoKeyAuthMethod HwFidoKeyAuthMethod { get; set; }

        public string AaguidOfKey { get; set; }

        public int ProductId { get; set; }

        public int VendorId { get; set; }

        public ElevatedPrevilegesModel ElevatedPrevilegesModel
        {
            get => _elevatedPrevilegesModel;
            set
            {
                _elevatedPrevilegesModel = value;
                OnPropertyChanged(nameof(ElevatedPrevilegesModel));
            }
        }
        public Ds100AuthenticatorModel Ds100AuthenticatorModel
        {
            get => _ds100AuthenticatorModel;
            set
            {
                _ds100AuthenticatorModel = value;
                OnPropertyChanged(nameof(Ds100AuthenticatorModel));
            }
        }
        public FidoAuthenticatorModel FidoAuthenticatorModel
        {
            get => _fidoAuthenticatorModel;
            set
            {
                _fidoAuthenticatorModel = value;
                OnPropertyChanged(nameof(FidoAuthenticatorModel));
            }
        }

        public bool IsRSABrandedYubiKey { get; set; }
        public bool IsFido2 { get; set; }



        public bool IsManagePinVisible
        {
            get => _isManagePinVisible;
            set
            {
                _isManagePinVisible = value;
                OnPropertyChanged(nameof(IsManagePinVisible));
            }
        }
        public bool IsFidoVisible
        {
            get => _isFidoVisible;
            set
            {
                _isFidoVisible = value;
                OnPropertyChanged(nameof(IsFidoVisible));
            }
        }
        public string Result
        {
            get => _result;
            set
            {
                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }
        public bool IsResetDialogVisible
        {
            get => _isResetDialogVisible;
            set
            {
                _isResetDialogVisible = value;
                OnPropertyChanged(nameof(IsResetDialogVisible));
            }
        }
        public string SetPinBtnText { get; set; }
        public string ChangePinBtnText { get; set; }
        public string VerifyPinBtnText { get; set; }
        public string ResetKeyBtnText { get; set; }
        public string CloseManageBtnText { get; set; }
        public string ResetDialogYesBtnText { get; set; }
        public string ResetDialogNoBtnText { get; set; }
        public string ResetDialogTitleText { get; set; }
        public string PinTagLabel { get; set; }
        public string OldPinTagLabel { get; set; }
        public string NewPinTagLabel { get; set; }
        public bool IsError
        {
            get => _isError;
            set
            {
                _isError = value;
                OnPropertyChanged(nameof(IsError));
            }
        }
        public bool IsMultipleTokensDetected
        {
            get => _isMultipleTokensDetected;
            set
            {
                _isMultipleTokensDetected = value;
                OnPropertyChanged(nameof(IsMultipleTokensDetected));
            }
        }
        public string ResultLabel { get; set; }
        public string ResetDialogText
        {
            get => _resetDialogText;
            set
            {
                _resetDialogText = value;
                OnPropertyChanged(nameof(ResetDialogText));
            }
        }
        public string MultipleKeysText
        {
            get => _multipleKeysText;
            set
            {
                _multipleKeysText = value;
                OnPropertyChanged(nameof(MultipleKeysText));
            }
        }
        public string PinRetries
        {
            get => _pinRetries;
            set
            {
                _pinRetries = value;
                OnPropertyChanged(nameof(PinRetries));
            }
        }
        /// <summary>
        /// Each edit of a PIN field also clears Result and IsError, so an earlier error message
        /// disappears as soon as the user types.
        /// </summary>
        public string FidoPin
        {
            get => _fidopin;
            set
            {
                _fidopin = value;
                OnPropertyChanged(nameof(FidoPin));
                Result = string.Empty;
                IsError = false;
            }
        }
        public string FidoOldPin
        {
            get => _fidooldPin;
            set
            {
                _fidooldPin = value;
                OnPropertyChanged(nameof(FidoOldPin));
                Result = string.Empty;
                IsError = false;
            }
        }
        public string FidoNewPin
        {
            get => _fidonewPin;
            set
            {
                _fidonewPin = value;
                OnPropertyChanged(nameof(FidoNewPin));
                Result = string.Empty;
                IsError = false;
            }
        }
        public string BackBtnAutomationName
        {
            get => _backBtnAutomationName;
            set
            {
                _backBtnAutomationName = value;
                OnPropertyChanged(nameof(BackBtnAutomationName));
            }
        }
        public string DialogContent
        {
            get => _dialogContent;
            set
            {
                _dialogContent = value;
                OnPropertyChanged(nameof(DialogContent));
            }
        }
        public string DialogBtnText
        {
            get => _dialogBtnText;
            set
            {
                _dialogBtnText = value;
                OnPropertyChanged(nameof(DialogBtnText));
            }
        }

        public bool IsKeyResetRequired
        {
            get => _isKeyResetRequired;
            set
            {
                _isKeyResetRequired = value;
                OnPropertyChanged(nameof(IsKeyResetRequired));
            }
        }

        public bool IsPwdFocused
        {
            get => _isPwdFocused;
            set
            {
                _isPwdFocused = value;
                OnPropertyChanged(nameof(IsPwdFocused));
            }
        }
        public bool IsOkButtonFocus
        {
            get => _isOkButtonFocus;
            set
            {
                _isOkButtonFocus = value;
                OnPropertyChanged(nameof(IsOkButtonFocus));
            }
        }
        public bool IsDs100ManageFirmwareGridVisible
        {
            get => _isDs100ManageFirmwareGridVisible;
            set
            {
                _isDs100ManageFirmwareGridVisible = value;
                OnPropertyChanged(nameof(IsDs100ManageFirmwareGridVisible));
            }
        }
        public bool IsDs100NotPerformingFirmwareUpgrade
        {
            get => _isDs100NotPerformingFirmwareUpgrade;
            set
            {
                _isDs100NotPerformingFirmwareUpgrade = value;
                OnPropertyChanged(nameof(IsDs100NotPerformingFirmwareUpgrade));
            }
        }
        public HwOtpAuthMethod HwOtpAuthMethod { get; set; }
        public IMvxCommand FidoDs100UserHelpLoad
        {
            get => _fidoDs100UserHelpLoad;
            set
            {
                _fidoDs100UserHelpLoad = value;
                OnPropertyChanged(nameof(FidoDs100UserHelpLoad));
            }
        }

        /// <summary>
        /// Switches the hardware key view from its initial state into the management panel. Both
        /// sub-models must be set, because a null one throws and is routed to
        /// UpdateUIWhenExceptionOccured.
        /// </summary>
        private void ChangeVisibilityOfManageAccount()
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, this.GetType(), nameof(ChangeVisibilityOfManageAccount)))
            {
                try
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                    Result = string.Empty;
                    IsError = false;

                    // Chained assignments give the DS100 and FIDO sub-models the same value in one
                    // statement.
                    Ds100AuthenticatorModel.IsManageFirmwareVisible = FidoAuthenticatorModel.IsManageFirmwareVisible = false;
                    FidoAuthenticatorModel.IsManagePinVisible = IsManagePinVisible = true;
                    FidoAuthenticatorModel.IsInitialViewOfFidoVisible = false;
                    FidoAuthenticatorModel.IsFidoInfoVisible = true;
                    FidoAuthenticatorModel.IsFidoInformationVisible = true;
                    // The reset wording depends on PIN support. A null FidoKeyInfo is handled as a
                    // key without PIN support.
                    if (FidoKeyInfo != null && FidoKeyInfo.SupportsPin)
                    {
                        logContext.LogInfo("Key Supports PIN. Hence showing Reset will clear both PIN and FIDO.");
                        FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = true;
                        FidoAuthenticatorModel.IsPinNotSupportedToken = false;
                    }
                    else
                    {
                        logContext.LogInfo("Key Does NOT Supports PIN. Hence showing Reset will only clear FIDO.");
                        FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = false;
                        FidoAuthenticatorModel.IsPinNotSupportedToken = true;
                    }
                    FidoAuthenticatorModel.IsEditSetFidoPinPanelVisible = false;
                    Ds100AuthenticatorModel.IsOtpManagementVisible = FidoAuthenticatorModel.IsOtpManagementVisible = false;
                    FidoAuthenticatorModel.IsFido2InfoVisible = false;
                    // IsPinManagementVisible is written after CheckPinStatus, so this method
                    // always leaves it false, whatever that call sets.
                    CheckPinStatus();
                    FidoAuthenticatorModel.IsPinManagementVisible = false;
                    // Exactly one of the two button layouts is made visible, chosen by
                    // IsDS100Token.
                    if (IsDS100Token)
                    {
                        FidoAuthenticatorModel.IsDS100ButtonViewVisible = true;
                        FidoAuthenticatorModel.IsNonDS100ButtonViewVisible = false;
                    }
                    else
                    {
                        FidoAuthenticatorModel.IsDS100ButtonViewVisible = false;
                        FidoAuthenticatorModel.IsNonDS100ButtonViewVisible = true;
                    }
                    FidoAuthenticatorModel.IsBatteryAndOtpStatusVisible = false;
                }
                catch (Exception ex)
                {
                    logContext.LogError("Exception occured: " + ex.StackTrace);
                    UpdateUIWhenExceptionOccured();
                }
            }
        }

        /// <summary>
        /// Refreshes hardware accessibility first, then publishes one of two messages. If hardware
        /// cannot be reached, the message asks for all inserted key views to be locked. Otherwise
        /// it names this authenticator's unique id so it can be shown as an error and removed.
        /// </summary>
        private void UpdateUIWhenExceptionOccured()
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, this.GetType(), nameof(UpdateUIWhenExceptionOccured)))
            {

                CheckIsHardwareAccessableOrNot();
                if (!SingletonIsHardwareAccessable.Instance.IsHardwareAccessable)
                {
                    logContext.LogError("Hardware Not accessible. Hence Locking the View of All the Hardware Keys inserted.");
                    var hardwareNotAccessibleMessageMsg = new ExceptionOccuredAndHardwareNotAccessMessage(this);
                    _messenger.Publish(hardwareNotAccessibleMessageMsg);
                }
                else
                {
                    logContext.LogError("Hardware Is accessible. Hence, Showing and Error Popup and Removing the Authenticator from the View.");
                    // The id comes from DS100Authenticator when IsDS100Token is true, and from
                    // FidoKeyAuthenticator otherwise. The chosen one must be non-null. This method
                    // has no catch, so a failure here leaves the caller's catch block.
                    var uniqueIdOfTheApp = IsDS100Token ? DS100Authenticator.UniqueId : FidoKeyAuthenticator.UniqueId;
                    var ExceptionOccuredDuringFidoAccessMessageMsg = new ExceptionOccuredDuringFidoAccessMessage(this, uniqueIdOfTheApp);
                    _messenger.Publish(ExceptionOccuredDuringFidoAccessMessageMsg);
                }
            }
        }

        /// <summary>
        /// Recomputes the shared SingletonIsHardwareAccessable flags. It records whether the key
        /// management service is installed and whether its reported version equals the one version
        /// string treated as unsupported. Then it decides accessibility.
        /// </summary>
        private void CheckIsHardwareAccessableOrNot()
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, this.GetType(), nameof(CheckIsHardwareAccessableOrNot)))
            {
                var hwAuthenticator = mfaSecurIDService.GetAuthenticators<HwAuthenticator>();
                if (hwAuthenticator != null && hwAuthenticator.Count() > 0)
                {
                    string fidoserviceversion = string.Empty;
                    SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled = mfaSecurIDService.CheckIfFidoServiceInstalled(out fidoserviceversion);

                    // Unsupported only when the service is installed, reported a non-empty
                    // version, and that version matches this exact string. Any other version
                    // counts as supported.
                    SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected = SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled &&
                                                                                                            !string.IsNullOrEmpty(fidoserviceversion) &&
                                                                                                            fidoserviceversion.Equals("1.0.0.173");

                    if (SingletonIsHardwareAccessable.Instance.IsFidoManagementServiceInstalled)
                    {
                        if (SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
                        {
                            logContext.LogError("Unsupported RSA FIDO Management Service Version Detected: v" + fidoserviceversion);
                        }
                        else
                        {
                            logContext.LogInfo("Supported RSA FIDO Management Service Version Detected: v" + fidoserviceversion);
                        }
                    }
                    else
                    {
                        logContext.LogInfo("RSA FIDO Management Service is NOT detected.");
                    }              
                }

                // Accessible only when at least one hardware authenticator exists, the first one
                // in the list reports hardware access, and no unsupported service version was
                // flagged. Later entries are not consulted. The unsupported flag is not recomputed
                // when the list is empty.
                if (hwAuthenticator.Count() > 0 && hwAuthenticator[0].CanAccessHardware && !SingletonIsHardwareAccessable.Instance.IsUnsupportedFidoServiceVersionDetected)
                {
                    SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = true;
                }
                else
                {
                    SingletonIsHardwareAccessable.Instance.IsHardwareAccessable = false;
                }
            }
        }

        /// <summary>
        /// Returns from any key management sub-view to the key's home view. It resets PIN, reset
        /// and firmware-update panels on both sub-models, and clears the shared firmware-upgrade
        /// state. Exceptions are logged and routed to UpdateUIWhenExceptionOccured.
        /// </summary>
        public void GoBackToManageHomeView()
        {
            using (PrivoDorLogContext logContext = new PrivoDorLogContext(_logger, this.GetType(), nameof(GoBackToManageHomeView)))
            {
                try
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                    // The cancellation token is disposed and the reset timer stopped as part of
                    // leaving. This keeps a reset or touch prompt from carrying over into the home
                    // view.
                    DisposeCancellationToken();
                    FidoAuthenticatorModel.IsManagePinVisible = IsManagePinVisible = false;
                    FidoAuthenticatorModel.IsInitialViewOfFidoVisible = true;
                    FidoAuthenticatorModel.IsFidoInformationVisible = false;
                    FidoAuthenticatorModel.IsEditSetFidoPinPanelVisible = false;
                    FidoAuthenticatorModel.ChangeFidoPinManageVisible = false;
                    FidoAuthenticatorModel.ResetEditViewVisible = false;
                    Ds100AuthenticatorModel.IsOtpManagementVisible = FidoAuthenticatorModel.IsOtpManagementVisible = false;
                    Ds100AuthenticatorModel.IsManageFirmwareVisible = FidoAuthenticatorModel.IsManageFirmwareVisible = false;
                    FidoAuthenticatorModel.ErrorIsVisibleInChangePin = false;
                    FidoAuthenticatorModel.ErrorIsVisibleInSetPin = false;
                    ClearFidoPinManagement();
                    FidoAuthenticatorModel.IsPinAuthOrKeyBlocked = false;
                    FidoAuthenticatorModel.IsResetKeyEnabled = true;
                    FidoAuthenticatorModel.IsRemoveReinsertDialogVisible = false;
                    FidoAuthenticatorModel.IsTouchKeyDialogVisible = false;
                    StopResetTimer();
                    FidoAuthenticatorModel.IsFido2InfoVisible = true;
                    FidoAuthenticatorModel.IsPinManagementVisible = true;
                    FidoAuthenticatorModel.IsFidoPinNotSetVisible = false;
                    FidoAuthenticatorModel.IsFidoPinSetVisible = false;
                    FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = false;
                    FidoAuthenticatorModel.IsPinNotSupportedToken = false;
                    FidoAuthenticatorModel.IsDS100ButtonViewVisible = false;
                    FidoAuthenticatorModel.IsNonDS100ButtonViewVisible = false;
                    // Battery and OTP status are turned on only for DS100 keys. For other keys the
                    // flag keeps its current value.
                    if (IsDS100Token)
                    {
                        FidoAuthenticatorModel.IsBatteryAndOtpStatusVisible = true;
                    }
                    // Tells GotoEditSetFidoPinPanel that the user left the PIN panel, so the next
                    // visit refocuses the password box.
                    IsBackOrCloseBtnClickedForSetPin = true;

                    Ds100AuthenticatorModel.Ds100UpdateFileDisplayName = string.Empty;
                    Ds100AuthenticatorModel.Ds100UpdateFilePathEnteredByUser = string.Empty;
                    Ds100AuthenticatorModel.IsUserAbleToEditDs100UpdateFilePath = true;
                    Ds100AuthenticatorModel.IsUserBrowsedDs100UpdateFile = false;
                    Ds100AuthenticatorModel.IsDs100UpdateFirmwareInitialViewVisible = false;
                    Ds100AuthenticatorModel.IsDs100UpdateInProgressViewVisible = false;
                    Ds100AuthenticatorModel.IsDs100UpdateProgressSuccess = false;
                    Ds100AuthenticatorModel.IsDs100UpdateNotSuccess = false;
                    Ds100AuthenticatorModel.IsDs100UpdateCancelled = false;
                    Ds100AuthenticatorModel.IsDs100RebootInProgressViewVisible = false;
                    // Replaced with a new empty list and the in-progress flag cleared, so a later
                    // firmware upgrade starts with no remembered device list.
                    SingletonDs100FirmwareUpdateInfo.Instance.ListOfHwDevicesBeforeFirmwareUpgradeStart = new List<string>();
                    SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress = false;
                }
                catch (Exception ex)
                {
                    logContext.LogError("Exception occured: " + ex.StackTrace);
                    UpdateUIWhenExceptionOccured();
                }
            }
        }

        /// <summary>
        /// Shows the set-PIN panel and hides the info, PIN-management and reset panels. Both PIN
        /// watermarks are turned on so the boxes start empty. It has no exception handling, so a
        /// null FidoAuthenticatorModel throws to the caller.
        /// </summary>
        private void GotoEditSetFidoPinPanel()
        {
            SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
            FidoAuthenticatorModel.IsEditSetFidoPinPanelVisible = true;
            FidoAuthenticatorModel.IsFidoInformationVisible = false;
            FidoAuthenticatorModel.IsSetFidoPinSuccessful = false;
            FidoAuthenticatorModel.IsPinManagementVisible = false;
            FidoAuthenticatorModel.IsFidoPinNotSetVisible = false;
            FidoAuthenticatorModel.IsFidoPinSetVisible = false;
            FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = false;
            FidoAuthenticatorModel.IsPinNotSupportedToken = false;
            // After a back or close, IsPwdFocused is set false and then true so the focus binding
            // fires again even if the flag was already true. IsBackOrCloseBtnClickedForSetPin is
            // not cleared here.
            if (IsBackOrCloseBtnClickedForSetPin)
            {
                IsPwdFocused = false;
                IsPwdFocused = true;
            }
            FidoAuthenticatorModel.ShowEnterFidoSetPinWaterMark = true;
            FidoAuthenticatorModel.ShowConfirmFidoSetPinWaterMark = true;
        }
    }
}
