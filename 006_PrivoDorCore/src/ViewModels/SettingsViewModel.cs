/*
 * Backs the settings screen. It shows the device type and binding ID taken from the injected MFA
 * service, lets the user set, change or remove a device password through a shared
 * DevicePasswordManagementModel, and offers to clear every OTP software token. The constructor
 * fills the device values and subscribes to DevicePasswordConfigDoneMessage. Prepare turns the
 * navigation parameter into a success or error banner, Initialize picks the password panel from
 * policy and protection state, and ViewAppearing loads the localized strings and commands. Each
 * command closes open banners, fills a credential list from the SDK token list, shows a panel and
 * disables the settings view until a done message or a close enables it again. ViewDisappearing
 * drops the subscription and nulls strings and commands, so ViewAppearing must run again before
 * the view is usable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Collections.Concurrent;

using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using PrivoDor.Logging;
using PrivoDor.Policies;
using PrivoDor.Core.Events;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using PrivoDor.Core.Models;
using PrivoDor.Core.Services;
using EVREREN.SecurID;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Navigation_Parameters;

namespace PrivoDor.Core.ViewModels
{
    /// <summary>
    /// The navigation parameter carries the outcome of an earlier add, change or remove
    /// device-password operation. Prepare reads it only to decide which banner, if any, to show
    /// when the page opens.
    /// </summary>
    public class SettingsViewModel : BaseViewModel<DevicePasswordNavigateParameter>, IDisposable
    {
        /// <summary>
        /// Resolved from the IoC container while the instance is being built, so IMvxMessenger must
        /// already be registered. It is used both to receive the password-done message and to
        /// publish ControlMainWindowMessage around the OTP clearing.
        /// </summary>
        private IMvxMessenger _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        private IMvxNavigationService mvxNavigationService;
        /// <summary>
        /// Lives only inside SwitchViewBasedOnDevicePwdAvailability, where it reads one policy
        /// value and is then set back to null.
        /// </summary>
        private SoftwareTokenSettings softwareTokenRegistrySettings;
        /// <summary>
        /// The subscription uses a weak reference, and holding this token is what keeps it alive.
        /// ViewDisappearing disposes it and sets it to null, and ViewAppearing subscribes again
        /// only when it finds null.
        /// </summary>
        private MvxSubscriptionToken _devicePwdPromptToken;
        /// <summary>
        /// Shared state for the set, change and remove panels. It is created by
        /// LoadDevicePwdManagementModel during Initialize, and again by any Show dialog that finds
        /// it null.
        /// </summary>
        private DevicePasswordManagementModel _devicePasswordManagementModel;

        /// <summary>
        /// Rows for the clear-OTP panel. UpdateCredentialList replaces the whole collection each
        /// time, so rows from an earlier opening are never kept.
        /// </summary>
        private MvxObservableCollection<SoftwareTokenCredData> _softwareTokenNames;
        private string _settingsHeader;
        private string _settingsSubContent;
        private string _credentialStorageLocHeader;
        private string _bindingIdHeader;
        private string _deviceTypeHeader;
        private string _credentialStorageLocValue;
        private string _BindingIdValue;
        private string _DeviceTypeValue;
        private string _CopyFontIcon;
        private string _setDevicePwdBtnContent;
        private string _changeDevicePwdBtnContent;
        private string _removeDevicePwdBtnContent;
        private string _forgotPasswordText;
        private string _clearOtpWarningMessage;
        private string _continueClearOtpBtnContent;
        private string _cancelBtnContent;
        private string _credentialNameHeader;
        private string _credSerialNumberHeader;
        private string _deviceIdCopiedText;
        private string _otpClearSuccessDialogHeader;
        private string _otpClearSuccessDialogContent1;
        private string _otpClearSuccessDialogContent2;
        private string _otpClearSuccessOkBtnContent;
        /// <summary>
        /// Static, so one lock object is shared by every instance. It is handed to WPF collection
        /// synchronization so that bound views can read SoftwareTokenNames from other threads under
        /// this lock.
        /// </summary>
        private static object _syncLock = new object();
        private bool _isSetDevicePwdViewVisible;
        private bool _isDevicePwdAlreadySetViewVisible;
        private bool _isClearOtpPanelVisible;        
        private bool _isCredentialListAvailable;
        private bool _isCredentialsNotPresentForClearOtpView;
        private bool _isConfigDevicePwdEnabled;
        private bool _isAmOtpCredsClearedDialogVisible;
        private bool _isSpanishLocale;

        private string _successMessageIcon;
        private string _failureMessageIcon;
        private string _successMessageText;
        private string _errorMessageText;
        private string _closeMessageIcon;

        private bool _isDevicePwdConfigSuccessful;
        private bool _isDevicePwdConfigFailed;
        private string _clearOtpDialogContent;
        private string _clearOtpDialogHeader;
        private string _clearOtpCredBtnContent;
        private string _closeButtonAutomationName;
        private string _credentialsNotPresentMessage;

        private IMvxCommand _setDevicePwdBtnCommand;
        private IMvxCommand _changeDevicePwdBtnCommand;
        private IMvxCommand _removeDevicePwdBtnCommand;        
        private IMvxCommand _clearOtpCredBtnCommand;
        private IMvxCommand _closeMessageBtnCommand;
        private IMvxCommand _closeErrorMessageBtnCommand;
        private IMvxCommand _cancelClearOtpPrompt;
        private IMvxCommand _submitClearOtp;
        private IMvxCommand _otpClearSuccessOkCommand;
        private IMvxCommand _copyDeviceTypeCommand;
        private IMvxCommand _copyDeviceBindingCommand;
        private bool _isClearOtpSpinnerVisible;
        /// <summary>
        /// Starts true so the page is usable at load. Each Show dialog sets it false, and the close
        /// methods or a done message with IsConfigCancelOrSubmit set it back to true.
        /// </summary>
        private bool _isSettingsViewEnabled = true;

        public SettingsViewModel(IMvxNavigationService navigationService,
            IMfaSecurIDService mfaSecurIDService) : base(navigationService, mfaSecurIDService)
        {
            // Records this page in the app-wide singleton. The IsClearOtpPanelVisible setter later
            // switches the value between this page and DevicePwdPage.
            SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.SettingsPage;
            mvxNavigationService = navigationService;

            #region Device Registration Status at Load
            // Device type and binding ID are read once, at construction, and are not refreshed
            // while the instance lives. They are also the sources for the two copy commands.
            DeviceTypeValue = mfaSecurIDService.DeviceClassGuid;
            BindingIdValue = mfaSecurIDService.BindingId;

            // Char.ConvertFromUtf32 turns the code point into a one-character string that the view
            // binds as the icon glyph for the copy buttons.
            CopyFontIcon = Char.ConvertFromUtf32(0xe8c8);
            #endregion

            // Device Password Event Handler.
            _devicePwdPromptToken = _messenger.SubscribeOnMainThread<DevicePasswordConfigDoneMessage>(EnableSettingsModelView, MvxReference.Weak, null, false);
        }

        /// <summary>
        /// Runs on the main thread for every DevicePasswordConfigDoneMessage. Only a message whose
        /// IsConfigCancelOrSubmit is true enables the settings view again. Any other message leaves
        /// it disabled.
        /// </summary>
        private void EnableSettingsModelView(DevicePasswordConfigDoneMessage obj)
        {
            if (obj.IsConfigCancelOrSubmit)
            {
                IsSettingsViewEnabled = true;
            }
        }

        /// <summary>
        /// The setter raises a change notification even when the same instance is assigned.
        /// Replacing the model through LoadDevicePwdManagementModel therefore rebinds the password
        /// panels to fresh state.
        /// </summary>
        public DevicePasswordManagementModel DevicePasswordManagementModel
        {
            get { return _devicePasswordManagementModel; }
            set
            {
                _devicePasswordManagementModel = value;
                RaisePropertyChanged(() => DevicePasswordManagementModel);
            }
        }

        /// <summary>
        /// UpdateCredentialList assigns a new collection here, and the notification is what makes
        /// bound lists switch to the new instance.
        /// </summary>
        public MvxObservableCollection<SoftwareTokenCredData> SoftwareTokenNames
        {
            get { return _softwareTokenNames; }
            set 
            { 
                _softwareTokenNames = value; 
                RaisePropertyChanged(() => SoftwareTokenNames); 
            }
        }

        public string SettingsHeader
        {
            get { return _settingsHeader; }
            set
            {
                _settingsHeader = value;
                RaisePropertyChanged(() => SettingsHeader);
            }
        }

        public string SettingsSubContent
        {
            get { return _settingsSubContent; }
            set
            {
                _settingsSubContent = value;
                RaisePropertyChanged(() => SettingsSubContent);
            }
        }

        public string CredentialStorageLocHeader
        {
            get { return _credentialStorageLocHeader; }
            set
            {
                _credentialStorageLocHeader = value;
                RaisePropertyChanged(() => CredentialStorageLocHeader);
            }
        }

        public string BindingIdHeader
        {
            get { return _bindingIdHeader; }
            set
            {
                _bindingIdHeader = value;
                RaisePropertyChanged(() => BindingIdHeader);
            }
        }

        public string DeviceTypeHeader
        {
            get { return _deviceTypeHeader; }
            set
            {
                _deviceTypeHeader = value;
                RaisePropertyChanged(() => DeviceTypeHeader);
            }
        }

        public string CredentialStorageLocValue
        {
            get { return _credentialStorageLocValue; }
            set
            {
                _credentialStorageLocValue = value;
                RaisePropertyChanged(() => CredentialStorageLocValue);
            }
        }

        /// <summary>
        /// Filled from the MFA service in the constructor and used as the text that
        /// CopyDeviceBinding puts on the clipboard.
        /// </summary>
        public string BindingIdValue
        {
            get { return _BindingIdValue; }
            set
            {
                _BindingIdValue = value;
                RaisePropertyChanged(() => BindingIdValue);
            }
        }

        /// <summary>
        /// Filled from the MFA service in the constructor and used as the text that CopyDeviceType
        /// puts on the clipboard.
        /// </summary>
        public string DeviceTypeValue
        {
            get { return _DeviceTypeValue; }
            set
            {
                _DeviceTypeValue = value;
                RaisePropertyChanged(() => DeviceTypeValue);
            }
        }

        /// <summary>
        /// Assigned once in the constructor and not cleared by RemoveRefToAllStrings, so it
        /// survives the view disappearing.
        /// </summary>
        public string CopyFontIcon
        {
            get { return _CopyFontIcon; }
            set
            {
                _CopyFontIcon = value;
                RaisePropertyChanged(() => CopyFontIcon);
            }
        }

        public string SetDevicePwdBtnContent
        {
            get { return _setDevicePwdBtnContent; }
            set
            {
                _setDevicePwdBtnContent = value;
                RaisePropertyChanged(() => SetDevicePwdBtnContent);
            }
        }

        public string ChangeDevicePwdBtnContent
        {
            get { return _changeDevicePwdBtnContent; }
            set 
            { 
                _changeDevicePwdBtnContent = value;
                RaisePropertyChanged(() => ChangeDevicePwdBtnContent);
            }
        }

        public string RemoveDevicePwdBtnContent
        {
            get { return _removeDevicePwdBtnContent; }
            set 
            { 
                _removeDevicePwdBtnContent = value;
                RaisePropertyChanged(() => RemoveDevicePwdBtnContent);
            }
        }        

        public string ForgotPasswordText
        {
            get { return _forgotPasswordText; }
            set 
            { 
                _forgotPasswordText = value;
                RaisePropertyChanged(() => ForgotPasswordText);
            }
        }

        public string ClearOtpWarningMessage
        {
            get => _clearOtpWarningMessage;
            set
            {
                _clearOtpWarningMessage = value;
                RaisePropertyChanged(() => ClearOtpWarningMessage);
            }
        }

        public string ContinueClearOtpBtnContent
        {
            get => _continueClearOtpBtnContent;
            set
            {
                _continueClearOtpBtnContent = value;
                RaisePropertyChanged(() => ContinueClearOtpBtnContent);
            }
        }

        public string CancelBtnContent
        {
            get => _cancelBtnContent;
            set
            {
                _cancelBtnContent = value;
                RaisePropertyChanged(() => CancelBtnContent);
            }
        }

        public string CredentialNameHeader
        {
            get => _credentialNameHeader;
            set
            {
                _credentialNameHeader = value;
                RaisePropertyChanged(() => CredentialNameHeader);
            }
        }

        public string CredSerialNumberHeader
        {
            get => _credSerialNumberHeader;
            set
            {
                _credSerialNumberHeader = value;
                RaisePropertyChanged(() => CredSerialNumberHeader);
            }
        }

        public string DeviceIdCopiedText
        {
            get => _deviceIdCopiedText;
            set
            {
                _deviceIdCopiedText = value;
                RaisePropertyChanged(() => DeviceIdCopiedText);
            }
        }

        public string OtpClearSuccessDialogHeader
        {
            get => _otpClearSuccessDialogHeader;
            set
            {
                _otpClearSuccessDialogHeader = value;
                RaisePropertyChanged(() => OtpClearSuccessDialogHeader);
            }
        }

        public string OtpClearSuccessDialogContent1
        {
            get => _otpClearSuccessDialogContent1;
            set
            {
                _otpClearSuccessDialogContent1 = value;
                RaisePropertyChanged(() => OtpClearSuccessDialogContent1);
            }
        }

        public string OtpClearSuccessDialogContent2
        {
            get => _otpClearSuccessDialogContent2;
            set
            {
                _otpClearSuccessDialogContent2 = value;
                RaisePropertyChanged(() => OtpClearSuccessDialogContent2);
            }
        }

        public string OtpClearSuccessOkBtnContent
        {
            get => _otpClearSuccessOkBtnContent;
            set
            {
                _otpClearSuccessOkBtnContent = value;
                RaisePropertyChanged(() => OtpClearSuccessOkBtnContent);
            }
        }

        public bool IsSetDevicePwdViewVisible
        {
            get { return _isSetDevicePwdViewVisible; }
            set 
            { 
                _isSetDevicePwdViewVisible = value;
                RaisePropertyChanged(() => IsSetDevicePwdViewVisible);
            }
        }

        public bool IsDevicePwdAlreadySetViewVisible
        {
            get { return _isDevicePwdAlreadySetViewVisible; }
            set
            {
                _isDevicePwdAlreadySetViewVisible = value;
                RaisePropertyChanged(() => IsDevicePwdAlreadySetViewVisible);
            }
        }

        /// <summary>
        /// Besides notifying the view, the setter keeps the global page context in step:
        /// DevicePwdPage while the panel is shown, SettingsPage when it is hidden. Because
        /// CloseClearOtpPrompt always sets false, the context becomes SettingsPage even when the
        /// panel was not open.
        /// </summary>
        public bool IsClearOtpPanelVisible 
        {
            get => _isClearOtpPanelVisible;
            set
            {
                _isClearOtpPanelVisible = value;
                RaisePropertyChanged(() => IsClearOtpPanelVisible);
                if (IsClearOtpPanelVisible)
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.DevicePwdPage;
                }
                else
                {
                    SingletonAppLaunchInfo.Instance.CurrentPageContext = CurrentPageContext.SettingsPage;
                }
            }
        }

        public bool IsCredentialListAvailable
        {
            get => _isCredentialListAvailable;
            set
            {
                _isCredentialListAvailable = value;
                RaisePropertyChanged(() => IsCredentialListAvailable);
            }
        }

        public bool IsCredentialsNotPresentForClearOtpView
        {
            get => _isCredentialsNotPresentForClearOtpView;
            set
            {
                _isCredentialsNotPresentForClearOtpView = value;
                RaisePropertyChanged(() => IsCredentialsNotPresentForClearOtpView);
            }
        }

        public bool IsConfigDevicePwdEnabled
        {
            get { return _isConfigDevicePwdEnabled; }
            set 
            { 
                _isConfigDevicePwdEnabled = value;
                RaisePropertyChanged(() => IsConfigDevicePwdEnabled);
            }
        }

        public bool IsAmOtpCredsClearedDialogVisible
        {
            get => _isAmOtpCredsClearedDialogVisible;
            set
            {
                _isAmOtpCredsClearedDialogVisible = value;
                RaisePropertyChanged(() => IsAmOtpCredsClearedDialogVisible);
            }
        }

        /// <summary>
        /// Set by LoadAllStringsAtStart from the current culture name, so it can be true only after
        /// ViewAppearing has run.
        /// </summary>
        public bool IsSpanishLocale
        {
            get { return _isSpanishLocale; }
            set { _isSpanishLocale = value; RaisePropertyChanged(() => IsSpanishLocale); }
        }

        public string SuccessMessageIcon
        {
            get { return _successMessageIcon; }
            set
            {
                _successMessageIcon = value;
                RaisePropertyChanged(() => SuccessMessageIcon);
            }
        }

        public string FailureMessageIcon
        {
            get { return _failureMessageIcon; }
            set
            {
                _failureMessageIcon = value;
                RaisePropertyChanged(() => FailureMessageIcon);
            }
        }

        public string SuccessMessageText
        {
            get { return _successMessageText; }
            set
            {
                _successMessageText = value; 
                RaisePropertyChanged(() => SuccessMessageText);
            }
        }

        public string ErrorMessageText
        {
            get { return _errorMessageText; }
            set
            {
                _errorMessageText = value;
                RaisePropertyChanged(() => ErrorMessageText);
            }
        }

        public string CloseMessageIcon
        {
            get { return _closeMessageIcon; }
            set
            {
                _closeMessageIcon = value;
                RaisePropertyChanged(() => CloseMessageIcon);
            }
        }

        /// <summary>
        /// Shows the success banner. Prepare sets it from the navigation parameter, and
        /// CloseSuccessMessage clears it, which also happens at the start of every Show dialog.
        /// </summary>
        public bool IsDevicePwdConfigSuccessful
        {
            get { return _isDevicePwdConfigSuccessful; }
            set
            {
                _isDevicePwdConfigSuccessful = value;
                RaisePropertyChanged(() => IsDevicePwdConfigSuccessful);
            }
        }

        /// <summary>
        /// Shows the error banner. Prepare sets it for a failed status, and
        /// SubmitClearOtpCredentials sets it when a deletion or the password removal throws.
        /// </summary>
        public bool IsDevicePwdConfigFailed
        {
            get { return _isDevicePwdConfigFailed; }
            set { _isDevicePwdConfigFailed = value; RaisePropertyChanged(() => IsDevicePwdConfigFailed); }
        }

        public string ClearOtpDialogContent
        {
            get { return _clearOtpDialogContent; }
            set { _clearOtpDialogContent = value; RaisePropertyChanged(() => ClearOtpDialogContent); }
        }

        public string ClearOtpDialogHeader
        {
            get { return _clearOtpDialogHeader; }
            set
            {
                _clearOtpDialogHeader = value;
                RaisePropertyChanged(() => ClearOtpDialogHeader);
            }
        }

        public string ClearOtpCredBtnContent
        {
            get { return _clearOtpCredBtnContent; }
            set
            {
                _clearOtpCredBtnContent = value;
                RaisePropertyChanged(() => ClearOtpCredBtnContent);
            }
        }

        public string CloseButtonAutomationName
        {
            get => _closeButtonAutomationName;
            set
            {
                _closeButtonAutomationName = value; RaisePropertyChanged(() => CloseButtonAutomationName);
            }
        }

        public string CredentialsNotPresentMessage
        {
            get => _credentialsNotPresentMessage;
            set
            {
                _credentialsNotPresentMessage = value;
                RaisePropertyChanged(() => CredentialsNotPresentMessage);
            }
        }

        public IMvxCommand SetDevicePwdBtnCommand 
        { 
            get => _setDevicePwdBtnCommand; 
            set 
            {
                _setDevicePwdBtnCommand = value;
                RaisePropertyChanged(() => SetDevicePwdBtnCommand);
            } 
        }

        public IMvxCommand ChangeDevicePwdBtnCommand 
        { 
            get => _changeDevicePwdBtnCommand; 
            set 
            { 
                _changeDevicePwdBtnCommand = value;
                RaisePropertyChanged(() => ChangeDevicePwdBtnCommand);
            } 
        }

        public IMvxCommand RemoveDevicePwdBtnCommand 
        {
            get => _removeDevicePwdBtnCommand; 
            set 
            { 
                _removeDevicePwdBtnCommand = value;
                RaisePropertyChanged(() => RemoveDevicePwdBtnCommand);
            } 
        }

        public IMvxCommand ClearOtpCredBtnCommand 
        {
            get => _clearOtpCredBtnCommand; 
            set 
            { 
                _clearOtpCredBtnCommand = value;
                RaisePropertyChanged(() => ClearOtpCredBtnCommand);
            } 
        }

        public IMvxCommand CloseMessageBtnCommand 
        {
            get { return _closeMessageBtnCommand; }
            set
            {
                _closeMessageBtnCommand = value;
                RaisePropertyChanged(() => CloseMessageBtnCommand);
            }
        }

        public IMvxCommand CloseErrorMessageBtnCommand
        {
            get { return _closeErrorMessageBtnCommand; }
            set
            {
                _closeErrorMessageBtnCommand = value;
                RaisePropertyChanged(() => CloseErrorMessageBtnCommand);
            }
        }

        public IMvxCommand CancelClearOtpPrompt
        {
            get => _cancelClearOtpPrompt;
            set
            {
                _cancelClearOtpPrompt = value;
                RaisePropertyChanged(() => CancelClearOtpPrompt);
            }
        }

        public IMvxCommand SubmitClearOtp
        {
            get => _submitClearOtp;
            set
            {
                _submitClearOtp = value;
                RaisePropertyChanged(() => SubmitClearOtp);
            }
        }

        public IMvxCommand OtpClearSuccessOkCommand
        {
            get => _otpClearSuccessOkCommand;
            set
            {
                _otpClearSuccessOkCommand = value;
                RaisePropertyChanged(() => OtpClearSuccessOkCommand);
            }
        }

        public IMvxCommand CopyDeviceTypeCommand 
        {
            get => _copyDeviceTypeCommand;
            set
            {
                _copyDeviceTypeCommand = value;
                RaisePropertyChanged(() => CopyDeviceTypeCommand);
            }
        }

        public IMvxCommand CopyDeviceBindingCommand 
        {
            get => _copyDeviceBindingCommand; 
            set
            {
                _copyDeviceBindingCommand = value;
                RaisePropertyChanged(() => CopyDeviceBindingCommand);
            }
        }

        /// <summary>
        /// Shown while SubmitClearOtpCredentials runs and hidden on its success path and its
        /// password-removal failure path.
        /// </summary>
        public bool IsClearOtpSpinnerVisible
        {
            get { return _isClearOtpSpinnerVisible; }
            set { _isClearOtpSpinnerVisible = value; RaisePropertyChanged(() => IsClearOtpSpinnerVisible); }
        }

        /// <summary>
        /// Bound so that the main settings content is disabled while a modal panel is open.
        /// </summary>
        public bool IsSettingsViewEnabled
        {
            get { return _isSettingsViewEnabled; }
            set { _isSettingsViewEnabled = value; RaisePropertyChanged(() => IsSettingsViewEnabled); }
        }

        /// <summary>
        /// The model must exist before SwitchViewBasedOnDevicePwdAvailability runs. Both calls
        /// complete synchronously before base initialization is awaited, so visibility flags are
        /// already set when the base finishes.
        /// </summary>
        public override async Task Initialize()
		{
            LoadDevicePwdManagementModel();
            SwitchViewBasedOnDevicePwdAvailability();
            await base.Initialize();
		}

        /// <summary>
        /// The three icon strings are built from fixed code points on every appearance, before
        /// base.ViewAppearing runs.
        /// </summary>
        public override void ViewAppearing()
        {
            SuccessMessageIcon = Char.ConvertFromUtf32(0xe930);
            CloseMessageIcon = Char.ConvertFromUtf32(0xe711);
            FailureMessageIcon = Char.ConvertFromUtf32(0xe871);
            base.ViewAppearing();

            // Strings and commands are loaded here rather than in the constructor, because
            // ViewDisappearing nulls them and a view that reappears needs them again.
            LoadAllStringsAtStart();
            LoadAllCommandsAtStart();
            EnableOrDisableCurrentPagescreenshare(true);
            // The constructor already subscribed, so this branch runs only after ViewDisappearing
            // has cleared the token. That prevents a second subscription on the first appearance.
            if (_devicePwdPromptToken == null)
            {
                _devicePwdPromptToken = _messenger.SubscribeOnMainThread<DevicePasswordConfigDoneMessage>(EnableSettingsModelView, MvxReference.Weak, null, false);
            }
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize. A null parameter throws inside the try, and
        /// the exception is only logged.
        /// </summary>
        public override void Prepare(DevicePasswordNavigateParameter parameter)
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    // The three success statuses share one branch and the three failure statuses
                    // share another. Any other status matches no case, so both banners stay off
                    // and nothing is logged.
                    switch (parameter.DevicePasswordSettingsStatus)
                    {
                        case DevicePasswordSettingsStatus.AddDevicePwdSuccess:
                        case DevicePasswordSettingsStatus.RemoveDevicePwdSuccess:
                        case DevicePasswordSettingsStatus.ChangeDevicePwdSuccess:
                            IsDevicePwdConfigSuccessful = true;
                            SuccessMessageText = parameter.MessageToBeDisplayed;
                            logcontext.LogInfo(
                                $"Device Config: {parameter.DevicePasswordSettingsStatus}, Message: {parameter.MessageToBeDisplayed}");
                            break;
                        case DevicePasswordSettingsStatus.AddDevicePwdFail:
                        case DevicePasswordSettingsStatus.RemoveDevicePwdFail:
                        case DevicePasswordSettingsStatus.ChangeDevicePwdFail:
                            IsDevicePwdConfigFailed = true;
                            ErrorMessageText = parameter.MessageToBeDisplayed;
                            logcontext.LogError(
                                $"Device Config: {parameter.DevicePasswordSettingsStatus}, Message: {parameter.MessageToBeDisplayed}");
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Only the stack trace is written, not the exception message or type.
                    logcontext.LogError("Caught Exception " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Opens the set-password panel. It first closes the success and error banners, the
        /// clear-OTP prompt and the cleared dialog, so only this panel is shown. The credential
        /// list is read fresh from the SDK on each opening. Any exception ends the method quietly
        /// and keeps whatever flags were already set.
        /// </summary>
        private void ShowSetDevicePwdDialog()
        {
            try
            {
                CloseSuccessMessage();
                CloseErrorMessage();
                CloseClearOtpPrompt();
                CloseOtpClearSuccessDialog();            
                if (DevicePasswordManagementModel == null)
                {
                    LoadDevicePwdManagementModel();
                }
                List<Authenticator> listOfSoftwareTokens = MfaSecurIDService.GetListOfSoftwareTokensFromSDK();
                // With zero tokens the panel shows its not-present message instead of a list. For
                // example, with two tokens the list view is shown and the model receives both
                // entries.
                if (listOfSoftwareTokens.Count <= 0)
                {
                    DevicePasswordManagementModel.IsCredentialViewForSetPwdVisible = false;
                    DevicePasswordManagementModel.IsCredentialsNotPresentForSetPwdView = true;                
                }
                else
                {
                    DevicePasswordManagementModel.IsCredentialViewForSetPwdVisible = true;
                    DevicePasswordManagementModel.IsCredentialsNotPresentForSetPwdView = false;                
                    DevicePasswordManagementModel.UpdateCredentialList(listOfSoftwareTokens);
                }
                DevicePasswordManagementModel.IsSetDevicePwdPanelVisible = true;
                // Set last, after the closes above have set it back to true, so the page ends up
                // disabled while the panel is open.
                IsSettingsViewEnabled = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the change-password panel. Unlike the set dialog, it closes only the success and
        /// error banners, not the clear-OTP prompt or the cleared dialog.
        /// </summary>
        private void ShowChangeDevicePwdDialog()
        {      
            try
            {
                CloseSuccessMessage();
                CloseErrorMessage();
                if (DevicePasswordManagementModel == null)
                {
                    LoadDevicePwdManagementModel();
                }
                List<Authenticator> listOfSoftwareTokens = MfaSecurIDService.GetListOfSoftwareTokensFromSDK();
                // Chooses between the model's credential list and its not-present message for the
                // change panel, and refreshes the model's list when tokens exist.
                if (listOfSoftwareTokens.Count <= 0)
                {
                    DevicePasswordManagementModel.IsCredentialViewForChangePwdVisible = false;
                    DevicePasswordManagementModel.IsCredentialsNotPresentForChangePwdView = true;                
                }
                else
                {
                    DevicePasswordManagementModel.IsCredentialViewForChangePwdVisible = true;
                    DevicePasswordManagementModel.IsCredentialsNotPresentForChangePwdView = false;
                    DevicePasswordManagementModel.UpdateCredentialList(listOfSoftwareTokens);
                }
                DevicePasswordManagementModel.IsChangeDevicePwdPanelVisible = true;
                IsSettingsViewEnabled = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the remove-password panel, using the change panel's credential-view flag for its
        /// list. Only that flag is set here. The change panel's not-present flag keeps its previous
        /// value.
        /// </summary>
        private void ShowRemoveDevicePwdDialog()
        {        
            try
            {
                CloseSuccessMessage();
                CloseErrorMessage();
                if (DevicePasswordManagementModel == null)
                {
                    LoadDevicePwdManagementModel();
                }
                List<Authenticator> listOfSoftwareTokens = MfaSecurIDService.GetListOfSoftwareTokensFromSDK();
                if (listOfSoftwareTokens.Count <= 0)
                {
                    DevicePasswordManagementModel.IsCredentialViewForChangePwdVisible = false;

                }
                else
                {
                    DevicePasswordManagementModel.IsCredentialViewForChangePwdVisible = true;
                    DevicePasswordManagementModel.UpdateCredentialList(listOfSoftwareTokens);
                }
                DevicePasswordManagementModel.IsRemovedDevicePwdPanelVisible = true;
                IsSettingsViewEnabled = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the clear-OTP prompt on this view model rather than on the shared model. The
        /// header is the same in both branches. Only the list and not-present flags differ, and the
        /// rows are rebuilt only when tokens exist.
        /// </summary>
        private void ShowClearOtpCredDialog()
        {
            try
            {
                CloseSuccessMessage();
                CloseErrorMessage();
                List<Authenticator> listOfSoftwareTokens = MfaSecurIDService.GetListOfSoftwareTokensFromSDK();
                if (listOfSoftwareTokens.Count == 0)
                {
                    ClearOtpDialogHeader = Resources.DevicePwdClearOtpDialogHeader;
                    IsCredentialListAvailable = false;
                    IsCredentialsNotPresentForClearOtpView = true;
                }
                else
                {
                    ClearOtpDialogHeader = Resources.DevicePwdClearOtpDialogHeader;
                    IsCredentialListAvailable = true;
                    IsCredentialsNotPresentForClearOtpView = false;
                    UpdateCredentialList(listOfSoftwareTokens);
                }
                ClearOtpDialogContent = Resources.DevicePwdClearOtpDialogContent;
                // Setting this also switches the global page context to DevicePwdPage through the
                // property setter.
                IsClearOtpPanelVisible = true;
                IsSettingsViewEnabled = false;
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds SoftwareTokenNames from the SDK authenticators, one row per software token,
        /// with a one-based counter used for automation naming. Authenticators of other kinds are
        /// skipped and do not advance the counter.
        /// </summary>
        private void UpdateCredentialList(List<Authenticator> listOfSoftwareTokens)
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    logcontext.LogInfo("Updating AM OTP Credentials List");
                    // Counter for the rows actually added. For example, a list of a software
                    // token, another authenticator and a second software token yields rows
                    // numbered "1" and "2".
                    int creds = 0;
                    // A new collection is created on every call, so synchronization is enabled
                    // again on the new instance right after assignment.
                    SoftwareTokenNames = new MvxObservableCollection<SoftwareTokenCredData>();
                    BindingOperations.EnableCollectionSynchronization(SoftwareTokenNames, _syncLock);
                    SoftwareTokenNames.Clear();
                    foreach (Authenticator activeAuthenticator in listOfSoftwareTokens)
                    {
                        SoftwareTokenAuthenticator swToken = activeAuthenticator as SoftwareTokenAuthenticator;
                        if (swToken != null)
                        {
                            string credName = string.Empty;
                            string serialNumber = string.Empty;
                            // A missing name or serial becomes "N/A". If either read throws, both
                            // fields become "N/A", even when the name was read successfully before
                            // the failure.
                            try
                            {
                                credName = swToken.FriendlyName;
                                if (string.IsNullOrEmpty(credName))
                                {
                                    credName = "N/A";
                                }
                                // The serial comes from the token's OTP auth method metadata. An
                                // exception while reaching it is caught by the inner handler.
                                serialNumber = swToken.GetAuthMethod<OtpAuthMethod>().TokenMetadata.TokenSerialNumber;
                                if (string.IsNullOrEmpty(serialNumber))
                                {
                                    serialNumber = "N/A";
                                }
                            }
                            catch (Exception)
                            {
                                credName = "N/A";
                                serialNumber = "N/A";
                            }
                            creds++;
                            SoftwareTokenCredData amOtpCred = new SoftwareTokenCredData
                            {
                                CredentialAutomationCounter = creds.ToString(),
                                CredentialName = credName,
                                CredentialSerialNumber = serialNumber
                            };
                            logcontext.LogInfo($"Adding Credential Name: {credName} and Credential Serial Number: {serialNumber} to the list");
                            // An exception outside the inner try ends the loop, and rows already
                            // added remain in the collection.
                            SoftwareTokenNames.Add(amOtpCred);
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Decides which device-password controls are visible. Policy first decides whether
        /// configuration is enabled at all, then the OTP protection state chooses between the
        /// already-set view and the set view. It runs on Initialize and again after every clearing
        /// attempt. An exception keeps the previous visibility values.
        /// </summary>
        private void SwitchViewBasedOnDevicePwdAvailability()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    // A first settings instance reads only the exclude policy into the global
                    // singleton and is then released.
                    softwareTokenRegistrySettings = new SoftwareTokenSettings();
                    SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy = softwareTokenRegistrySettings.GetExcludeDSTSettingsPolicy();
                    softwareTokenRegistrySettings = null;
                    // A second instance is built with that exclude flag and reads the
                    // disable-device-password policy. This order means the second read always sees
                    // the freshly stored flag.
                    SoftwareTokenSettings softwareTokenSettings = new SoftwareTokenSettings(
                        SingletonGPOSettingData.Instance.IsExcludeDSTSettingsPolicy);
                    SingletonGPOSettingData.Instance.IsDisableDevicePasswordSettingsEnabled = softwareTokenSettings.IsDisableDevicePasswordSettingsEnabled();
                    // When the disable policy is on, configuration is turned off for the view.
                    // Otherwise it is on, so IsConfigDevicePwdEnabled is always the inverse of the
                    // stored policy value.
                    if (SingletonGPOSettingData.Instance.IsDisableDevicePasswordSettingsEnabled)
                    {
                        logcontext.LogInfo("Disable Config Device Password is Enabled. Hence Disabling the Device Password Configuration.");
                        IsConfigDevicePwdEnabled = false;
                    }
                    else
                    {
                        IsConfigDevicePwdEnabled = true;
                    }
                    List<Authenticator> listOfSoftwareTokens = MfaSecurIDService.GetListOfSoftwareTokensFromSDK();
                    // Protection state comes from the SDK, not from the token count. On success
                    // exactly one of the two views is visible: the already-set view when
                    // protected, the set view when not.
                    if (SoftwareTokenAuthenticator.IsOtpAuthPasswordProtected())
                    {
                        logcontext.LogInfo("Device Password is already SET. Hence showing Change, Remove and Forgot views");
                        if (listOfSoftwareTokens.Count == 0)
                        {
                            ClearOtpCredBtnContent = Resources.DevicePwdClearOtpDialogHeader;
                        }
                        else
                        {
                            ClearOtpCredBtnContent = Resources.DevicePwdClearOtpDialogHeader;
                        }
                        IsSetDevicePwdViewVisible = false;
                        IsDevicePwdAlreadySetViewVisible = true;
                    }
                    else
                    {
                        logcontext.LogInfo("Device Password is NOT SET. Hence showing Set Device Password views");
                        IsDevicePwdAlreadySetViewVisible = false;
                        IsSetDevicePwdViewVisible = true;
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Used both as the banner's close command and as a preamble to every Show dialog. That is
        /// why it also enables the settings view again.
        /// </summary>
        private void CloseSuccessMessage()
        {
            IsSettingsViewEnabled = true;
            IsDevicePwdConfigSuccessful = false;
        }

        private void CloseErrorMessage()
        {
            IsSettingsViewEnabled = true;
            IsDevicePwdConfigFailed = false;
        }

        /// <summary>
        /// Hiding the prompt through the property also resets the global page context to
        /// SettingsPage.
        /// </summary>
        private void CloseClearOtpPrompt()
        {
            IsSettingsViewEnabled = true;
            IsClearOtpPanelVisible = false;
        }

        /// <summary>
        /// Unlike the other close methods, it leaves IsSettingsViewEnabled unchanged.
        /// </summary>
        private void CloseOtpClearSuccessDialog()
        {
            IsAmOtpCredsClearedDialogVisible = false;
        }

        /// <summary>
        /// Replaces any existing model. Panel flags and credential lists on the old instance are
        /// dropped, and the new model receives the navigation service.
        /// </summary>
        public void LoadDevicePwdManagementModel()
        {
            DevicePasswordManagementModel = new DevicePasswordManagementModel
            {
                NavigationService = mvxNavigationService,
                IsSetDevicePwdPanelVisible = false
            };
        }

        /// <summary>
        /// Clipboard.SetText throws on a null value or when another process holds the clipboard.
        /// Either failure is ignored, and the clipboard keeps its earlier content.
        /// </summary>
        private void CopyDeviceType()
        {
            try
            {
                Clipboard.SetText(DeviceTypeValue);
            } catch { }
        }

        private void CopyDeviceBinding()
        {
            try
            {
                Clipboard.SetText(BindingIdValue);
            } catch { }
        }

        /// <summary>
        /// Clears OTP credentials in two stages. First every software token from a fresh SDK list
        /// is deleted, then the device password protection is removed. A failure in either stage
        /// publishes the main-window message with true, closes the prompt, shows an error banner,
        /// refreshes the views and returns early. Tokens deleted before a failure stay deleted.
        /// </summary>
        private void SubmitClearOtpCredentials()
        {
            using (PrivoDorLogContext logcontext = new PrivoDorLogContext(_logger, GetType()))
            {
                logcontext.LogInfo("Clearing AM OTP Credentials.");
                IsClearOtpSpinnerVisible = true;
                // The main-window message is published with false at the start. Every exit path
                // publishes it again with true.
                ControlMainWindowMessage title = new ControlMainWindowMessage(
                    this, false
                );
                // Publish title
                _messenger.Publish(title);
                // Only software-token authenticators are deleted. Any other kind in the list is
                // left in place.
                foreach (Authenticator activeAuthenticator in MfaSecurIDService.GetListOfSoftwareTokensFromSDK())
                {
                    if(activeAuthenticator is SoftwareTokenAuthenticator)
                    {
                        try
                        {
                            // The log line reads the serial through GetAuthMethod before the
                            // deletion. If that read throws, the deletion is not attempted and the
                            // failure path runs.
                            logcontext.LogInfo($"Deleting AM Authenticator: {activeAuthenticator.FriendlyName}, TokenSerialNumber: {activeAuthenticator.GetAuthMethod<OtpAuthMethod>().TokenMetadata.TokenSerialNumber}.");
                            MfaSecurIDService.DeleteAuthenticator(activeAuthenticator);
                        } catch(Exception e)
                        {              
                            ControlMainWindowMessage titleEnable = new ControlMainWindowMessage(
                                    this, true
                            );
                            _messenger.Publish(titleEnable);
                            CloseClearOtpPrompt();
                            // On this path the spinner flag is not reset, unlike the
                            // password-removal failure path below.
                            IsDevicePwdConfigFailed = true;
                            ErrorMessageText = Resources.DevicePwdDeletionOfAmCredFailed;
                            logcontext.LogError("Deleting of auth Failed due to an exception: " + e.Message);
                            SwitchViewBasedOnDevicePwdAvailability();
                            return;
                        }
                    }
                }
                try
                {
                    logcontext.LogInfo("Removing Device Password.");
                    // Runs only after every software-token deletion has succeeded.
                    SoftwareTokenAuthenticator.RemoveOtpAuthPasswordProtection(null);
                    logcontext.LogInfo("Successfully Removed the Device Password.");
                    // The cached protection token in the singleton is cleared only after removal
                    // succeeds. A failed removal leaves it as it was.
                    SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken = null;
                }
                catch (Exception e)
                {
                    ControlMainWindowMessage titleEnable = new ControlMainWindowMessage(
                            this, true
                    );
                    _messenger.Publish(titleEnable);
                    IsClearOtpSpinnerVisible = false;
                    CloseClearOtpPrompt();
                    IsDevicePwdConfigFailed = true;
                    ErrorMessageText = Resources.DevicePwdRemoveFailureMessage;
                    logcontext.LogError("Deleting of auth Failed due to an exception: " + e.Message);
                    SwitchViewBasedOnDevicePwdAvailability();
                    return;
                }
                ControlMainWindowMessage titleDisable = new ControlMainWindowMessage(
                        this, true
                );
                _messenger.Publish(titleDisable);
                IsClearOtpSpinnerVisible = false;
                CloseClearOtpPrompt();
                // The cleared dialog is shown only on full success. The following refresh then
                // shows the set-password view, because protection has just been removed.
                IsAmOtpCredsClearedDialogVisible = true;
                SwitchViewBasedOnDevicePwdAvailability();
            }
        }

        /// <summary>
        /// Undoes what ViewAppearing set up. It unsubscribes and disposes the message token, then
        /// nulls it so the next appearance subscribes again. It then nulls every localized string
        /// and command, so bound controls show no text and run no command until ViewAppearing
        /// reloads them.
        /// </summary>
        public override void ViewDisappearing()
        {
            _messenger.Unsubscribe<DevicePasswordConfigDoneMessage>(_devicePwdPromptToken);
            _devicePwdPromptToken?.Dispose();
            _devicePwdPromptToken = null;
            RemoveRefToAllStrings();
            RemoveRefToAllCommands();
            Dispose();
            GC.Collect();
        }

        /// <summary>
        /// The body is empty, so neither ViewDisappearing nor any IDisposable owner releases
        /// anything through this call.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Fills every bound label from the localized resources for the current UI language. Three
        /// headers get " :" appended, so a header resource reading X is shown as "X :". The Spanish
        /// flag is derived at the end.
        /// </summary>
        public void LoadAllStringsAtStart()
        {
            SettingsHeader = Resources.SettingsTag;
            SettingsSubContent = Resources.SettingsSubContent;
            CredentialStorageLocHeader = Resources.CredentialStorageLocHeader + " :";
            BindingIdHeader = Resources.BindingIdHeader + " :";
            DeviceTypeHeader = Resources.DeviceTypeHeader + " :";
            CredentialStorageLocValue = Resources.CredentialStorageLocValue;
            SetDevicePwdBtnContent = Resources.DevicePwdSetPwdText;
            ChangeDevicePwdBtnContent = Resources.ChangeDevicePwdDialogHeader;
            RemoveDevicePwdBtnContent = Resources.RemoveDevicePwdDialogHeader;
            ForgotPasswordText = Resources.ForgotPasswordText;
            ClearOtpWarningMessage = Resources.ClearOtpWarningMessage;
            ContinueClearOtpBtnContent = Resources.Ds100ContinueBtnText;
            CancelBtnContent = Resources.Cancel_Btn_Text;
            CredentialNameHeader = Resources.CredentialNameHeader;
            CredSerialNumberHeader = Resources.CredSerialNumberHeader;
            DeviceIdCopiedText = Resources.DataCopiedInfoMessage;
            OtpClearSuccessDialogHeader = Resources.OtpClearSuccessDialogHeader;
            OtpClearSuccessDialogContent1 = Resources.OtpClearSuccessDialogContent1;
            OtpClearSuccessDialogContent2 = Resources.OtpClearSuccessDialogContent2;
            OtpClearSuccessOkBtnContent = Resources.OK_Btn_Text;
            CloseButtonAutomationName = Resources.Close_Btn_Text;
            CredentialsNotPresentMessage = Resources.DevicePwdCredListNotPresentMessage;

            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            // Contains on the culture name is true for "es-ES" but false for other Spanish
            // cultures, such as "es-MX" or the neutral "es".
            if (currentCulture != null && currentCulture.Name.Contains("es-ES"))
            {
                IsSpanishLocale = true;
            }
            else
            {
                IsSpanishLocale = false;
            }
        }

        /// <summary>
        /// Creates new command instances on every appearance. None of them has a can-execute check,
        /// so each is always executable. Each command maps to one private handler above.
        /// </summary>
        public void LoadAllCommandsAtStart()
        {
            SetDevicePwdBtnCommand = new MvxCommand(ShowSetDevicePwdDialog);
            ChangeDevicePwdBtnCommand = new MvxCommand(ShowChangeDevicePwdDialog);
            RemoveDevicePwdBtnCommand = new MvxCommand(ShowRemoveDevicePwdDialog);
            ClearOtpCredBtnCommand = new MvxCommand(ShowClearOtpCredDialog);
            CloseMessageBtnCommand = new MvxCommand(CloseSuccessMessage);
            CloseErrorMessageBtnCommand = new MvxCommand(CloseErrorMessage);
            CancelClearOtpPrompt = new MvxCommand(CloseClearOtpPrompt);
            SubmitClearOtp = new MvxCommand(SubmitClearOtpCredentials);
            OtpClearSuccessOkCommand = new MvxCommand(CloseOtpClearSuccessDialog);
            CopyDeviceTypeCommand = new MvxCommand(CopyDeviceType);
            CopyDeviceBindingCommand = new MvxCommand(CopyDeviceBinding);
        }

        /// <summary>
        /// Clears the same strings that LoadAllStringsAtStart fills. CopyFontIcon and the message
        /// icons are not in this list and keep their values.
        /// </summary>
        public void RemoveRefToAllStrings()
        {
            SettingsHeader = null;
            SettingsSubContent = null;
            CredentialStorageLocHeader = null;
            BindingIdHeader = null;
            DeviceTypeHeader = null;
            CredentialStorageLocValue = null;
            SetDevicePwdBtnContent = null;
            ChangeDevicePwdBtnContent = null;
            RemoveDevicePwdBtnContent = null;
            ForgotPasswordText = null;
            ClearOtpWarningMessage = null;
            ContinueClearOtpBtnContent = null;
            CancelBtnContent = null;
            CredentialNameHeader = null;
            CredSerialNumberHeader = null;
            DeviceIdCopiedText = null;
            OtpClearSuccessDialogHeader = null;
            OtpClearSuccessDialogContent1 = null;
            OtpClearSuccessDialogContent2 = null;
            OtpClearSuccessOkBtnContent = null;
            CloseButtonAutomationName = null;
            CredentialsNotPresentMessage = null;
        }

        /// <summary>
        /// Clears every command that LoadAllCommandsAtStart creates, so a bound button has no
        /// command until the next ViewAppearing.
        /// </summary>
        public void RemoveRefToAllCommands()
        {
            SetDevicePwdBtnCommand = null;
            ChangeDevicePwdBtnCommand = null;
            RemoveDevicePwdBtnCommand = null;
            ClearOtpCredBtnCommand = null;
            CloseMessageBtnCommand = null;
            CloseErrorMessageBtnCommand = null;
            CancelClearOtpPrompt = null;
            SubmitClearOtp = null;
            OtpClearSuccessOkCommand = null;
            CopyDeviceTypeCommand = null;
            CopyDeviceBindingCommand = null;
        }
    }
}
