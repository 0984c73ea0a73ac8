/*
 * Drives the popups shown over the list of authenticator cards: the device password prompt, the
 * information popup, the delete confirmation, the expiry details dialog and the hint about an MFA
 * credential deleted in CAS. Methods that take message objects, such as ShowPopUpDialog and
 * ShowDevicePwdPrompt, fill bound text, visibility and margin properties and disable the card list
 * through IsMfaAuthenticatorViewEnabled. The matching close and cancel methods enable the list
 * again and restore each card's IsDialogOpened highlight. The flags _IsSelectedBeforeInfoClick and
 * _anotherCardSelectedBeforeInfoClick are recorded when a popup opens and are read and cleared
 * when it closes, so an open has to come before its close. DeleteAuthenticatorClicked removes a
 * credential through MfaSecurIDService and then updates the list, the screen-capture setting,
 * local storage and the PIN database, navigating to HomeViewModel when no card is left.
 */
using GongSolutions.Wpf.DragDrop;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using EVREREN.SecurID;
using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Services;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Text.RegularExpressions;
using static System.Net.WebRequestMethods;
using File = System.IO.File;
using System.Collections.Concurrent;
using Microsoft.Win32;
using static PrivoDor.Core.ViewModels.HomeViewModel;

namespace PrivoDor.Core.ViewModels
{
    /// <summary>
    /// View model used for MfaAuthenticatorsView
    /// </summary>
    public partial class MfaAuthenticatorsViewModel : BaseViewModel<BaseMfaAuthViewModelParam>, IDropTarget, IDisposable
    {
        /// <summary>
        /// To get or Set the EnterDevicePassWord model which needs to be updated when the respective dialog is shown
        /// </summary>
        public EnterDevicePasswordModel EnterDevicePasswordModel
        {
            get { return _enterDevicePasswordModel; }
            set
            {
                // The change is raised after assignment so bindings pick up a model that
                // ShowDevicePwdPrompt has just created. Setting fields on the existing model does
                // not go through this setter.
                _enterDevicePasswordModel = value;
                RaisePropertyChanged(() => EnterDevicePasswordModel);
            }
        }

        /// <summary>
        /// This method is to show the Device Password Prompt
        /// </summary>
        /// <param name="obj"></param>
        private void ShowDevicePwdPrompt(DevicePasswordMessage obj)
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                // The model is created on the first prompt and reused afterwards. Fields from an
                // earlier prompt stay until they are overwritten below.
                if (EnterDevicePasswordModel == null)
                {
                    EnterDevicePasswordModel = new EnterDevicePasswordModel();
                }

                // Records which operation the prompt was raised for, so the password dialog
                // carries the rename, delete or view-OTP context along with the entered password.
                EnterDevicePasswordModel.DevicePasswordConfigState = obj.DevicePasswordConfigState;
                // The token id arrives as a SecureString and is converted to a plain string, so
                // the model can name the soft token that the prompt refers to.
                EnterDevicePasswordModel.UniqueDeviceId = StringUtils.SecureStringToString(obj.UniqueIdOfSoftToken);
                // Only these three states set an instruction text. Any other state leaves
                // EnterDevicePasswordInstruction at the value from an earlier prompt, or null on a
                // freshly created model.
                switch (obj.DevicePasswordConfigState)
                {
                    case DevicePasswordConfigState.UpdateFriendlyName:
                        {
                            log.LogInfo("Device Password Context NOT found. User attempting to update Friendly Name of Soft Token, showing the Prompt to enter Device Password.");
                            EnterDevicePasswordModel.EnterDevicePasswordInstruction = Resources.EnterDevicePwdDuringCredNameUpdate;
                            break;
                        }
                    case DevicePasswordConfigState.DeleteAccount:
                        {
                            log.LogInfo("Device Password Context NOT found. User attempting to Delete Soft Token, showing the Prompt to enter Device Password.");
                            EnterDevicePasswordModel.EnterDevicePasswordInstruction = Resources.EnterDevicePwdDuringDeletion;
                            break;
                        }
                    case DevicePasswordConfigState.ViewOtpForPinless:
                        {
                            log.LogInfo("Device Password Context NOT found. User attempting to View OTP of PinLess/Fobstyle Soft Token, showing the Prompt to enter Device Password.");
                            EnterDevicePasswordModel.EnterDevicePasswordInstruction = Resources.EnterDevicePasswordInstruction;
                            break;
                        }
                }

