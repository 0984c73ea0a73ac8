/*
 * Fills the shared FIDO and DS100 view models with the text, images, flags and status values the
 * authenticator screens show, and handles a few user actions on a hardware key. SetProperties is
 * the main entry: it picks the key's auth method by IsDS100Token, reads the key info, then sets
 * visibility flags and labels, and for DS100 keys also sets battery and OTP credential status.
 * Deleting an OTP credential and opening a tenant page both run as async void handlers that log
 * and call UpdateUIWhenExceptionOccured on failure. Deletion refreshes the credential list and OTP
 * status from one fresh read of the device. A one-second DispatcherTimer counts down the time
 * allowed to reinsert a key after a reset, and navigates away with an error flag when it runs out
 * without success.
 */
namespace PrivoDor.Core.Models
{
    using PrivoDor.Logging;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Threading;
    using global::EVREREN.SecurID;
    using MvvmCross.Navigation;
    using Navigation_Parameters;
    using Services;
    using Singleton_Instances;
    using ViewModels;

    /// <summary>
    /// Represents the class that contains MFA Authenticator properties that are needed in the UI
    /// </summary>
    public partial class MfaAuthenticatorModel : INotifyPropertyChanged, IDisposable
    {
        #region PrivateMethods
        /// <summary>
        /// Sets the PIN status text and the PIN management and blocked flags on
        /// FidoAuthenticatorModel from PinRetries and IsKeyResetRequired. The blocked check runs
        /// last, so it overrides whatever status text the first block chose, even for tokens that
        /// do not support a PIN.
        /// </summary>
        private void UpdatePinStatusInView()
        {
            if (!FidoAuthenticatorModel.IsPinNotSupportedToken)
            {
                FidoAuthenticatorModel.IsPinManagementVisible = true;
                // A null PinRetries and the exact, case-sensitive text "PIN not set" both count as
                // no PIN. Any other value is shown as the retry count, so "5" is formatted into
                // FidoPinStatusSetMessage.
                if (PinRetries == null || PinRetries.Equals("PIN not set", StringComparison.Ordinal))
                {
                    FidoAuthenticatorModel.FidoPinStatus = Lang.Resources.FidoPinStatusNotSet;
                }
                else
                {
                    FidoAuthenticatorModel.FidoPinStatus = string.Format(Lang.Resources.FidoPinStatusSetMessage, PinRetries);
                }
            }
            else
            {
                FidoAuthenticatorModel.IsPinManagementVisible = false;
            }
            // When a key reset is required the PIN is treated as blocked: IsPinNotBlocked goes
            // false and the status becomes the blocked text.
            if (IsKeyResetRequired)
            {
                FidoAuthenticatorModel.IsPinNotBlocked = false;
                FidoAuthenticatorModel.FidoPinStatus = Lang.Resources.FidoPinStatusBlocked;
            }
            else
            {
                FidoAuthenticatorModel.IsPinNotBlocked = true;
            }
        }

        #endregion

        #region InternalMethods

        /// <summary>
        /// Toggles between showing the current and the next token code. Starting from false, the
        /// first click sets the flag true and redraws the software token view. A second click sets
        /// it false, and for a token that is neither pinless nor fob-style this sends the user back
        /// to PIN entry instead of redrawing.
        /// </summary>
        internal void DisplayNextTokenCodeClicked()
        {
            _IsShowingNextTokenCode = !_IsShowingNextTokenCode;
            // The button is disabled on every click; nothing in this method enables it again.
            IsNextTokenCodeBtnEnabled = false;
            if (!IsPinlessType && !IsFobStyleType && !_IsShowingNextTokenCode)
                OnReEnterPinClicked();
            else
                UpdateSoftwareTokenView(false);
        }

        #endregion

        #region PublicMethods

