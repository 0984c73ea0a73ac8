/*
 * Holds the bindable state for one multi-factor authenticator entry in a WPF view: visibility
 * flags, display text, icons, commands and token details. Almost every setter stores its backing
 * field and then raises PropertyChanged through OnPropertyChanged so bound controls re-read the
 * value. A few setters do more. OtpRemainingTime asks for the next tokencode when it reaches zero,
 * and the two FedRamp code setters switch SecurIDApproveButtonEnabled on or off. Dispose cancels
 * and releases the two cancellation sources. RemoveReferencesToStrings clears display strings both
 * on this model and on FidoAuthenticatorModel.
 */
using MvvmCross.Commands;
using EVREREN.SecurID;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace PrivoDor.Core.Models
{
    public partial class MfaAuthenticatorModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Sets display text, automation names, tags and icon paths to null, on this model and on
        /// FidoAuthenticatorModel. Each assignment to this model's own properties goes through its
        /// setter, so PropertyChanged fires once per property and bound controls show empty
        /// content. Not every string is cleared. Tokencode, FriendlyName, SecurIDFedRampTextLabel,
        /// SecurIDFedRampCodeLabel and the copy, edit, done, delete and info icons all keep their
        /// values.
        /// </summary>
        public void RemoveReferencesToStrings()
        {
            AuthenticatorAutomationName = null;
            InfoButtonAutomationName = null;
            // FidoAuthenticatorModel is dereferenced here with no null check. If it is null, the
            // method throws at this point, after the first two properties on this model have
            // already been cleared.
            FidoAuthenticatorModel.CloseButtonAutomationName = null;
            EditNameButtonAutomationName = null;
            DoneEditNameButtonAutomationName = null;
            DeleteButtonAutomationName = null;
            BackBtnAutomationName = null;
            FidoAuthenticatorModel.ManageFirmwareBtnContent = null;
            FidoAuthenticatorModel.FidoPinBlockedStatus = null;
            FidoAuthenticatorModel.FidoPinBlockedStatusValue = null;
            ViewStTokencodeBtnContent = null;
            TokenExpiredOrTag = null;
            TokenExpirationViewDetailsBtnContent = null;
            CasCredentialCloudIcon = null;
            CasPushNotificationDeviceIcon = null;
            CasPushNotificationDateTimeIcon = null;
            CasPushNotificationOrgIdIcon = null;
            CasPushNotificationEmailIdIcon = null;
            WarningMessageIcon = null;
            TokenBeingExpiredNotifImage = null;
            FidoAuthenticatorModel.SetFidoPinHeaderText = null;
            FidoAuthenticatorModel.EnterFidoSetPinTag = null;
            FidoAuthenticatorModel.ConfirmFidoSetPinTag = null;
            FidoAuthenticatorModel.BackBtnContent = null;
            FidoAuthenticatorModel.SetFidoPinSubmitBtnContent = null;
            FidoAuthenticatorModel.SetFidoPinContent = null;
            FidoAuthenticatorModel.ChangeFidoPinEditHeaderText = null;
            FidoAuthenticatorModel.ChangeFidoPinEditContent = null;
            FidoAuthenticatorModel.ChangeFidoCurrentPinTag = null;
            FidoAuthenticatorModel.FidoCurrentPinErrorToolTipText = null;
            FidoAuthenticatorModel.ChangeFidoNewPinTag = null;
            FidoAuthenticatorModel.ChangeFidoConfirmNewPinTag = null;
            FidoAuthenticatorModel.ChangeFidoPinSubmitBtnContent = null;
            FidoAuthenticatorModel.ResetEditPanelHeaderText = null;
            FidoAuthenticatorModel.ResetKeyInfoSubHeadingText = null;
            FidoAuthenticatorModel.ResetCancelBtnContent = null;
            FidoAuthenticatorModel.ResetSubmitBtnContent = null;
            FidoAuthenticatorModel.FidoPinNotSetTextInManage = null;
            FidoAuthenticatorModel.FidoPinNotSetTextInManageValue = null;
            FidoAuthenticatorModel.SetFidoPinBtnContent = null;
            FidoAuthenticatorModel.FidoPinSetTextInManage = null;
            FidoAuthenticatorModel.FidoPinSetTextInManageValue = null;
            FidoAuthenticatorModel.ChangeFidoPinBtnContent = null;
            FidoAuthenticatorModel.FidoKeyResetTextInManage = null;
            FidoAuthenticatorModel.FidoResetTextInManageContent = null;
            FidoAuthenticatorModel.ResetKeyBtnContent = null;
            FidoAuthenticatorModel.FidoDS100ImageAutomationName = null;
            FidoAuthenticatorModel.FidoAuthenticatorNameDuringEdit = null;
            FidoAuthenticatorModel.Ds100CancelManageBtn = null;
            FidoAuthenticatorModel.FidoInformationBtnContent = null;
            FidoAuthenticatorModel.ManageOtpBtnContent = null;
            FidoAuthenticatorModel.SerialNumberLabel = null;
            FidoAuthenticatorModel.SerialNumberFullName = null;
            FidoAuthenticatorModel.FidoPinStatusLabel = null;
            FidoAuthenticatorModel.OtpCredentialStatusLabel = null;
            FidoAuthenticatorModel.FirmwareVersionLabel = null;
            FidoAuthenticatorModel.BatteryStatusLabel = null;
            FidoAuthenticatorModel.FidoU2fManageText = null;
            FidoAuthenticatorModel.FidoU2fManageExtendedText = null;
            FidoAuthenticatorModel.ManageAccountBtnContent = null;
            CasPushNotificationDenyButtonText = null;
            CasPushNotificationApproveButtonText = null;
            CasPushNotificationBiometricsButtonText = null;
            SecurIDFedRampInputLabel = null;
            SecurIDFedRampInputCodeTag = null;
            SecurIDFedRampConfirmCodeLabel = null;
        }

        /// <summary>
        /// Like most properties here, the setter raises PropertyChanged on every assignment, even
        /// when the value is unchanged. Writing the same value again still makes bindings refresh.
        /// </summary>
        public bool IsMfaAuthenticatorVisible { get => _isMfaAuthenticatorVisible; set { _isMfaAuthenticatorVisible = value; OnPropertyChanged(nameof(IsMfaAuthenticatorVisible)); } }

        public bool IsVisibleToUser { get => _isVisibleToUser; set { _isVisibleToUser = value; OnPropertyChanged(nameof(IsVisibleToUser)); } }

        /// <summary>
        /// This is an auto-property with no change notification, so a bound view only sees the
        /// value it had when it last read it.
        /// </summary>
        public bool IsPreviousVisible { get; set; }

        public bool IsFidoAuthenticatorVisible { get => _isFidoAuthenticatorVisible; set { _isFidoAuthenticatorVisible = value; OnPropertyChanged(nameof(IsFidoAuthenticatorVisible)); } }

        public bool IsSoftwareTokenVisible { get => _isSoftwareTokenVisible; set { _isSoftwareTokenVisible = value; OnPropertyChanged(nameof(IsSoftwareTokenVisible)); } }
        public string AuthenticatorAutomationName { get => _authenticatorAutomationName; set { _authenticatorAutomationName = value; OnPropertyChanged(nameof(AuthenticatorAutomationName)); } }
        public string AuthenticatorCounter { get => _authenticatorCounter; set { _authenticatorCounter = value; OnPropertyChanged(nameof(AuthenticatorCounter)); } }
        public string InfoButtonAutomationName { get => _infoButtonAutomationName; set { _infoButtonAutomationName = value; OnPropertyChanged(nameof(InfoButtonAutomationName)); } }

        public string EditNameButtonAutomationName
        {
            get => _editNameButtonAutomationName; set
            { _editNameButtonAutomationName = value; OnPropertyChanged(nameof(EditNameButtonAutomationName)); }
        }

        public string DoneEditNameButtonAutomationName
        {
            get => _doneEditNameButtonAutomationName; set
            { _doneEditNameButtonAutomationName = value; OnPropertyChanged(nameof(DoneEditNameButtonAutomationName)); }
        }

        public string DeleteButtonAutomationName { get => _deleteButtonAutomationName; set { _deleteButtonAutomationName = value; OnPropertyChanged(nameof(DeleteButtonAutomationName)); } }


        //For CTKIP Without AC
        public bool IsSoftwareTokenCtkipWithoutAc { get; set; }
        /// <summary>
        /// These CTKIP-without-activation-code values are plain auto-properties, like the flag
        /// above. They carry state between steps without notifying a view, so changing them does
        /// not refresh any binding.
        /// </summary>
        public string ActivationCodeEnteredByUser { get; set; }
        public string CtkipUrlWithoutAc { get; set; }
        public bool IsUserAcceptedToOverwrite { get; set; }

        public MfaStatus MfaStatus { get; set; }
        public bool CanceledFromActivationCodeView { get; set; }
        public ImportCredentialsOnLaunchConfigurationsModel ImportCredentialsOnLaunchConfigurationsModel { get; set; }
        public string CompanyName { get; set; }
        public string UserEmail { get; set; }
        public string RegistrationCode { get; set; }
        public bool IsErrorOccuredDuringDs100 { get; set; }

        public string ConfirmationCodeToBeChecked { get; set; }
        /// <summary>
        /// Unlike its neighbours in this block, PinMinLength notifies, so a view bound to it
        /// updates when the minimum is changed later.
        /// </summary>
        public int PinMinLength { get => _pinMinLength; set { _pinMinLength = value; OnPropertyChanged(nameof(PinMinLength)); } }

        //End For CTKIP Without AC

        public string FriendlyName { get => _friendlyName; set { _friendlyName = value; OnPropertyChanged(nameof(FriendlyName)); } }
        public string Email { get; set; }

        /// <summary>
        /// These hold references to the underlying authenticator objects without notification.
        /// Replacing one does not tell bound controls that anything changed.
        /// </summary>
        public MfaAuthenticator MfaAuthenticator { get; set; }
        public SoftwareTokenAuthenticator SoftwareTokenAuthenticator { get; set; }

        public string CopiedToolTipText { get => _copiedToolTipText; set { _copiedToolTipText = value; OnPropertyChanged(nameof(CopiedToolTipText)); } }
        public bool IsToolTipVisible { get => _isToolTipVisible; set { _isToolTipVisible = value; OnPropertyChanged(nameof(IsToolTipVisible)); } }
        public bool IsReadyOnly { get => _isReadyOnly; set { _isReadyOnly = value; OnPropertyChanged(nameof(IsReadyOnly)); } }

        public bool FriendlyNameButtonVisibility { get => _friendlyNameButtonVisibility; set { _friendlyNameButtonVisibility = value; OnPropertyChanged(nameof(FriendlyNameButtonVisibility)); } }

        /// <summary>
        /// The edit, done and cancel commands are supplied through these setters. Notifying on
        /// assignment lets a view that bound before the command existed pick it up once it is set.
        /// </summary>
        public IMvxCommand EditFriendlyNameBtnCommand { get => _editFriendlyNameBtnCommand; set { _editFriendlyNameBtnCommand = value; OnPropertyChanged(nameof(EditFriendlyNameBtnCommand)); } }

        public IMvxCommand DoneButtonCommand { get => _doneButtonCommand; set { _doneButtonCommand = value; OnPropertyChanged(nameof(DoneButtonCommand)); } }

        public IMvxCommand CancelEditButtonCommand { get => _cancelEditButtonCommand; set { _cancelEditButtonCommand = value; OnPropertyChanged(nameof(CancelEditButtonCommand)); } }

        /// <summary>
        /// The property name differs from its backing field (_doneFriendlyNameButtonVisibility).
        /// The event always carries the property name, which is what bindings match on. The cancel
        /// flag below follows the same pattern.
        /// </summary>
        public bool DoneEditButtonClickedVisibility { get => _doneFriendlyNameButtonVisibility; set { _doneFriendlyNameButtonVisibility = value; OnPropertyChanged(nameof(DoneEditButtonClickedVisibility)); } }

        public bool CancelEditButtonClickedVisibility { get => _cancelFriendlyNameButtonVisibility; set { _cancelFriendlyNameButtonVisibility = value; OnPropertyChanged(nameof(CancelEditButtonClickedVisibility)); } }

        public int OtpRemainingTime
        {
            get => _otpRemainingTime; set
            {
                _otpRemainingTime = value;
                OnPropertyChanged(nameof(OtpRemainingTime));
                // The zero check runs after the change is announced, so the view shows 0 before
                // the next tokencode is requested. For a countdown of 2, 1, 0, only the write of 0
                // calls CheckAndGetNextTokencode. Writing 0 twice calls it twice.
                if (_otpRemainingTime == 0)
                    CheckAndGetNextTokencode();
            }
        }

        /// <summary>
        /// The copy command reads this value. It must be non-null when the copy runs, because
        /// RemoveWhiteSpace calls ToCharArray on it.
        /// </summary>
        public string Tokencode { get => _tokencode; set { _tokencode = value; OnPropertyChanged(nameof(Tokencode)); } }

        public bool DeleteButtonVisibility { get => _deleteVisibility; set { _deleteVisibility = value; OnPropertyChanged(nameof(DeleteButtonVisibility)); } }


        public bool IsTokenCopyAnimation { get => isTokenCopyAnimation; set { isTokenCopyAnimation = value; OnPropertyChanged(nameof(IsTokenCopyAnimation)); } }

        public ICommand TokencodeClickedForCopy
        {
            get
            {
                // The command is built on first read and then reused. Assigning null through the
                // setter makes the next read build a fresh default command.
                if (_tokencodeClickedForCopy == null)
                    _tokencodeClickedForCopy = new MvxCommand(() => {
                        // Copies the tokencode with every whitespace character removed, so a
                        // displayed "123 456" lands on the clipboard as "123456".
                        Clipboard.SetText(RemoveWhiteSpace(Tokencode));
                        // Setting true and then false raises two PropertyChanged events back to
                        // back. A trigger that reacts to the change to true can start the copy
                        // animation. Because the flag ends at false, the next copy produces the
                        // same pair of events again.
                        IsTokenCopyAnimation = true;
                        IsTokenCopyAnimation = false;
                    });
                return _tokencodeClickedForCopy;
            }
            set { _tokencodeClickedForCopy = value; OnPropertyChanged(nameof(TokencodeClickedForCopy)); }
        }

        public bool PopUpVisible { get => _popUpVisible; set { _popUpVisible = value; OnPropertyChanged(nameof(PopUpVisible)); } }

        /// <summary>
        /// Each source is cancelled before it is disposed, so work observing its token sees the
        /// cancellation first. The field is then set to null, which makes a later call skip that
        /// source instead of touching a disposed object.
        /// </summary>
        public void DisposeCancellationToken()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource?.Dispose();
                cancellationTokenSource = null;
            }
            // The firmware-update source is handled on its own: either source may be null while
            // the other is active.
            if (_cancelTokenForUpdateFirmware != null)
            {
                _cancelTokenForUpdateFirmware.Cancel();
                _cancelTokenForUpdateFirmware?.Dispose();
                _cancelTokenForUpdateFirmware = null;
            }
        }

        public bool IsTokencodeUnlockVisible { get => _isTokencodeUnlockVisible; set { _isTokencodeUnlockVisible = value; OnPropertyChanged(nameof(IsTokencodeUnlockVisible)); } }

        public bool IsTokencodeLockVisible { get => _isTokencodeLockVisible; set { _isTokencodeLockVisible = value; OnPropertyChanged(nameof(IsTokencodeLockVisible)); } }

        public IMvxCommand ViewTokenCodeCommand { get => _viewTokenCodeCommand; set { _viewTokenCodeCommand = value; OnPropertyChanged(nameof(ViewTokenCodeCommand)); } }

        public string ViewTokencode { get => _viewTokencode; set { _viewTokencode = value; OnPropertyChanged(nameof(ViewTokencode)); } }
        /// <summary>
        /// Keeps only the characters for which Char.IsWhiteSpace is false, including spaces, tabs
        /// and line breaks. For example, "12 34\t56" becomes "123456". A null input throws from
        /// ToCharArray.
        /// </summary>
        private string RemoveWhiteSpace(string tokencode)
        {
            return new string(tokencode.ToCharArray()
                .Where(c => !Char.IsWhiteSpace(c))
                .ToArray());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event synchronously on the caller's thread, and does nothing when no handler
        /// is attached. Setters called from a worker thread therefore notify from that thread.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Disposal only cancels and releases the cancellation sources; strings and commands are
        /// left as they are. Because those fields are nulled, calling Dispose again does nothing
        /// further.
        /// </summary>
        public void Dispose()
        {
            DisposeCancellationToken();
        }

        public bool IsOpen { get => _isOpen; set { _isOpen = value; OnPropertyChanged(nameof(IsOpen)); } }
        public string TokenSerialNumber { get { return _tokenSerialNumber; } set { _tokenSerialNumber = value; OnPropertyChanged(nameof(TokenSerialNumber)); } }
        public string TenantAlias { get => __tenantAlias; set { __tenantAlias = value; OnPropertyChanged(nameof(TenantAlias)); } }
        public string TokenExpirationDate { get { return _tokenExpirationDate; } set { _tokenExpirationDate = value; OnPropertyChanged(nameof(TokenExpirationDate)); } }
        public string DeviceName { get { return _deviceName; } set { _deviceName = value; OnPropertyChanged(nameof(DeviceName)); } }
        /// <summary>
        /// These two visibility flags are auto-properties without notification. They must be set
        /// before the view reads them to have any effect.
        /// </summary>
        public bool TokenSerialNumberLabelTextVisibility { get; set; }
        public bool TokenExpirationDateLabelTextVisibility { get; set; }

        public double TokenInfoPopupHeight { get => _tokenInfoPopupHeight; set { _tokenInfoPopupHeight = value; OnPropertyChanged(nameof(TokenInfoPopupHeight)); } }

        /// <summary>
        /// None of the icon properties in this group is cleared by RemoveReferencesToStrings,
        /// unlike the Cas push-notification icons further down.
        /// </summary>
        public string CopyIcon { get => _copyIcon; set { _copyIcon = value; OnPropertyChanged(nameof(CopyIcon)); } }

        public string EditIcon { get => _editIcon; set { _editIcon = value; OnPropertyChanged(nameof(EditIcon)); } }

        public string DoneIcon { get => _doneIcon; set { _doneIcon = value; OnPropertyChanged(nameof(DoneIcon)); } }

        public string DeleteIcon { get => _deleteIcon; set { _deleteIcon = value; OnPropertyChanged(nameof(DeleteIcon)); } }
        public string TokenInfoIcon { get => _tokenInfoIcon; set { _tokenInfoIcon = value; OnPropertyChanged(nameof(TokenInfoIcon)); } }
        public string NextTokenCodeBtnIcon { get => _NextTokenCodeBtnIcon; set { _NextTokenCodeBtnIcon = value; OnPropertyChanged(nameof(NextTokenCodeBtnIcon)); } }

        //Push notification

        public string SecurIDPushNotificationText { get => _securIDPushNotificationText; set { _securIDPushNotificationText = value; OnPropertyChanged(nameof(SecurIDPushNotificationText)); } }

        public bool SecurIDPushNotificationSignLabelVisibility { get => _securIDPushNotificationSignLabelVisibility; set { _securIDPushNotificationSignLabelVisibility = value; OnPropertyChanged(nameof(SecurIDPushNotificationSignLabelVisibility)); } }

        public bool SecurIDAuthTokenInfoButtonVisibility { get => _securIDAuthTokenInfoButtonVisibility; set { _securIDAuthTokenInfoButtonVisibility = value; OnPropertyChanged(nameof(SecurIDAuthTokenInfoButtonVisibility)); } }
        //FedRamp Auth
        public string SecurIDFedRampTextLabel { get => _securIDFedRampTextLabel; set { _securIDFedRampTextLabel = value; OnPropertyChanged(nameof(SecurIDFedRampTextLabel)); } }

        public bool SecurIDFedRampTextLabelVisibility { get => _securIDFedRampTextLabelVisibility; set { _securIDFedRampTextLabelVisibility = value; OnPropertyChanged(nameof(SecurIDFedRampTextLabelVisibility)); } }

        public string SecurIDFedRampCodeLabel { get => _securIDFedRampCodeLabel; set { _securIDFedRampCodeLabel = value; OnPropertyChanged(nameof(SecurIDFedRampCodeLabel)); } }

        public bool SecurIDFedRampCodeLabelVisibility { get => _securIDFedRampCodeLabelVisibility; set { _securIDFedRampCodeLabelVisibility = value; OnPropertyChanged(nameof(SecurIDFedRampCodeLabelVisibility)); } }

        /// <summary>
        /// Assigning a new collection notifies the view. Adding or removing items in the existing
        /// ObservableCollection raises its own collection-changed events without going through this
        /// setter.
        /// </summary>
        public ObservableCollection<PushNotificationSelectionData> SecurIDFedRampConfirmCodesList { get => _securIDFedRampConfirmCodesList; set { _securIDFedRampConfirmCodesList = value; OnPropertyChanged(nameof(SecurIDFedRampConfirmCodesList)); } }

        public bool SecurIDFedRampConfirmCodesListVisibility { get => _securIDFedRampConfirmCodesListVisibility; set { _securIDFedRampConfirmCodesListVisibility = value; OnPropertyChanged(nameof(SecurIDFedRampConfirmCodesListVisibility)); } }

        public PushNotificationSelectionData SecurIDFedRampSelectedConfirmCode
        {
            get => _securIDFedRampselectedConfirmCode; set { _securIDFedRampselectedConfirmCode = value;
            // Any non-null selection enables Approve and clearing the selection disables it,
            // whatever the entry holds. Approve's notification goes out before the selection's
            // own.
            if (value != null)
            {

             SecurIDApproveButtonEnabled = true; 
            }
            else
            {

             SecurIDApproveButtonEnabled = false; 
            }
            OnPropertyChanged(nameof(SecurIDFedRampSelectedConfirmCode));
            }
        }

        public AuthChallengeConfirmationMethod SecurIDFedRampConfirmationMethod { get => _securIDFedRampConfirmationMethod; set { _securIDFedRampConfirmationMethod = value; OnPropertyChanged(nameof(SecurIDFedRampConfirmationMethod)); } }

        public string SecurIDFedRampInputCode
        {
            get => _securIDFedRampInputCode;
            set
            {
                _securIDFedRampInputCode = value;
                // IsNullOrEmpty treats a single space as a filled code, so " " enables Approve,
                // while "" or null disables it. The length is not compared with
                // SecurIDFedRampInputCodeLength. This setter and SecurIDFedRampSelectedConfirmCode
                // write the same flag, so the last write wins. For example, picking a confirm code
                // and then clearing the input leaves Approve disabled.
                if (!string.IsNullOrEmpty(_securIDFedRampInputCode))
                {
                    SecurIDApproveButtonEnabled = true;
                }
                else
                {
                    SecurIDApproveButtonEnabled = false;
                }
                OnPropertyChanged(nameof(SecurIDFedRampInputCode));
            }
        }

        public bool SecurIDFedRampInputCodeVisibility { get => _securIDFedRampInputCodeVisibility; set { _securIDFedRampInputCodeVisibility = value; OnPropertyChanged(nameof(SecurIDFedRampInputCodeVisibility)); } }

        /// <summary>
        /// This only stores and announces the expected length. The input code setter above does not
        /// check against it.
        /// </summary>
        public int SecurIDFedRampInputCodeLength { get => _securIDFedRampInputCodeLength; set { _securIDFedRampInputCodeLength = value; OnPropertyChanged(nameof(SecurIDFedRampInputCodeLength)); } }

        public string SecurIDPushNotificationDeviceLabel { get => _securIDPushNotificationDeviceLabel; set { _securIDPushNotificationDeviceLabel = value; OnPropertyChanged(nameof(SecurIDPushNotificationDeviceLabel)); } }

        public bool SecurIDPushNotificationDeviceLabelVisibility { get => _securIDPushNotificationDeviceLabelVisibility; set { _securIDPushNotificationDeviceLabelVisibility = value; OnPropertyChanged(nameof(SecurIDPushNotificationDeviceLabelVisibility)); } }

        public string SecurIDPushNotificationDateLabel { get => _securIDPushNotificationDateLabel; set { _securIDPushNotificationDateLabel = value; OnPropertyChanged(nameof(SecurIDPushNotificationDateLabel)); } }

        public string SecurIDPushNotificationOrgIdLabel { get => _securIDPushNotificationOrgIdLabel; set { _securIDPushNotificationOrgIdLabel = value; OnPropertyChanged(nameof(SecurIDPushNotificationOrgIdLabel)); } }

        public string SecurIDPushNotificationEmailIdLabel
        {
            get => _securIDPushNotificationEmailIdLabel;
            set
            {
                _securIDPushNotificationEmailIdLabel = value;
                OnPropertyChanged(nameof(SecurIDPushNotificationEmailIdLabel));
            }
        }


        public string SecurIDFedRampConfirmCodeLabel
        {
            get => _securIDFedRampConfirmCodeLabel;
            set
            {
                _securIDFedRampConfirmCodeLabel = value;
                OnPropertyChanged(nameof(SecurIDFedRampConfirmCodeLabel));
            }
        }

        public bool SecurIDPushNotificationDateLabelVisibility { get => _securIDPushNotificationDateLabelVisibility; set { _securIDPushNotificationDateLabelVisibility = value; OnPropertyChanged(nameof(SecurIDPushNotificationDateLabelVisibility)); } }

        public bool SecurIDPushNotificationDenyButtonVisibility { get => _securIDPushNotificationDenyButtonVisibility; set { _securIDPushNotificationDenyButtonVisibility = value; OnPropertyChanged(nameof(SecurIDPushNotificationDenyButtonVisibility)); } }

        public bool SecurIDPushNotificationUseBiometricButtonVisibility { get => _securIDPushNotificationUseBiometricButtonVisibility; set { _securIDPushNotificationUseBiometricButtonVisibility = value; OnPropertyChanged(nameof(SecurIDPushNotificationUseBiometricButtonVisibility)); } }

        public bool SecurIDPushNotificationApproveButtonVisibility { get => _securIDPushNotificationApproveButtonVisibility; set { _securIDPushNotificationApproveButtonVisibility = value; OnPropertyChanged(nameof(SecurIDPushNotificationApproveButtonVisibility)); } }

        /// <summary>
        /// This flag is set by the selected-confirm-code and input-code setters as well as
        /// directly. Its value reflects whichever of them ran last.
        /// </summary>
        public bool SecurIDApproveButtonEnabled { get => _securIDApproveButtonEnabled; set { _securIDApproveButtonEnabled = value; OnPropertyChanged(nameof(SecurIDApproveButtonEnabled)); } }

        public bool IsEmailIDVisible { get { return _IsEmailIDVisible; } set { _IsEmailIDVisible = value; OnPropertyChanged(nameof(IsEmailIDVisible)); } }

        public IMvxCommand PushNotificationDeny { get => _pushNotificationDeny; set { _pushNotificationDeny = value; OnPropertyChanged(nameof(PushNotificationDeny)); } }

        public IMvxCommand PushNotificationApprove { get => _pushNotificationApprove; set { _pushNotificationApprove = value; OnPropertyChanged(nameof(PushNotificationApprove)); } }

        public IMvxCommand PushNotificationUseBiometric { get => _pushNotificationUseBiometric; set { _pushNotificationUseBiometric = value; OnPropertyChanged(nameof(PushNotificationUseBiometric)); } }

        /// <summary>
        /// The setter swaps the SecureString reference and notifies, leaving the previous instance
        /// untouched.
        /// </summary>
        public SecureString ProtectedPin { get => _protectedPin; set { _protectedPin = value; OnPropertyChanged(nameof(ProtectedPin)); } }

        public bool IsEditViewForFriendlyNameVisible { get => _isEditViewForFriendlyNameVisible; set { _isEditViewForFriendlyNameVisible = value; OnPropertyChanged(nameof(IsEditViewForFriendlyNameVisible)); } }

        public bool IsNonEditViewForFriendlyNameVisible { get => _isNonEditViewForFriendlyNameVisible; set { _isNonEditViewForFriendlyNameVisible = value; OnPropertyChanged(nameof(IsNonEditViewForFriendlyNameVisible)); } }

        public bool IsInfoPopUpVisible { get => _isInfoPopUpVisible; set { _isInfoPopUpVisible = value; OnPropertyChanged(nameof(IsInfoPopUpVisible)); } }

        /// <summary>
        /// This auto-property has no change notification, unlike IsInfoPopUpVisible above, so
        /// toggling it does not refresh a bound view on its own.
        /// </summary>
        public bool IsStInfoPopUpVisible { get; set; }

        public bool BringInfoBtnToFocus { get => _bringInfoBtnToFocus; set { _bringInfoBtnToFocus = value; OnPropertyChanged(nameof(BringInfoBtnToFocus)); } }

        /// <summary>
        /// This command takes an object parameter, which is passed through from the view's
        /// CommandParameter.
        /// </summary>
        public IMvxCommand<object> DeleteButtonClicked { get => _deleteButtonClicked; set { _deleteButtonClicked = value; OnPropertyChanged(nameof(DeleteButtonClicked)); } }

        public bool IsReEnterPinVisible { get => _isReEnterPinVisible; set { _isReEnterPinVisible = value; OnPropertyChanged(nameof(IsReEnterPinVisible)); } }
        public string ReEnterPinBtnText { get => _ReEnterPinBtnText; set { _ReEnterPinBtnText = value; OnPropertyChanged(nameof(ReEnterPinBtnText)); } }

        public bool IsNextTokenCodeBtnEnabled { get => _isNextTokenCodeBtnEnabled; set { _isNextTokenCodeBtnEnabled = value; OnPropertyChanged(nameof(IsNextTokenCodeBtnEnabled)); } }

        public string NextTokenCodeBtnToolTip { get => _nextTokenToolTip; set { _nextTokenToolTip = value; OnPropertyChanged(nameof(NextTokenCodeBtnToolTip)); } }

        public IMvxCommand EnterPressedByUserDuringMfaNameChangeCommand { get => _enterPressedByUserDuringMfaNameChangeCommand; set { _enterPressedByUserDuringMfaNameChangeCommand = value; OnPropertyChanged(nameof(EnterPressedByUserDuringMfaNameChangeCommand)); } }
        /// <summary>
        /// These Cas push-notification icon paths are among the strings cleared by
        /// RemoveReferencesToStrings.
        /// </summary>
        public string CasCredentialCloudIcon { get => _casCredentialCloudIcon; set { _casCredentialCloudIcon = value; OnPropertyChanged(nameof(CasCredentialCloudIcon)); } }
        public string CasPushNotificationDeviceIcon { get => _casPushNotificationDeviceIcon; set { _casPushNotificationDeviceIcon = value; OnPropertyChanged(nameof(CasPushNotificationDeviceIcon)); } }
        public string CasPushNotificationDateTimeIcon { get => _casPushNotificationDateTimeIcon; set { _casPushNotificationDateTimeIcon = value; OnPropertyChanged(nameof(CasPushNotificationDateTimeIcon)); } }
        public string CasPushNotificationOrgIdIcon { get => _casPushNotificationOrgIdIcon; set { _casPushNotificationOrgIdIcon = value; OnPropertyChanged(nameof(CasPushNotificationOrgIdIcon)); } }
        public string CasPushNotificationEmailIdIcon { get => _casPushNotificationEmailIdIcon; set { _casPushNotificationEmailIdIcon = value; OnPropertyChanged(nameof(CasPushNotificationEmailIdIcon)); } }

        public string CasPushNotificationDenyButtonText { get => _casPushNotificationDenyButtonText; set { _casPushNotificationDenyButtonText = value; OnPropertyChanged(nameof(CasPushNotificationDenyButtonText)); } }

        public string CasPushNotificationApproveButtonText { get => _casPushNotificationApproveButtonText; set { _casPushNotificationApproveButtonText = value; OnPropertyChanged(nameof(CasPushNotificationApproveButtonText)); } }

        public string CasPushNotificationBiometricsButtonText { get => _casPushNotificationBiometricsButtonText; set { _casPushNotificationBiometricsButtonText = value; OnPropertyChanged(nameof(CasPushNotificationBiometricsButtonText)); } }

        public string SecurIDFedRampInputLabel { get => _securIDFedRampInputLabel; set { _securIDFedRampInputLabel = value; OnPropertyChanged(nameof(SecurIDFedRampInputLabel)); } }

        public string SecurIDFedRampInputCodeTag { get => _securIDFedRampInputCodeTag; set { _securIDFedRampInputCodeTag = value; OnPropertyChanged(nameof(SecurIDFedRampInputCodeTag)); } }
        public IMvxCommand<object> LoadTokenInformation { get => _loadTokenInformation; set { _loadTokenInformation = value; OnPropertyChanged(nameof(LoadTokenInformation)); } }

        public IMvxCommand OnNextTokenCodeCommand { get => _onNextTokenCodeCommand; set { _onNextTokenCodeCommand = value; OnPropertyChanged(nameof(OnNextTokenCodeCommand)); } }

        public IMvxCommand OnReEnterPinCommand { get => _onReEnterPinCommand; set { _onReEnterPinCommand = value; OnPropertyChanged(nameof(OnReEnterPinCommand)); } }
        /// <summary>
        /// Puts the software token view back into PIN entry. It marks the re-enter click, shows the
        /// PIN lock, and hides the unlock state, tokencode type, re-enter button and expiry notice.
        /// It then drops any pending next-tokencode state and clears the entered PIN.
        /// </summary>
        void OnReEnterPinClicked()
        {
            IsReEnterPinBtnClicked = true;
            IsSTPinLock = true;
            IsStPinUnlock = false;
            StIsTokencodeTypeVisible = false;
            IsReEnterPinVisible = false;
            IsTokenExpiryNotificationVisible = false;
            // This is written to the field directly rather than through a property, unlike the
            // other flags in this method.
            _IsShowingNextTokenCode = false;
            StEnterPIN = null;
            // StEnterPIN is nulled first, and then ClearStPin runs.
            ClearStPin();
        }

        /// <summary>
        /// Like the other commands here, this one is supplied from outside through the setter,
        /// which notifies so a bound button picks up the new command.
        /// </summary>
        public IMvxCommand LoadStInfoBtnCommand { get => _loadStInfoBtnCommand; set { _loadStInfoBtnCommand = value; OnPropertyChanged(nameof(LoadStInfoBtnCommand)); } }
    }
}