                // The card list is disabled before the dialog becomes visible, so cards cannot be
                // clicked while the prompt is open. EnableMfaAuthenticatorsView turns the list
                // back on when the user cancels.
                IsMfaAuthenticatorViewEnabled = false;
                EnterDevicePasswordModel.IsEnterDevicePasswordDialogVisible = true;
            }
        }

        /// <summary>
        /// To Eanble The MfaAuthenticator View, if the user has clicked Cancel on the Device Password Prompt
        /// or if the Delete/Rename operation was cancelled.
        /// </summary>
        /// <param name="obj"></param>
        private void EnableMfaAuthenticatorsView(CancelEnterDevicePasswordMessage obj)
        {
            using(PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                log.LogInfo("User Clicked Cancel on Device Password Prompt, hence Enabling the MfaAuthenticators View.");
                // The list is enabled and the menu message is published first, so the menu is
                // released even when the method stops early below.
                IsMfaAuthenticatorViewEnabled = true;
                ControlMenuItemMessage controlMenuItemMsg = new ControlMenuItemMessage(this, true);
                _messenger.Publish(controlMenuItemMsg);
                // If devices or the user name were removed, the list is disabled again straight
                // away. None of the cleanup or navigation below runs in that case.
                if (_isDevicesOrUsernameRemoved)
                {
                    IsMfaAuthenticatorViewEnabled = false;
                    return;
                }
                ReleaseMenuViewControls();
                // This flag is cleared before the check below. As a result, only
                // _isNotificationStillProcessing and the authenticator count decide whether
                // navigation happens.
                _isTokenImportStillProcessing = false;
                SingletonAppLaunchInfo.Instance.IsNotAppLaunchedFromStartMenu = false;
                // Example: with zero authenticators from the service and no notification being
                // processed, the user is taken to HomeViewModel. With one or more, the list stays
                // on screen.
                if ((MfaSecurIDService.GetAuthenticators().Length == 0) && (!_isTokenImportStillProcessing) && !_isNotificationStillProcessing)
                {
                    log.LogInfo("There is not a single authenticator available to display so navigationg to HomeView");
                    NavigationService.Navigate<HomeViewModel>();
                }
            }
        }

        /// <summary>
        /// Visibility of the information popup. ShowPopUpDialog sets it for the Information case
        /// and clears it for the other popup types, and TokenInformationCloseMethod hides it.
        /// </summary>
        private bool _isInfoPopUpVisible;
        /// <summary>
        /// Determine whether the info popup dialog is visible or not
        /// </summary>
        public bool IsInfoPopUpVisible
        {
            get
            {
                return _isInfoPopUpVisible;
            }
            set
            {
                _isInfoPopUpVisible = value;
                RaisePropertyChanged(() => IsInfoPopUpVisible);
            }
        }


        /// <summary>
        /// One delete popup is shared by MFA credentials and soft tokens. Only the message text
        /// differs, and it is filled in ShowPopUpDialog.
        /// </summary>
        private bool _isDeleteAuthPopUpVisible;
        /// <summary>
        /// Determine whether the delete popup dialog is visible or not
        /// </summary>
        public bool IsDeleteAuthPopUpVisible
        {
            get
            {
                return _isDeleteAuthPopUpVisible;
            }
            set
            {
                _isDeleteAuthPopUpVisible = value;
                RaisePropertyChanged(() => IsDeleteAuthPopUpVisible);
            }
        }

        private string _tokenInformationLabelText;
        /// <summary>
        /// Determine the Token Information label text
        /// </summary>
        public string TokenInformationLabelText
        {
            get
            {
                return _tokenInformationLabelText;
            }
            set
            {
                _tokenInformationLabelText = value;
                RaisePropertyChanged(() => TokenInformationLabelText);
            }
        }

        private string _deleteAuthDialogTitleText;
        /// <summary>
        /// Determine the title text for delete dialog
        /// </summary>
        public string DeleteAuthDialogTitleText
        {
            get
            {
                return _deleteAuthDialogTitleText;
            }
            set
            {
                _deleteAuthDialogTitleText = value;
                RaisePropertyChanged(() => DeleteAuthDialogTitleText);
            }
        }

        private string _deleteAuthDialogMessageText;
        /// <summary>
        /// Determine the message text for delete dialog
        /// </summary>
        public string DeleteAuthDialogMessageText
        {
            get
            {
                return _deleteAuthDialogMessageText;
            }
            set
            {
                _deleteAuthDialogMessageText = value;
                RaisePropertyChanged(() => DeleteAuthDialogMessageText);
            }
        }

        private string _deleteAuthBtnText;
        /// <summary>
        /// Determine the delete account button text
        /// </summary>
        public string DeleteAuthBtnText
        {
            get
            {
                return _deleteAuthBtnText;
            }
            set
            {
                _deleteAuthBtnText = value;
                RaisePropertyChanged(() => DeleteAuthBtnText);
            }
        }

        private string _cancelAuthBtnText;
        /// <summary>
        /// Determine the delete account cancel button text
        /// </summary>
        public string CancelAuthBtnText
        {
            get
            {
                return _cancelAuthBtnText;
            }
            set
            {
                _cancelAuthBtnText = value;
                RaisePropertyChanged(() => CancelAuthBtnText);
            }
        }

        private string _accountNameLabelName;
        /// <summary>
        /// Determine the account name label
        /// </summary>
        public string AccountNameLabelName
        {
            get
            {
                return _accountNameLabelName;
            }
            set
            {
                _accountNameLabelName = value;
                RaisePropertyChanged(() => AccountNameLabelName);
            }
        }

        /// <summary>
        /// Holds FriendlyName for an MFA credential or STFriendlyName for a soft token, chosen by
        /// the card's IsMfaAuthenticatorVisible.
        /// </summary>
        private string _authCardName;
        /// <summary>
        /// Determine the Card Name for show in info popup
        /// </summary>
        public string AuthCardName
        {
            get
            {
                return _authCardName;
            }
            set
            {
                _authCardName = value;
                RaisePropertyChanged(() => AuthCardName);
            }
        }

        /// <summary>
        /// Set to true when the information popup opens and reset to false by
        /// TokenInformationCloseMethod.
        /// </summary>
        private bool _tokenSerialNumberLabelTextVisibility;
        /// <summary>
        /// Determine the visibility of token sr. number label text
        /// </summary>
        public bool TokenSerialNumberLabelTextVisibility
        {
            get
            {
                return _tokenSerialNumberLabelTextVisibility;
            }
            set
            {
                _tokenSerialNumberLabelTextVisibility = value;
                RaisePropertyChanged(() => TokenSerialNumberLabelTextVisibility);
            }
        }

        private string _tokenSerialNumberLabelText;
        /// <summary>
        /// Determine the token sr. number label text
        /// </summary>
        public string TokenSerialNumberLabelText
        {
            get
            {
                return _tokenSerialNumberLabelText;
            }
            set
            {
                _tokenSerialNumberLabelText = value;
                RaisePropertyChanged(() => TokenSerialNumberLabelText);
            }
        }

        /// <summary>
        /// Holds the tenant alias for an MFA credential or the token serial number for a soft
        /// token. The label above it changes to match.
        /// </summary>
        private string _tokenSerialNumber;
        /// <summary>
        /// Determine the token sr. number
        /// </summary>
        public string TokenSerialNumber
        {
            get
            {
                return _tokenSerialNumber;
            }
            set
            {
                _tokenSerialNumber = value;
                RaisePropertyChanged(() => TokenSerialNumber);
            }
        }

        /// <summary>
        /// Copied from the card each time the information popup opens, and reset to false when the
        /// popup closes.
        /// </summary>
        private bool _tokenExpirationDateLabelTextVisibility;
        /// <summary>
        /// Determine the visibility of the token expiry data
        /// </summary>
        public bool TokenExpirationDateLabelTextVisibility
        {
            get
            {
                return _tokenExpirationDateLabelTextVisibility;
            }
            set
            {
                _tokenExpirationDateLabelTextVisibility = value;
                RaisePropertyChanged(() => TokenExpirationDateLabelTextVisibility);
            }
        }

        private string _tokenExpirationDateLabelText;
        /// <summary>
        /// Determine the token expiry data text
        /// </summary>
        public string TokenExpirationDateLabelText
        {
            get
            {
                return _tokenExpirationDateLabelText;
            }
            set
            {
                _tokenExpirationDateLabelText = value;
                RaisePropertyChanged(() => TokenExpirationDateLabelText);
            }
        }

        private string _tokenExpirationDate;
        /// <summary>
        /// Determine the token expiry date
        /// </summary>
        public string TokenExpirationDate
        {
            get
            {
                return _tokenExpirationDate;
            }
            set
            {
                _tokenExpirationDate = value;
                RaisePropertyChanged(() => TokenExpirationDate);
            }
        }

        private string _tokenInformationCloseBtnText;
        /// <summary>
        /// Determine the token information close button text
        /// </summary>
        public string TokenInformationCloseBtnText
        {
            get
            {
                return _tokenInformationCloseBtnText;
            }
            set
            {
                _tokenInformationCloseBtnText = value;
                RaisePropertyChanged(() => TokenInformationCloseBtnText);
            }
        }

        /// <summary>
        /// ShowPopUpDialog sets this to true and then to false at once. Each assignment raises a
        /// change notification, so the bound flag ends false and the next opening can raise the
        /// same pair of changes again.
        /// </summary>
        private bool _bringInfoBtnToFocus;
        /// <summary>
        /// Determine the focus of the info button
        /// </summary>
        public bool BringInfoBtnToFocus
        {
            get
            {
                return _bringInfoBtnToFocus;
            }
            set
            {
                _bringInfoBtnToFocus = value;
                RaisePropertyChanged(() => BringInfoBtnToFocus);
            }
        }

        /// <summary>
        /// Thickness for info dialog
        /// </summary>
        public Thickness MarginForInfoDialog
        {
            get
            {
                // Left 62, with the top taken from the card's VerticalOffsetOfInfoDialogDisplay.
                // ShowPopUpDialog sets it each time the information popup opens.
                return _marginForInfoDialog;
            }
            set
            {
                _marginForInfoDialog = value;
                RaisePropertyChanged(() => MarginForInfoDialog);
            }
        }

        /// <summary>
        /// Set each time the information popup opens, from whether CultureInfo.CurrentCulture.Name
        /// contains "de".
        /// </summary>
        private bool _isGermanLocale;
        /// <summary>
        /// Determine whether the current culture is German or not
        /// </summary>
        public bool IsGermanLocale
        {
            get
            {
                return _isGermanLocale;
            }
            set
            {
                _isGermanLocale = value;
                RaisePropertyChanged(() => IsGermanLocale);
            }
        }

        /// <summary>
        /// Thickness for delete dialog
        /// </summary>
        public Thickness MarginForDeleteDialog
        {
            get
            {
                // Left 32, with the top taken from the card's VerticalOffsetOfDeleteDialogDisplay.
                // Both delete cases set it.
                return _marginForDeleteDialog;
            }
            set
            {
                _marginForDeleteDialog = value;
                RaisePropertyChanged(() => MarginForDeleteDialog);
            }
        }

        private IMvxCommand _tokenInformationClose;
        /// <summary>
        /// Triggers when user clicks on close button in token information popup
        /// </summary>
        public IMvxCommand TokenInformationClose
        {
            get
            {
                return _tokenInformationClose;
            }
            set
            {
                _tokenInformationClose = value;
                RaisePropertyChanged(() => TokenInformationClose);
            }
        }

        private IMvxCommand _deleteAuthButtonClick;
        /// <summary>
        /// Triggers when delete button is clicked in delete dialog
        /// </summary>
        public IMvxCommand DeleteAuthButtonClick
        {
            get
            {
                return _deleteAuthButtonClick;
            }
            set
            {
                _deleteAuthButtonClick = value;
                RaisePropertyChanged(() => DeleteAuthButtonClick);
            }
        }

        private IMvxCommand _cancelDeleteAuthButtonClick;
        /// <summary>
        /// Triggers when cancel button is clicked in delete dialog
        /// </summary>
        public IMvxCommand CancelDeleteAuthButtonClick
        {
            get
            {
                return _cancelDeleteAuthButtonClick;
            }
            set
            {
                _cancelDeleteAuthButtonClick = value;
                RaisePropertyChanged(() => CancelDeleteAuthButtonClick);
            }
        }

        private string _tokenExpirationText;
        /// <summary>
        /// Token Expiration text
        /// </summary>
        public string TokenExpirationText
        {
            get
            {
                return _tokenExpirationText;
            }
            set
            {
                _tokenExpirationText = value;
                RaisePropertyChanged(() => TokenExpirationText);
            }
        }
        private string _orDisplay;
        /// <summary>
        /// Determine the "or" text to display
        /// </summary>
        public string OrDisplay
        {
            get
            {
                return _orDisplay;
            }
            set
            {
                _orDisplay = value;
                RaisePropertyChanged(() => OrDisplay);
            }
        }

        private string _tokenExpirationDescription;
        /// <summary>
        /// Token expiration description
        /// </summary>
        public string TokenExpirationDescription
        {
            get
            {
                return _tokenExpirationDescription;
            }
            set
            {
                _tokenExpirationDescription = value;
                RaisePropertyChanged(() => TokenExpirationDescription);
            }
        }

        /// <summary>
        /// Opened only by the ExpiryViewDetailsOfSoftToken case. It is closed by CloseExpiryDialog,
        /// either directly or through OnRenewalURLClick.
        /// </summary>
        private bool _isExpiryViewDetailsDialogVisible;
        /// <summary>
        /// Determine whether the View Expiry Details dialog is visible or not
        /// </summary>
        public bool IsExpiryViewDetailsDialogVisible
        {
            get
            {
                return _isExpiryViewDetailsDialogVisible;
            }
            set
            {
                _isExpiryViewDetailsDialogVisible = value;
                RaisePropertyChanged(() => IsExpiryViewDetailsDialogVisible);
            }
        }

        /// <summary>
        /// Determine the margin for the Expiry View Details Dialog
        /// </summary>
        public Thickness MarginForExpiryViewDetailsDialog
        {
            get
            {
                // Left 42, with the top taken from the card's
                // ExpiryViewDetailsDialogVerticalOffset.
                return _marginForExpiryViewDetailsDialog;
            }
            set
            {
                _marginForExpiryViewDetailsDialog = value;
                RaisePropertyChanged(() => MarginForExpiryViewDetailsDialog);
            }
        }
        /// <summary>
        /// Copied from the card when the expiry dialog opens. It decides which expiry description
        /// format ShowPopUpDialog uses.
        /// </summary>
        private bool _isTokenRenewalURLVisible;
        /// <summary>
        /// Determine whether the token renewal URL is visible or not
        /// </summary>
        public bool IsTokenRenewalURLVisible
        {
            get
            {
                return _isTokenRenewalURLVisible;
            }
            set
            {
                _isTokenRenewalURLVisible = value;
                RaisePropertyChanged(() => IsTokenRenewalURLVisible);
            }
        }
        /// <summary>
        /// Shown in the expiry dialog. OnRenewalURLClick opens
        /// SingletonGPOSettingData.Instance.RenewalURL rather than reading this property.
        /// </summary>
        private string _renewalURL;
        /// <summary>
        /// Token Renewal URL Link to display
        /// </summary>
        public string RenewalURL
        {
            get
            {
                return _renewalURL;
            }
            set
            {
                _renewalURL = value;
                RaisePropertyChanged(() => RenewalURL);
            }
        }

        private string _closeIcon;
        /// <summary>
        /// Determine the close icon
        /// </summary>
        public string CloseIcon
        {
            get
            {
                return _closeIcon;
            }
            set
            {
                _closeIcon = value;
                RaisePropertyChanged(() => CloseIcon);
            }
        }

        private IMvxCommand _closeTokenExpiryViewDetailsDialog;
        /// <summary>
        /// This command used to close the Expiry View Details dialog
        /// </summary>
        public IMvxCommand CloseTokenExpiryViewDetailsDialog
        {
            get
            {
                return _closeTokenExpiryViewDetailsDialog;
            }
            set
            {
                _closeTokenExpiryViewDetailsDialog = value;
                RaisePropertyChanged(() => CloseTokenExpiryViewDetailsDialog);
            }
        }

        private IMvxCommand _renewalURLCommand;
        /// <summary>
        /// Go to Renewal URLCommand
        /// </summary>
        public IMvxCommand RenewalURLCommand
        {
            get
            {
                return _renewalURLCommand;
            }
            set
            {
                _renewalURLCommand = value;
                RaisePropertyChanged(() => RenewalURLCommand);
            }
        }

        /// <summary>
        /// Method to open the popup dialog based on type
        /// </summary>
        /// <param name="obj">type of the popup, i.e. - info or delete</param>
        private void ShowPopUpDialog(AuthenticatorInfoMessage obj)
        {
            // The as cast yields null for a sender of another type. Member access further down
            // then throws, and the catch returns with any state already set left as it was.
            MfaAuthenticatorModel sender = obj.Sender as MfaAuthenticatorModel;
            {
                try
                {
                    // Remembered so that the close methods can restore this card's IsDialogOpened
                    // state afterwards.
                    AuthModelUnderDialogProcess = sender;
                    // Records the selection before the popup opens. If the same card was selected,
                    // _IsSelectedBeforeInfoClick is set. If a different card was selected, it
                    // loses its highlight and _anotherCardSelectedBeforeInfoClick is set. If
                    // nothing was selected, both flags stay as they were.
                    if (SelectedAuthenticator != null)
                    {
                        if (SelectedAuthenticator.Equals(AuthModelUnderDialogProcess))
                        {
                            _IsSelectedBeforeInfoClick = true;
                        }
                        else
                        {
                            SelectedAuthenticator.IsDialogOpened = false;
                            _anotherCardSelectedBeforeInfoClick = true;
                        }
                    }
                    // Each case shows one of the info, delete and expiry dialogs and hides the
                    // other two, so after any handled type exactly one of them is visible.
                    switch (obj.AuthenticatorPopUpType)
                    {
                        case AuthenticatorPopUpType.Information:
                            {
                                IsInfoPopUpVisible = true;
                                IsDeleteAuthPopUpVisible = false;
                                IsExpiryViewDetailsDialogVisible = false;
                                AccountNameLabelName = Resources.CredentialNameHeader + " :";
                                TokenSerialNumberLabelTextVisibility = true;
                                // IsMfaAuthenticatorVisible marks an MFA credential, shown with
                                // its friendly name and tenant alias. Otherwise the card is a soft
                                // token, shown with STFriendlyName and its serial number under
                                // different resource headers.
                                if (sender.IsMfaAuthenticatorVisible)
                                {
                                    TokenInformationLabelText = Resources.CasOtpInfoHeader;
                                    AuthCardName = sender.FriendlyName;
                                    TokenSerialNumberLabelText = Resources.Add_Account_Tag_AccountName + " :";
                                    TokenSerialNumber = sender.TenantAlias;
                                }
                                else
                                {
                                    TokenInformationLabelText = Resources.AmOtpInfoHeader;
                                    AuthCardName = sender.STFriendlyName;
                                    TokenSerialNumberLabelText = Resources.OnyxSerialNoLabel + " :";
                                    TokenSerialNumber = sender.TokenSerialNumber;
                                }

                                TokenExpirationDateLabelTextVisibility = sender.TokenExpirationDateLabelTextVisibility;
                                TokenExpirationDateLabelText = Resources.Mfa_Auth_Token_Info_Exp_Date + " :";
                                TokenExpirationDate = sender.TokenExpirationDate;
                                TokenInformationCloseBtnText = Resources.Close_Btn_Text;
                                // Marks the card as having an open dialog and keeps the list
                                // disabled until TokenInformationCloseMethod runs.
                                sender.IsDialogOpened = true;
                                IsMfaAuthenticatorViewEnabled = false;
                                // Toggling the flag raises two change notifications and leaves it
                                // false, so the pulse repeats each time the popup opens.
                                BringInfoBtnToFocus = true;
                                BringInfoBtnToFocus = false;
                                CultureInfo currentCulture = CultureInfo.CurrentCulture;
                                // The substring test matches any culture name containing "de". For
                                // example, "de-DE" and "de-CH" give true, and "en-US" gives false.
                                if (currentCulture != null && currentCulture.Name.Contains("de"))
                                {
                                    IsGermanLocale = true;
                                }
                                else
                                {
                                    IsGermanLocale = false;
                                }
                                // Example: a card with VerticalOffsetOfInfoDialogDisplay 120
                                // yields a margin of left 62, top 120, right 0 and bottom 0.
                                MarginForInfoDialog = new Thickness(62, sender.VerticalOffsetOfInfoDialogDisplay, 0, 0);
                                break;
                            }
                        case AuthenticatorPopUpType.DeletionOfMfa:
                            {
                                IsDeleteAuthPopUpVisible = true;
                                IsInfoPopUpVisible = false;
                                IsMfaAuthenticatorViewEnabled = false;
                                IsExpiryViewDetailsDialogVisible = false;
                                sender.IsDialogOpened = true;
                                // The card's FriendlyName fills the placeholder of the shared
                                // delete message. The soft-token case below uses STFriendlyName
                                // with the same resource.
                                DeleteAuthDialogMessageText = String.Format(Resources.Mfa_Auth_Delete_Dialog_Content, sender.FriendlyName);
                                MarginForDeleteDialog = new Thickness(32, sender.VerticalOffsetOfDeleteDialogDisplay, 0, 0);
                                break;
                            }
                        case AuthenticatorPopUpType.DeletionOfSoftToken:
                            {
                                IsDeleteAuthPopUpVisible = true;
                                IsInfoPopUpVisible = false;
                                IsMfaAuthenticatorViewEnabled = false;
                                IsExpiryViewDetailsDialogVisible = false;
                                sender.IsDialogOpened = true;
                                DeleteAuthDialogMessageText = String.Format(Resources.Mfa_Auth_Delete_Dialog_Content, sender.STFriendlyName);
                                MarginForDeleteDialog = new Thickness(32, sender.VerticalOffsetOfDeleteDialogDisplay, 0, 0);
                                break;
                            }
                        // Unlike the other cases, this one leaves IsMfaAuthenticatorViewEnabled
                        // and the card's IsDialogOpened unchanged. The close methods for it only
                        // hide the dialog.
                        case AuthenticatorPopUpType.ExpiryViewDetailsOfSoftToken:
                            {
                                IsExpiryViewDetailsDialogVisible = true;
                                IsDeleteAuthPopUpVisible = false;
                                IsInfoPopUpVisible = false;
                                this.IsTokenRenewalURLVisible = sender.IsTokenRenewalURLVisible;
                                // Without a renewal URL, the description uses the format that has
                                // no link text. With a URL, RenewalURL is copied as well. Both
                                // formats take STFriendlyName and DaysLeftForExpiration as
                                // arguments.
                                if (!this.IsTokenRenewalURLVisible)
                                    TokenExpirationDescription = String.Format(Resources.AmOtpCredExpireNotifyWithoutRenewalUrl, sender.STFriendlyName, sender.DaysLeftForExpiration);
                                else
                                {
                                    RenewalURL = sender.RenewalURL;
                                    TokenExpirationDescription = String.Format(Resources.AmOtpCredExpireNotifyWithRenewalUrl, sender.STFriendlyName, sender.DaysLeftForExpiration);
                                }
                                MarginForExpiryViewDetailsDialog = new Thickness(42, sender.ExpiryViewDetailsDialogVerticalOffset, 0, 0);
                                break;
                            }
                    }
                    return;
                }
                catch (Exception )
                {
                    return;
                }
            }
        }

        /// <summary>
        /// This method will be called when the user clicks on close button in token information popup
        /// </summary>
        private void TokenInformationCloseMethod()
        {
            try
            {
                // Enables the list again and hides the information popup together with its serial
                // and expiry labels.
                IsMfaAuthenticatorViewEnabled = true;
                IsInfoPopUpVisible = false;
                TokenSerialNumberLabelTextVisibility = false;
                TokenExpirationDateLabelTextVisibility = false;
                // Restores highlights. If this card was selected before the popup and still is, it
                // keeps IsDialogOpened. Otherwise it loses it, and a different card that was
                // selected before the popup gets it back. Example: A selected, info opened on B
                // and then closed leaves B false and A true.
                if (AuthModelUnderDialogProcess != null)
                {
                    if (_IsSelectedBeforeInfoClick && SelectedAuthenticator != null && SelectedAuthenticator.Equals(AuthModelUnderDialogProcess))
                    {
                        AuthModelUnderDialogProcess.IsDialogOpened = true;
                    }
                    else
                    {
                        AuthModelUnderDialogProcess.IsDialogOpened = false;
                        if (_anotherCardSelectedBeforeInfoClick && SelectedAuthenticator != null)
                        {
                            SelectedAuthenticator.IsDialogOpened = true;
                        }
                    }
                }
                // Both flags are cleared so the next popup records the selection afresh.
                _IsSelectedBeforeInfoClick = false;
                _anotherCardSelectedBeforeInfoClick = false;
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// This method will be called when the user clicks on delete button in delete dialog
        /// </summary>
        public async void DeleteAuthenticatorClicked()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                // ShowProgress is turned on before any check. It is turned off on every way out:
                // the password-prompt return, the end of the try, and the final line after the
                // catch.
                ShowProgress = true;
                MfaStatus? deleteStatus = null;
                // A card added in this session takes precedence. When NewCredentialAddedModel is
                // set, it becomes the selection that is deleted.
                if (NewCredentialAddedModel != null)
                {
                    SelectedAuthenticator = NewCredentialAddedModel;
                }
                if (SelectedAuthenticator != null)
                {
                    try
                    {
                        // If the selected card is neither a soft token nor an MFA credential,
                        // uniqueId stays empty and deleteStatus stays null, so only the final else
                        // branch runs.
                        string uniqueId = string.Empty;
                        bool isScreenShareEnable = false;
                        if (SelectedAuthenticator.IsSoftwareTokenVisible)
                        {
                            uniqueId = SelectedAuthenticator.SoftwareTokenAuthenticator.UniqueId;
                            // A password-protected soft token needs a device password context.
                            // When SingletonAmOtpAuthPwdToken has none, the delete is handed to
                            // the password prompt with DeleteAccount, and the method returns
                            // without touching the list.
                            if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected)
                            {
                                if (SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                                {
                                    log.LogInfo("Soft Token: " + SelectedAuthenticator.STFriendlyName + " is OTP Auth Password Protected and Device Password Context NOT found. Hence showing the Device Password Prompt.");
                                    SelectedAuthenticator.UniqueIdOfSoftToken = uniqueId;
                                    SelectedAuthenticator.PromptAndRecievePwdFromUser(DevicePasswordConfigState.DeleteAccount);
                                    IsDeleteAuthPopUpVisible = false;
                                    ShowProgress = false;
                                    return;
                                }
                                // When a context is present, or the token is not protected, the
                                // same SDK delete call runs on the soft-token authenticator.
                                deleteStatus = await MfaSecurIDService.DeleteAuthenticator(SelectedAuthenticator.SoftwareTokenAuthenticator);
                            }
                            else
                            {
                                deleteStatus = await MfaSecurIDService.DeleteAuthenticator(SelectedAuthenticator.SoftwareTokenAuthenticator);
                            }
                        }
                        else if (SelectedAuthenticator.IsMfaAuthenticatorVisible)
                        {
                            // The MFA credential's unique id is captured before deletion so the
                            // storage entry can be removed after success.
                            uniqueId = SelectedAuthenticator.MfaAuthenticator.UniqueId;
                            deleteStatus = await MfaSecurIDService.DeleteAuthenticator(SelectedAuthenticator.MfaAuthenticator);
                        }
                        // The list is enabled and the popup hidden before the status is examined,
                        // so the list becomes usable again whatever the outcome.
                        IsMfaAuthenticatorViewEnabled = true;
                        IsDeleteAuthPopUpVisible = false;
                        if (deleteStatus == MfaStatus.Success)
                        {
                            // Deleting the last MFA credential removes OTP protection from the
                            // SDK, clears PIN retries and hides the refresh control. If others
                            // remain, numberOfVisibleMfa is reset to 0. An SDK read failure
                            // returns an empty array, which takes the first branch.
                            if (SelectedAuthenticator.IsMfaAuthenticatorVisible)
                            {
                                //Check the number of MFA Authenticators
                                MfaAuthenticator[] mfaAuthenticators = GetCurrentMfaAuthenticatorsFromSdk();
                                if (mfaAuthenticators != null && mfaAuthenticators.Length == 0)
                                {
                                    RemoveOtpProtectionFromSDK();
                                    ClearPinRetriesInDb();
                                    ClickToRefreshVisibile = false;
                                }
                                else
                                {
                                    // Since, MFA-CAS credential is deleted, reset the numberOfVisibleMfa
                                    numberOfVisibleMfa = 0;
                                }
                            }
                            SelectedAuthenticator.IsDialogServiceWithActionVisible = false;
                            MfaAuthenticators.Remove(SelectedAuthenticator);//Remove only the selected Authenticator, whether Mfa or SoftwareToken

                            //Check & change the Screen Capture setting, if the deleted Authenticator was an Onyx CAS/AM Credential
                            foreach (MfaAuthenticatorModel mfaAuthenticatorModel in MfaAuthenticators)
                            {
                                // The flag becomes true once any remaining MFA credential has a
                                // tenant alias for which IsDisplayAffinityNeedsToBeEnabled holds.
                                // Soft tokens never set it here.
                                if (mfaAuthenticatorModel.TenantAlias != null &&
                                    this.IsDisplayAffinityNeedsToBeEnabled(mfaAuthenticatorModel.TenantAlias))
                                {
                                    if (!isScreenShareEnable && mfaAuthenticatorModel.IsMfaAuthenticatorVisible)
                                        isScreenShareEnable = true;
                                }
                            }
                            // The singleton flag is only cleared here, never set. The message
                            // below is published with the computed value in both cases.
                            if (!isScreenShareEnable)
                            {
                                SingletonEnableOrDisableWindowDisplayAffinity.Instance.IsDisplayAffinityNeedsToBeEnabled = false;
                            }
                            SendMessageToEnableOrDisableDisplayAffinity(isScreenShareEnable);
                            // Navigation happens before the storage and PIN cleanup, which still
                            // run on this instance afterwards.
                            if (MfaAuthenticators.Count == 0)
                            {
                                log.LogInfo("There is not a single authenticator available to display so navigationg to HomeView");
                                NavigationService.Navigate<HomeViewModel>();
                            }
                            // Removes the stored entry for the soft-token or MFA unique id that
                            // was captured before the SDK delete.
                            DeleteEntryFromTheStorage(uniqueId);
                            CheckAndClearPinDb();
                            // Published after the list, storage and PIN cleanup are updated, so
                            // subscribers are notified once the removal is complete.
                            LoadingAuthCompletedMessage loadingAuthCompletedMsg = new LoadingAuthCompletedMessage(this);
                            _messenger.Publish(loadingAuthCompletedMsg);
                        }
                        else if (deleteStatus == MfaStatus.DeviceOffline)
                        {
                            // DeviceOffline shows the error dialog with the missing-connection
                            // message through UpdateDialogText. Any other non-success status only
                            // hides the delete popup.
                            log.LogError("Device is in offline, check your internet connection");
                            IsDeleteAuthPopUpVisible = false;
                            DialogNavigateParameter parameter = new DialogNavigateParameter()
                            {
                                Title = Resources.ErrorDialogHeader,
                                Message = Resources.Internet_Conn_Not_Found,
                                IsDialogVisible = true
                            };
                            UpdateDialogText(parameter);
                        }
                        else
                        {
                            IsDeleteAuthPopUpVisible = false;
                        }
                        ShowProgress = false;
                    }
                    catch (Exception ex)
                    {
                        // On an exception, the list is enabled and the popup hidden, but the card
                        // stays in MfaAuthenticators. ShowProgress is reset by the line after the
                        // try.
                        IsMfaAuthenticatorViewEnabled = true;
                        IsDeleteAuthPopUpVisible = false;
                        log.LogError($"Deletion FailedCaught exception: {ex.Message}");
                    }
                }
                ShowProgress = false;
            }
            
        }

        /// <summary>
        /// Checks if atleast one of the AppPass credential has OTP Authentication PIN enabled, if not, clears the PIN related Db
        /// </summary>
        private void CheckAndClearPinDb()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                // The loop stops at the first PIN-protected credential, so this counter ends at 0
                // or 1. A value of 0 means no MFA credential in the SDK is PIN protected.
                int countPinNotSetCredentials = 0;
                // An SDK failure yields an empty array. The loop then finds nothing, so the
                // cleanup below runs.
                MfaAuthenticator[] mfaAuthenticators = GetCurrentMfaAuthenticatorsFromSdk();
                foreach (MfaAuthenticator mfaAuthenticator in mfaAuthenticators)
                {
                    bool isOtpAuthPinProtected = mfaAuthenticator.IsOtpAuthPinProtected();
                    if (isOtpAuthPinProtected)
                    {
                        countPinNotSetCredentials++;
                        break;
                    }
                }
                if (countPinNotSetCredentials == 0)
                {
                    // The cleanup runs on a thread-pool task that is not awaited, so this method
                    // returns before protection removal and PIN retry clearing finish.
                    Task.Run(async () =>
                 {
                     RemoveOtpProtectionFromSDK();
                     ClearPinRetriesInDb();
                 });
                }
            }
        }

        /// <summary>
        /// Gets the current MFA authenticators from the SDK, or an empty array if that fails
        /// </summary>
        /// <returns>The MFA authenticators known to the SDK</returns>
        private MfaAuthenticator[] GetCurrentMfaAuthenticatorsFromSdk()
        {
            using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    // The SDK result is returned as is. Only the exception path substitutes an
                    // empty array, after logging the stack trace.
                    return MfaSecurIDService.GetAuthenticators<MfaAuthenticator>();
                }
                catch (Exception ex)
                {
                    log.LogError("Exception during getting of MfaAuthenticators from SDK: " + ex.StackTrace);
                    return Array.Empty<MfaAuthenticator>();
                }
            }
        }



        /// <summary>
        /// This method will be triigered when the user clicks on cancel button
        /// </summary>
        private void CloseDeleteDialog()
        {
            try
            {
                // Applies the same restore logic as TokenInformationCloseMethod to the delete
                // popup. It enables the list and reinstates the card highlights that existed
                // before the popup opened.
                IsMfaAuthenticatorViewEnabled = true;
                IsDeleteAuthPopUpVisible = false;
                if (AuthModelUnderDialogProcess != null)
                {
                    // Example: card A selected, delete opened on A and then cancelled leaves A
                    // with IsDialogOpened true. If delete was opened on B instead, B ends false
                    // and A ends true.
                    if (_IsSelectedBeforeInfoClick && SelectedAuthenticator != null && SelectedAuthenticator.Equals(AuthModelUnderDialogProcess))
                    {
                        AuthModelUnderDialogProcess.IsDialogOpened = true;
                    }
                    else
                    {
                        AuthModelUnderDialogProcess.IsDialogOpened = false;
                        if (_anotherCardSelectedBeforeInfoClick && SelectedAuthenticator != null)
                        {
                            SelectedAuthenticator.IsDialogOpened = true;
                        }
                    }
                }
                // Cleared so the next popup records the selection state from scratch.
                _IsSelectedBeforeInfoClick = false;
                _anotherCardSelectedBeforeInfoClick = false;
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// This method will be called when the user clicks on Renewal URL link button
        /// </summary>
        private void OnRenewalURLClick()
        {
            // The link is read from SingletonGPOSettingData. When it is null or empty, no browser
            // is opened, but the dialog still closes.
            if (!String.IsNullOrEmpty(SingletonGPOSettingData.Instance.RenewalURL))
            {
                try
                {
                    this.OpenLinkWithDefaultBrowser(SingletonGPOSettingData.Instance.RenewalURL);
                }
                catch (Exception)
                {
                }
            }
            // Runs after the open attempt whether it succeeded, threw or was skipped.
            CloseExpiryDialog();
        }

        /// <summary>
        /// This method will be called when the user clicks on close button of the Expiry View Details Dialog
        /// </summary>
        private void CloseExpiryDialog()
        {
            // Only the visibility changes here, because opening this dialog did not disable the
            // list or alter any card's IsDialogOpened.
            IsExpiryViewDetailsDialogVisible = false;
        }

        /// <summary>
        /// Visibility of the hint about an MFA credential deleted in CAS. It is paired with
        /// MfaDeletedInCasInfoDialogText and CloseMfaDeletedInCasInfoDialogCommand below.
        /// </summary>
        private bool _isMfaDeletedInCasInfoDialogVisible;
        /// <summary>
        /// Determine whether the Mfa deleted in Cas Info hint dialog is visible or not
        /// </summary>
        public bool IsMfaDeletedInCasInfoDialogVisible
        {
            get
            {
                return _isMfaDeletedInCasInfoDialogVisible;
            }
            set
            {
                _isMfaDeletedInCasInfoDialogVisible = value;
                RaisePropertyChanged(() => IsMfaDeletedInCasInfoDialogVisible);
            }
        }

        private string _mfaDeletedInCasInfoDialogText;
        /// <summary>
        /// Determine the Mfa deleted in Cas Info hint diaogue text
        /// </summary>
        public string MfaDeletedInCasInfoDialogText
        {
            get
            {
                return _mfaDeletedInCasInfoDialogText;
            }
            set
            {
                _mfaDeletedInCasInfoDialogText = value;
                RaisePropertyChanged(() => MfaDeletedInCasInfoDialogText);
            }
        }
        private IMvxCommand _closeMfaDeletedInCasInfoDialogCommand;
        /// <summary>
        /// This command used to close the Mfa deleted in Cas Info hint dialog
        /// </summary>
        public IMvxCommand CloseMfaDeletedInCasInfoDialogCommand
        {
            get
            {
                return _closeMfaDeletedInCasInfoDialogCommand;
            }
            set
            {
                _closeMfaDeletedInCasInfoDialogCommand = value;
                RaisePropertyChanged(() => CloseMfaDeletedInCasInfoDialogCommand);
            }
        }

    }
}