        /// <summary>
        /// Rebuilds the whole FIDO/DS100 panel state for the current key. Order matters: the auth
        /// method must be fetched before FidoKeyInfo, and PIN retries are updated before the view
        /// text. For DS100 keys, the firmware version read from the device profile near the end
        /// overwrites the one taken from FidoKeyInfo. Any exception stops the remaining
        /// assignments, logs the stack trace and switches the UI to its error state.
        /// </summary>
        public void SetProperties()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(SetProperties)))
            {
                try
                {
                    // DS100 keys expose their FIDO auth method through DS100Authenticator, and
                    // other keys through FidoKeyAuthenticator. Everything later reads
                    // HwFidoKeyAuthMethod and FidoKeyInfo, not the authenticator directly.
                    if (IsDS100Token)
                    {
                        HwFidoKeyAuthMethod = DS100Authenticator.GetAuthMethod<HwFidoKeyAuthMethod>();
                    }
                    else
                    {
                        HwFidoKeyAuthMethod = FidoKeyAuthenticator.GetAuthMethod<HwFidoKeyAuthMethod>();
                    }
                    FidoKeyInfo = HwFidoKeyAuthMethod.GetFidoKeyInfo();
                    UpdatePinRetries();
                    // Resets the panels to the initial view so that a manage, PIN or info screen
                    // left open earlier does not stay visible when the key is shown again.
                    FidoAuthenticatorModel.IsResetPanelVisibleForFido2 = false;
                    FidoAuthenticatorModel.IsInitialViewOfFidoVisible = true;
                    FidoAuthenticatorModel.IsManagePinVisible = IsManagePinVisible = false;
                    FidoAuthenticatorModel.IsFidoInfoVisible = false;
                    Ds100AuthenticatorModel.IsOtpManagementVisible = FidoAuthenticatorModel.IsOtpManagementVisible = false;
                    MultipleKeysText = string.Empty;
                    FidoAuthenticatorModel.SerialNumberLabel = Lang.Resources.OnyxSerialNoLabel;
                    // The image path is written to both the FIDO and DS100 models so either view
                    // shows the same picture. The automation name gives accessibility tools a
                    // fixed device name.
                    if (IsDS100Token)
                    {
                        FidoAuthenticatorModel.IsBatteryAndOtpStatusVisible = true;
                        FidoAuthenticatorModel.FidoImagePath = Ds100AuthenticatorModel.DS100ImagePath = @"\images\DS100 White.png";
                        FidoAuthenticatorModel.FidoDS100ImageAutomationName = "DS100";
                    }
                    else
                    {
                        FidoAuthenticatorModel.IsBatteryAndOtpStatusVisible = false;
                        FidoAuthenticatorModel.FidoImagePath = Ds100AuthenticatorModel.DS100ImagePath = @"\images\FIDO Security Key Icon.png";
                        if (FidoKeyAuthenticator != null && FidoKeyAuthenticator.IsYubicoDevice)
                        {
                            FidoAuthenticatorModel.FidoDS100ImageAutomationName = "YubiKey";
                        }
                        else
                        {
                            FidoAuthenticatorModel.FidoDS100ImageAutomationName = "FIDO Security Key";
                        }
                    }
                    // Runs after the image setup and only reformats the serial number already held
                    // on FidoAuthenticatorModel; it does not read the serial from the key.
                    UpdateSerialNumber();

                    // The key name and the FIDO2/U2F flags are set only when key info was read.
                    // With null key info they keep their earlier values.
                    if (FidoKeyInfo != null)
                    {
                        AaguidOfKey = FidoKeyInfo.AAGuid.ToString();
                        if (IsDS100Token)
                        {
                            FidoAuthenticatorModel.HardwareKeyName = Ds100AuthenticatorModel.DS100Name = "DS100";
                        }
                        else if (FidoKeyAuthenticator != null && FidoKeyAuthenticator.IsYubicoDevice)
                        {
                            FidoAuthenticatorModel.HardwareKeyName = Ds100AuthenticatorModel.DS100Name = "YubiKey";
                        }
                        else
                        {
                            FidoAuthenticatorModel.HardwareKeyName = Ds100AuthenticatorModel.DS100Name = "FIDO Security Key";
                        }

                        // A FIDO2 key can be managed and shows the FIDO2 info panel. A U2F-only
                        // key has management disabled and shows warning text saying a FIDO2 device
                        // is needed.
                        if (FidoKeyInfo.IsFido2)
                        {
                            FidoAuthenticatorModel.IsManageAuthenticatorEnabled = true ;
                            FidoAuthenticatorModel.IsFidoU2fManageTextVisible = false;
                            FidoAuthenticatorModel.IsFido2InfoVisible = true;
                            FidoAuthenticatorModel.IsFidoU2fInfoVisible = false;
                        }
                        else
                        {
                            FidoAuthenticatorModel.IsManageAuthenticatorEnabled = false ;
                            FidoAuthenticatorModel.IsFidoU2fManageTextVisible = true;
                            FidoAuthenticatorModel.FidoU2fManageText = Lang.Resources.FidoU2fManageWarningText;
                            FidoAuthenticatorModel.FidoU2fManageExtendedText = Lang.Resources.Fido2DeviceRequiredToManageText;
                            FidoAuthenticatorModel.IsFido2InfoVisible = false;
                            FidoAuthenticatorModel.IsFidoU2fInfoVisible = true;
                        }
                    }
                    // The word order of the edit title depends on the culture. A culture name
                    // containing "de" puts the key name first and lowercases the button text, so
                    // key "DS100" and text "Manage" give "DS100 manage". Otherwise the result is
                    // "Manage DS100".
                    CultureInfo culture = CultureInfo.CurrentCulture;
                    if (culture != null && culture.Name.Contains("de"))
                    {
                        FidoAuthenticatorModel.FidoAuthenticatorNameDuringEdit = FidoAuthenticatorModel.HardwareKeyName + " " + Lang.Resources.FidoAuthManageAuthBtnText.ToLower();
                    }
                    else
                    {
                        FidoAuthenticatorModel.FidoAuthenticatorNameDuringEdit = Lang.Resources.FidoAuthManageAuthBtnText + " " + FidoAuthenticatorModel.HardwareKeyName;
                    }

                    // The cancel button shows a single character built from a fixed code point,
                    // not localized text.
                    FidoAuthenticatorModel.Ds100CancelManageBtn = char.ConvertFromUtf32(0xe711);
                    FidoAuthenticatorModel.BackBtnContent = Lang.Resources.Cancel_Btn_Text;
                    FidoAuthenticatorModel.SetFidoPinSubmitBtnContent = Lang.Resources.SetFidoPin;
                    FidoAuthenticatorModel.SetFidoPinHeaderText = Lang.Resources.SetFidoPin;
                    FidoAuthenticatorModel.SetFidoPinContent = Lang.Resources.SetFIDOPinContent;
                    FidoAuthenticatorModel.ChangeFidoPinEditHeaderText = Lang.Resources.FidoPinChangeText;
                    // The device name inserted into the reset and change-PIN texts follows the
                    // same three-way choice as the image and key name: DS100, the vendor flag on
                    // FidoKeyAuthenticator, or the generic FIDO name.
                    if (IsDS100Token)
                    {
                        FidoAuthenticatorModel.ResetKeyInfoSecondaryText = string.Format(Lang.Resources.FidoResetKeyConfirmWantToProceed, "DS100");
                        FidoAuthenticatorModel.ChangeFidoPinEditContent = string.Format(Lang.Resources.ChangeFidoPinEditContent, "DS100");
                    }
                    else
                    {
                        if (FidoKeyAuthenticator != null && FidoKeyAuthenticator.IsYubicoDevice)
                        {
                            FidoAuthenticatorModel.ResetKeyInfoSecondaryText = string.Format(Lang.Resources.FidoResetKeyConfirmWantToProceed, "YubiKey");
                            FidoAuthenticatorModel.ChangeFidoPinEditContent = string.Format(Lang.Resources.ChangeFidoPinEditContent, "YubiKey");
                        }
                        else
                        {
                            FidoAuthenticatorModel.ResetKeyInfoSecondaryText = string.Format(Lang.Resources.FidoResetKeyConfirmWantToProceed, "FIDO Security Key");
                            FidoAuthenticatorModel.ChangeFidoPinEditContent = string.Format(Lang.Resources.ChangeFidoPinEditContent, "FIDO Security Key");
                        }
                    }
                    FidoAuthenticatorModel.ChangeFidoPinSubmitBtnContent = Lang.Resources.FidoPinChangeText;
                    FidoAuthenticatorModel.FirmwareVersionLabel = Lang.Resources.FidoFirmwareVersionLabel;
                    FidoAuthenticatorModel.BatteryStatusLabel = Lang.Resources.OnyxBatteryStatusLabel;
                    FidoAuthenticatorModel.FidoPinStatusLabel = Lang.Resources.OnyxFidoPinLabel + " : ";
                    FidoAuthenticatorModel.OtpCredentialStatusLabel = Lang.Resources.OnyxOtpCredentialLabel + " : ";
                    FidoAuthenticatorModel.ManageAccountBtnContent = Lang.Resources.FidoAuthManageAuthBtnText;
                    FidoAuthenticatorModel.FidoInformationBtnContent = Lang.Resources.FidoManageHeading;
                    FidoAuthenticatorModel.ManageOtpBtnContent = Lang.Resources.OnyxManageHeading;
                    FidoAuthenticatorModel.EnterFidoSetPinTag = Lang.Resources.EnterPinPlaceholder;
                    FidoAuthenticatorModel.ConfirmFidoSetPinTag = Lang.Resources.EnterConfirmPinPlaceholder;
                    FidoAuthenticatorModel.ChangeFidoCurrentPinTag = Lang.Resources.FidoPinManageHintCurrentPin;
                    FidoAuthenticatorModel.ChangeFidoNewPinTag = Lang.Resources.FidoPinManageHintNewPin;
                    FidoAuthenticatorModel.ChangeFidoConfirmNewPinTag = Lang.Resources.EnterConfirmNewPinPlaceholder;
                    FidoAuthenticatorModel.SetFidoPinBtnContent = Lang.Resources.CreatePinHeading;
                    FidoAuthenticatorModel.ChangeFidoPinBtnContent = Lang.Resources.ChangePin;
                    FidoAuthenticatorModel.ResetKeyBtnContent = Lang.Resources.FidoResetKeyText;
                    FidoAuthenticatorModel.ResetEditPanelHeaderText = Lang.Resources.FidoResetFido2KeyManageInfo;
                    // Both branches set the same reset heading. Only the body text differs, and it
                    // mentions the PIN only for tokens that support one.
                    if(!FidoAuthenticatorModel.IsPinNotSupportedToken)
                    {
                        FidoAuthenticatorModel.FidoKeyResetTextInManage = Lang.Resources.FidoResetFido2KeyManageInfo;
                        FidoAuthenticatorModel.FidoResetTextInManageContent = Lang.Resources.FidoResetDeleteInfoContentWithPin;
                    }
                    else
                    {
                        FidoAuthenticatorModel.FidoKeyResetTextInManage = Lang.Resources.FidoResetFido2KeyManageInfo;
                        FidoAuthenticatorModel.FidoResetTextInManageContent = Lang.Resources.FidoResetDeleteInfoContentWithoutPin;
                    }
                    FidoAuthenticatorModel.ResetKeyInfoSubHeadingText = Lang.Resources.FidoResetKeyWarningHeading;
                    FidoAuthenticatorModel.ResetCancelBtnContent = Lang.Resources.Cancel_Btn_Text;
                    FidoAuthenticatorModel.ResetSubmitBtnContent = Lang.Resources.FidoResetBtnText;
                    CloseManageBtnText = Lang.Resources.Close_Btn_Text;
                    // Product, vendor, FIDO2 flag and firmware come from the key info, and are
                    // left unchanged when it is null.
                    if (FidoKeyInfo != null)
                    {
                        ProductId = FidoKeyInfo.Product;
                        VendorId = FidoKeyInfo.Vendor;
                        IsFido2 = FidoKeyInfo.IsFido2;
                        FidoAuthenticatorModel.FirmwareVersion = Ds100AuthenticatorModel.FirmwareVersion = FidoKeyInfo.FirmwareVersion;
                    }
                    // Sets status that only DS100 keys show. When DS100Authenticator is present,
                    // firmware and battery come from its device profile, and OTP status comes from
                    // the count of OTP auth methods on the device. Without it, both statuses get
                    // placeholder text. Cultures whose name contains "zh" use fixed Chinese text
                    // instead of "N/A".
                    if (IsDS100Token)
                    {
                        CultureInfo culture1 = CultureInfo.CurrentCulture;
                        if (DS100Authenticator != null)
                        {
                            DS100DeviceProfile dS100DeviceProfile = DS100Authenticator.GetDeviceProfile();
                            FidoAuthenticatorModel.FirmwareVersion = Ds100AuthenticatorModel.FirmwareVersion = dS100DeviceProfile.FwVersion;
                            // Any battery value other than Good, Weak and Bad shows "N/A",
                            // regardless of culture.
                            switch (dS100DeviceProfile.BatteryStatus)
                            {
                                case DS100BatteryStatus.Good:
                                    FidoAuthenticatorModel.BatteryStatus = Lang.Resources.GoodBatteryStatus;
                                    break;
                                case DS100BatteryStatus.Weak:
                                    FidoAuthenticatorModel.BatteryStatus = Lang.Resources.WeakBatteryStatus;
                                    break;
                                case DS100BatteryStatus.Bad:
                                    FidoAuthenticatorModel.BatteryStatus = Lang.Resources.DeadBatteryStatus;
                                    break;
                                default:
                                    FidoAuthenticatorModel.BatteryStatus = "N/A";
                                    break;
                            }
                            // GetListOfHwOtpAuthMethods returns an empty list on failure, so a
                            // read error looks the same as a device with no OTP credentials.
                            if (GetListOfHwOtpAuthMethods().Count > 0)
                            {
                                FidoAuthenticatorModel.OtpCredentialStatus = Lang.Resources.OtpYesText;
                            }
                            else
                            {
                                if (culture1 != null && culture1.Name.Contains("zh"))
                                {
                                    FidoAuthenticatorModel.OtpCredentialStatus ="无";
                                }
                                else
                                {
                                    FidoAuthenticatorModel.OtpCredentialStatus = "N/A";
                                }
                            }
                        }
                        else
                        {
                            if (culture1 != null && culture1.Name.Contains("zh"))
                            {
                                FidoAuthenticatorModel.OtpCredentialStatus = "无";
                                FidoAuthenticatorModel.BatteryStatus ="无";
                            }
                            else
                            {
                                FidoAuthenticatorModel.OtpCredentialStatus ="N/A";
                                FidoAuthenticatorModel.BatteryStatus = "N/A";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.LogError("Exception Occured : " + ex.StackTrace);
                    UpdateUIWhenExceptionOccured();
                }
            }
        }

        /// <summary>
        /// Shortens a long serial number for display and keeps the full value for a tooltip. A
        /// serial over 17 characters becomes " ..." plus its last 17 characters, so the
        /// 20-character "ABCDEFGHIJKLMNOPQRST" becomes " ...DEFGHIJKLMNOPQRST". Shorter serials
        /// stay as they are and the tooltip is hidden. An empty or null serial becomes the
        /// placeholder text. Any exception is swallowed, leaving the fields as they were at that
        /// point.
        /// </summary>
        private void UpdateSerialNumber()
        {
            try
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                if (string.IsNullOrEmpty(FidoAuthenticatorModel.SerialNumber))
                {
                    if (culture != null && culture.Name.Contains("zh"))
                    {
                        FidoAuthenticatorModel.SerialNumber ="无";
                    }
                    else
                    {
                        FidoAuthenticatorModel.SerialNumber ="N/A";
                    }
                }
                else
                {
                    if (FidoAuthenticatorModel.SerialNumber.Length > 17)
                    {
                        FidoAuthenticatorModel.SerialNumberFullName = FidoAuthenticatorModel.SerialNumber;
                        FidoAuthenticatorModel.SerialNumber = " ..." + FidoAuthenticatorModel.SerialNumber.Substring(Math.Max(0, FidoAuthenticatorModel.SerialNumber.Length - 17));
                        FidoAuthenticatorModel.IsSerialNumberToolTipVisible = true;
                    }
                    else
                    {
                        FidoAuthenticatorModel.SerialNumberFullName = string.Empty;
                        FidoAuthenticatorModel.IsSerialNumberToolTipVisible = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts a 60-second countdown for the user to remove and reinsert the key after a reset.
        /// Each call makes a new DispatcherTimer and stores it in resetKeyTimer, which
        /// StopResetTimer and the tick handler use to stop it. Ticks run on the dispatcher thread,
        /// so the handler can change view state.
        /// </summary>
        public void StartTimerForReset()
        {
            resetKeyTimer = new DispatcherTimer();
            _PendingSeconds = 60;
            resetKeyTimer.Interval = TimeSpan.FromSeconds(1);
            resetKeyTimer.Tick += ReinsertKeyTimerMethod;
            resetKeyTimer.Start();
        }

        /// <summary>
        /// Decrements _PendingSeconds once per tick. Starting at 60, the ticks see 60 down to 1, so
        /// the timeout branch runs on the 61st tick, about 61 seconds after start. If
        /// IsRemoveReinsertSuccess is still false at that point, it navigates with
        /// IsResetErrorOccurred set. It goes home when the service lists no authenticators, and to
        /// the authenticators list otherwise, which is also the choice when mfaSecurIDService is
        /// null.
        /// </summary>
        private async void ReinsertKeyTimerMethod(object sender, EventArgs e)
        {
            if (_PendingSeconds <= 0)
            {
                // Once the timer has been cleared, here or by StopResetTimer, this null check
                // stops a later tick from navigating again.
                if (resetKeyTimer != null)
                {
                    resetKeyTimer.Stop();
                    resetKeyTimer.Tag = null;
                    resetKeyTimer = null;
                    if (!IsRemoveReinsertSuccess)
                    {
                        DialogNavigateParameter param = new DialogNavigateParameter()
                        {
                            IsResetErrorOccurred = true
                        };
                        if ((mfaSecurIDService != null) && (mfaSecurIDService.GetAuthenticators().Length == 0))
                        {
                            await NavigationService.Navigate<HomeViewModel, BaseMfaAuthViewModelParam>(param);
                        }
                        else
                        {
                            await NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(param);
                        }
                    }
                }
            }
            // Runs on every tick, including the one that stops the timer, so the counter ends
            // below zero.
            _PendingSeconds--;
        }

        /// <summary>
        /// Stops and forgets the reset countdown, after which no timeout navigation happens.
        /// Calling it when no timer is running does nothing.
        /// </summary>
        public void StopResetTimer()
        {
            if (resetKeyTimer != null)
            {
                resetKeyTimer.Stop();
                resetKeyTimer.Tag = null;
                resetKeyTimer = null;
            }
        }

        /// <summary>
        /// Creates Ds100AuthenticatorModel on first use and hands it the OTP credential list to
        /// show. Errors are logged and the old list stays in place.
        /// </summary>
        private void UpdateDs100CredentialsList(List<HwOtpAuthMethod> hwOtpAuthMethods)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), nameof(UpdateDs100CredentialsList)))
            {
                try
                {
                    if (Ds100AuthenticatorModel == null)
                    {
                        Ds100AuthenticatorModel = new Ds100AuthenticatorModel();
                    }
                    Ds100AuthenticatorModel.UpdateCredentialsList(hwOtpAuthMethods);
                }
                catch (Exception ex)
                {
                    log.LogError("Caught Exception: " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Removes the selected OTP credential from the DS100 device, and does nothing when no
        /// credential is selected. The list is re-enabled and the delete warning hidden before the
        /// call. On success, one fresh read of the device's OTP methods feeds both the credential
        /// list and the OTP status text, so the two agree. Any other status navigates away with the
        /// registration-failed message.
        /// </summary>
        private async void DeleteDs100Credential()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), nameof(DeleteDs100Credential)))
            {
                if (Ds100AuthenticatorModel.SelectedDs100Credential != null)
                {
                    try
                    {
                        SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                        DisposeCancellationToken();
                        Ds100AuthenticatorModel.IsDs100ListViewEnabled = true;
                        Ds100AuthenticatorModel.IsDeleteOtpCredWarningVisible = false;
                        log.LogInfo("User selected the Credential :" + Ds100AuthenticatorModel.SelectedDs100Credential.Ds100CredentialId + ", and clicked Continue.");
                        // The remove request carries only the selected credential's auth method.
                        var request = new RemoveAuthMethodsRequest(new List<AuthMethod>() { Ds100AuthenticatorModel.SelectedDs100Credential.HwOtpAuthMethod }.ToArray());
                        MfaStatus mfaStatus = await MfaSecurID.GetInstance().UpdateAuthenticator(DS100Authenticator, request);
                        if (mfaStatus == MfaStatus.Success)
                        {
                            List<HwOtpAuthMethod> hwOtpAuthMethods = GetListOfHwOtpAuthMethods();
                            UpdateDs100CredentialsList(hwOtpAuthMethods);
                            UpdateOtpCredentialStatus(hwOtpAuthMethods);
                        }
                        else
                        {
                            log.LogError($"Error occured during Deletion of Credential from the list. Mfastatus : {mfaStatus}");
                            DialogNavigateParameter param = new DialogNavigateParameter()
                            {
                                Message = Lang.Resources.Ds100RegFailed,
                                IsDialogWithNoHeaderVisible = true
                            };
                            if ((mfaSecurIDService != null) && (mfaSecurIDService.GetAuthenticators().Length == 0))
                            {
                                await NavigationService.Navigate<HomeViewModel, BaseMfaAuthViewModelParam>(param);
                            }
                            else
                            {
                                await NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(param);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.LogError("Exception Occured: " + ex.StackTrace);
                        UpdateUIWhenExceptionOccured();
                    }
                }
            }
        }

        /// <summary>
        /// Collects the auth methods on DS100Authenticator that are HwOtpAuthMethod and skips other
        /// kinds. It never returns null: on an exception it logs the message and returns what was
        /// gathered so far, which may be empty.
        /// </summary>
        private List<HwOtpAuthMethod> GetListOfHwOtpAuthMethods()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), nameof(GetListOfHwOtpAuthMethods)))
            {
                List<HwOtpAuthMethod> hwOtpAuthMethods = new List<HwOtpAuthMethod>();
                try
                {
                    foreach (var authMethod in DS100Authenticator.GetAuthMethods())
                    {
                        if (authMethod is HwOtpAuthMethod)
                            hwOtpAuthMethods.Add((HwOtpAuthMethod)authMethod);
                    }
                }
                catch (Exception ex)
                {
                    log.LogError("Exception Occured during GetListOfHwOtpAuthMethods: Exception : " + ex.Message);
                }
                return hwOtpAuthMethods;
            }
        }

        /// <summary>
        /// Sets the OTP status to the yes text when the list has any entry, and otherwise to the
        /// culture's placeholder. This is the same rule SetProperties applies; exceptions are
        /// swallowed.
        /// </summary>
        private void UpdateOtpCredentialStatus(List<HwOtpAuthMethod> hwOtpAuthMethods)
        {
            try
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                if (culture != null && culture.Name.Contains("zh"))
                {
                    FidoAuthenticatorModel.OtpCredentialStatus = hwOtpAuthMethods.Count > 0 ? Lang.Resources.OtpYesText : "无";
                }
                else
                {
                    FidoAuthenticatorModel.OtpCredentialStatus = hwOtpAuthMethods.Count > 0 ? Lang.Resources.OtpYesText : "N/A";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the selected credential for its tenant URL and opens it in the browser. It needs
        /// both a selected credential and that credential's auth method, and a null URL silently
        /// does nothing. A new CancellationTokenSource is stored in the field for the lookup.
        /// Exceptions, including ones rethrown by OpenLinkWithDefaultBrowser, are logged and switch
        /// the UI to the error state.
        /// </summary>
        private async void OpenRespectiveTenantMyPage()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), nameof(OpenRespectiveTenantMyPage)))
            {
                try
                {
                    if ((Ds100AuthenticatorModel.SelectedDs100Credential != null) && (Ds100AuthenticatorModel.SelectedDs100Credential.HwOtpAuthMethod != null))
                    {
                        SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.Ds100Page;
                        cancellationTokenSource = new CancellationTokenSource();
                        String tenantUrl = await Ds100AuthenticatorModel.SelectedDs100Credential.HwOtpAuthMethod.GetTenantUrl(cancellationTokenSource.Token);
                        if (tenantUrl != null)
                        {
                            OpenLinkWithDefaultBrowser(tenantUrl);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.LogError("Exception Occured: " + ex.Message);
                    UpdateUIWhenExceptionOccured();
                }
            }
        }

        /// <summary>
        /// Opens only absolute http or https URLs; anything else is logged and ignored.
        /// </summary>
        private void OpenLinkWithDefaultBrowser(String tenantUrl)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), nameof(OpenLinkWithDefaultBrowser)))
            {
                try
                {
                    if (Uri.TryCreate(tenantUrl, UriKind.Absolute, out Uri result)
                           && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps))
                    {
                        // Process.Start with a plain URL string depends on shell execution. Where
                        // that is off by default, as on .NET Core, the call throws and control
                        // goes to the catch block.
                        Process.Start(tenantUrl);
                    }
                    else
                    {
                        log.LogError("URL is invalid.Returning null.");
                    }
                }
                catch
                {
                    // On Windows the URL is checked again, because result from the try block is
                    // out of scope here. It is then started with UseShellExecute set so the
                    // system's default browser handles it. On other platforms the exception is
                    // rethrown to the caller.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        if (Uri.TryCreate(tenantUrl, UriKind.Absolute, out Uri result)
                            && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps))
                        {
                            Process.Start(new ProcessStartInfo(tenantUrl)
                            {
                                UseShellExecute = true
                            });
                        }
                        else
                        {
                            log.LogError("Caught. URL is invalid.Returning.");
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
        #endregion

    }
}
