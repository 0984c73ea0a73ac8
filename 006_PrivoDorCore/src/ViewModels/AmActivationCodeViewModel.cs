/*
 * Drives the page where the user enters the activation code for an AM software token. Prepare
 * copies the URLs, the trust and overwrite flags and the launch-import settings from the
 * navigation parameter, and typing a code updates the watermark and the Submit button. Submit, or
 * Enter while Submit is enabled, builds a CTKIP OTP specification from the URL without activation
 * code and the typed code, then adds the authenticator. Failure returns to AddAccountViewModel
 * with the status and the user's input. Success may first delete existing software tokens, then
 * names and orders the new token and opens the authenticators list with a success dialog.
 */
using System;
using System.Threading.Tasks;
using EVREREN.SecurID;
using PrivoDor.Storage.DataAccess.DataServices;
using MvvmCross.Navigation;
using PrivoDor.Core.Models;
using PrivoDor.Core.Services;
using PrivoDor.Core.Lang;
using PrivoDor.Core.ViewModels;
using PrivoDor.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using MvvmCross.Commands;
using PrivoDor.Core.Spec_Helpers;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Navigation_Parameters;

namespace PrivoDor.Core.ViewModels
{
    /// <summary>
    /// The activation Code ViewModel, which allows the user to enter the Activation Code which should succeed the Url
    /// Url for AM Tokens is sent along with the Activation Code and if its a Software Token its sent along with the 
    /// Activation Code
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    public class AmActivationCodeViewModel : BaseViewModel<AmTokenNavigateParameter>, IDisposable
    {
        /// <summary>
        /// Filled from the navigation parameter in Prepare and passed on only in the success dialog
        /// parameter; the cancel path sends null instead, and the failure path does not forward it.
        /// </summary>
        public ImportCredentialsOnLaunchConfigurationsModel importCredentialsOnLaunchConfigurationsModel { get; set; }
        #region Binding Properties

        private string _activationCodeHeadingText;
        public string ActivationCodeHeadingText
        {
            get
            {
                return _activationCodeHeadingText;
            }
            set
            {
                _activationCodeHeadingText = value;

                RaisePropertyChanged(() => ActivationCodeHeadingText);
            }
        }
        private string _activationCodeContentText;
        public string ActivationCodeContentText
        {
            get
            {
                return _activationCodeContentText;
            }
            set
            {
                _activationCodeContentText = value;

                RaisePropertyChanged(() => ActivationCodeContentText);
            }
        }

        private string _activationCode;
        public string ActivationCode
        {
            get
            {
                return _activationCode;
            }
            set
            {
                _activationCode = value;

                RaisePropertyChanged(() => ActivationCode);
                // The field is written before these calls, so both read the new code. For example,
                // typing "1" into an empty box hides the watermark and, if no error is showing,
                // enables Submit; clearing it back to "" shows the watermark again and disables
                // Submit.
                UpdateWaterMark();
                CheckIfSubmitBtnEnabled();
            }
        }
        private string _activationCodeTag;
        public string ActivationCodeTag
        {
            get
            {
                return _activationCodeTag;
            }
            set
            {
                _activationCodeTag = value;

                RaisePropertyChanged(() => ActivationCodeTag);
            }
        }
        private bool _showActivationCodeWatermark;
        public bool ShowActivationCodeWatermark
        {
            get
            {
                return _showActivationCodeWatermark;
            }
            set
            {
                _showActivationCodeWatermark = value;

                RaisePropertyChanged(() => ShowActivationCodeWatermark);
            }
        }
        /// <summary>
        /// Starts true, so the panel is shown without any code having to set it.
        /// </summary>
        private bool _isAmActivationCodePanelVisible = true;
        public bool IsAmActivationCodePanelVisible
        {
            get
            {
                return _isAmActivationCodePanelVisible;
            }
            set
            {
                _isAmActivationCodePanelVisible = value;

                RaisePropertyChanged(() => IsAmActivationCodePanelVisible);
            }
        }
        /// <summary>
        /// Its setter does not re-run CheckIfSubmitBtnEnabled, so showing or hiding the error
        /// changes the Submit button only at the next ActivationCode change.
        /// </summary>
        private bool _isErrorOnActivationCodeVisible;
        public bool IsErrorOnActivationCodeVisible
        {
            get
            {
                return _isErrorOnActivationCodeVisible;
            }
            set
            {
                _isErrorOnActivationCodeVisible = value;

                RaisePropertyChanged(() => IsErrorOnActivationCodeVisible);
            }
        }
        private string _activationCodeErrorToolTipText;
        public string ActivationCodeErrorToolTipText
        {
            get
            {
                return _activationCodeErrorToolTipText;
            }
            set
            {
                _activationCodeErrorToolTipText = value;

                RaisePropertyChanged(() => ActivationCodeErrorToolTipText);
            }
        }

        private string _submitBtnName;
        public string SubmitBtnName
        {
            get
            {
                return _submitBtnName;
            }
            set
            {
                _submitBtnName = value;

                RaisePropertyChanged(() => SubmitBtnName);
            }
        }
        private string _cancelBtnName;
        public string CancelBtnName
        {
            get
            {
                return _cancelBtnName;
            }
            set
            {
                _cancelBtnName = value;

                RaisePropertyChanged(() => CancelBtnName);
            }
        }

        private bool _isSubmitBtnEnabled;
        public bool IsSubmitBtnEnabled
        {
            get
            {
                return _isSubmitBtnEnabled;
            }
            set
            {
                _isSubmitBtnEnabled = value;

                RaisePropertyChanged(() => IsSubmitBtnEnabled);
            }
        }
        /// <summary>
        /// Turned on at the start of AddAmTokenToDataBase and turned off again only at the end of a
        /// failed add that ended in an exception. Both navigations leave the page with it still
        /// set.
        /// </summary>
        private bool _isSpinnerVisible;
        public bool IsSpinnerVisible
        {
            get
            {
                return _isSpinnerVisible;
            }
            set
            {
                _isSpinnerVisible = value;

                RaisePropertyChanged(() => IsSpinnerVisible);
            }
        }

        private IMvxCommand _activationCodeLostFocusCommand;
        public IMvxCommand ActivationCodeLostFocusCommand
        {
            get
            {
                return _activationCodeLostFocusCommand;
            }
            set
            {
                _activationCodeLostFocusCommand = value;

                RaisePropertyChanged(() => ActivationCodeLostFocusCommand);
            }
        }

        private IMvxCommand _submitBtnCommand;
        public IMvxCommand SubmitBtnCommand
        {
            get
            {
                return _submitBtnCommand;
            }
            set
            {
                _submitBtnCommand = value;

                RaisePropertyChanged(() => SubmitBtnCommand);
            }
        }
        private IMvxCommand _cancelBtnCommand;
        public IMvxCommand CancelBtnCommand
        {
            get
            {
                return _cancelBtnCommand;
            }
            set
            {
                _cancelBtnCommand = value;

                RaisePropertyChanged(() => CancelBtnCommand);
            }
        }
        private IMvxCommand _enterPressedByUserActCodeCommand;
        public IMvxCommand EnterPressedByUserActCodeCommand
        {
            get
            {
                return _enterPressedByUserActCodeCommand;
            }
            set
            {
                _enterPressedByUserActCodeCommand = value;

                RaisePropertyChanged(() => EnterPressedByUserActCodeCommand);
            }
        }

        #endregion

        #region Private Fields
        private readonly SecurIDAccessClientDb _ixbeTraClientID;
        private bool _isAcceptTrustCert;
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();

        /// <summary>
        /// Both URLs start as empty strings, so if Prepare gets null, the specification and the
        /// models sent back receive "" rather than null. The copied form goes back to the Add
        /// Account page; the form without activation code is the one combined with the typed code.
        /// </summary>
        private string _ctkipUrlAsCopiedByUser = string.Empty;
        private string _amTokenCtkipUrl = string.Empty;

        private IMvxNavigationService mvxNavigationService;
        private IMfaSecurIDService mfaSecurID;
        /// <summary>
        /// Set from the parameter. On success it triggers OverWriteSoftwareToken once and is then
        /// cleared; on failure it is handed back as IsUserAcceptedToOverwrite.
        /// </summary>
        private bool _isOverWriteEnabled;


        #endregion

        /// <summary>
        /// Only the navigation and SecurID services are kept. The initial texts come from
        /// Resources, and the watermark starts visible because ActivationCode is still null.
        /// </summary>
        public AmActivationCodeViewModel(IMvxNavigationService navigationService, IMfaSecurIDService mfaSecurIDService, INotificationService ns, IPrivoDorLogger logger) : base(navigationService, mfaSecurIDService)
        {
            mvxNavigationService = navigationService;
            mfaSecurID = mfaSecurIDService;
            ActivationCodeHeadingText = Resources.Add_Account_Page_Header;
            ActivationCodeContentText = Resources.SoftTokenImportActCodePageContent;
            ActivationCodeTag = Resources.SoftTokenImportActCodeTag;
            ShowActivationCodeWatermark = true;
            SubmitBtnName = Resources.Add_Account_Submit_Btn_Content;
            CancelBtnName = Resources.Cancel_Btn_Text;
        }

        /// <summary>
        /// Runs before the view appears. With a null parameter every field keeps its default: empty
        /// URLs, both flags false and no launch-import settings.
        /// </summary>
        public override void Prepare(AmTokenNavigateParameter parameter)
        {
            if (parameter != null)
            {
                _ctkipUrlAsCopiedByUser = parameter.UnprocessedUrlAsCopiedByUser;
                _amTokenCtkipUrl = parameter.UrlWithoutActivationCode;
                _isAcceptTrustCert = parameter.IsAcceptUntrustCert;
                _isOverWriteEnabled = parameter.IsOverWriteEnabled;
                importCredentialsOnLaunchConfigurationsModel = parameter.ImportCredentialsOnLaunchConfigurationsModel;
            }
        }

        private void ValidateActivationCode()
        {
        }

        /// <summary>
        /// Adds the AM Token with the entered Activation Code. On failure the user is taken back to the
        /// Add Account page, on success to the list of authenticators.
        /// </summary>
        private async Task AddAmTokenToDataBase()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(AddAmTokenToDataBase)))
            {
                // The spinner is raised before the 500 ms wait and the rest of the add work, so it
                // shows even if the code is rejected.
                IsSpinnerVisible = true;
                await Task.Delay(500);
                // Starts as Fail so that if anything below throws, the success branch is skipped
                // and the spinner is hidden at the end. For example, an exception from
                // CreateOtpMethodSpecification is logged, mfaStatus stays Fail, and the method
                // ends with IsSpinnerVisible false, leaving the user on this page.
                MfaStatus mfaStatus = MfaStatus.Fail;
                AddAmAuthenticatorHelper addAmAuthenticatorHelper = new AddAmAuthenticatorHelper(mvxNavigationService, mfaSecurID);
                try
                {
                    // The specification pairs the URL without activation code with the typed
                    // ActivationCode and the untrusted-certificate choice, using the CTKIP seed
                    // source.
                    OtpAuthMethodSpecification otpAuthMethodSpecification = OtpMethodSpecificationHelper.CreateOtpMethodSpecification(OtpSeedSource.Ctkip, _amTokenCtkipUrl, ActivationCode, _isAcceptTrustCert).OtpAuthMethodSpecification;
                    mfaStatus = await addAmAuthenticatorHelper.AddAuthenticator(otpAuthMethodSpecification);
                    // A CTKIP communication error on a URL whose scheme the program appended,
                    // while the secure-protocol request is not yet marked done, updates the shared
                    // import state. The request is marked completed and the appended flag is
                    // cleared, so this condition cannot match again until those singleton flags
                    // are reset.
                    if (mfaStatus == MfaStatus.CtkipCommunicationError && SingletonCtkipImportInfo.Instance.IsSchemaProgrammaticallyAppended && !SingletonCtkipImportInfo.Instance.IsHttpSecureProtocolRequestCompleted)
                    {
                        SingletonCtkipImportInfo.Instance.IsHttpSecureProtocolRequestCompleted = true;
                        SingletonCtkipImportInfo.Instance.IsSchemaProgrammaticallyAppended = false;
                    }
                    // Any non-success status, including the one just handled, goes back to the Add
                    // Account page with the status, the URL as the user copied it, the typed code
                    // and the overwrite choice. The return skips the success handling.
                    if (mfaStatus != MfaStatus.Success)
                    {
                        // The model is disposed when the using block exits, which happens only
                        // after the navigation await completes.
                        using (MfaAuthenticatorModel mfaAuthenticatorModel = new MfaAuthenticatorModel())
                        {
                            mfaAuthenticatorModel.IsSoftwareTokenCtkipWithoutAc = true;
                            mfaAuthenticatorModel.MfaStatus = mfaStatus;
                            mfaAuthenticatorModel.CtkipUrlWithoutAc = _ctkipUrlAsCopiedByUser;
                            mfaAuthenticatorModel.ActivationCodeEnteredByUser = ActivationCode;
                            mfaAuthenticatorModel.IsUserAcceptedToOverwrite = _isOverWriteEnabled;
                            await mvxNavigationService.Navigate<AddAccountViewModel, MfaAuthenticatorModel>(mfaAuthenticatorModel);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the add or from the failure navigation are logged by message
                    // only and not rethrown; mfaStatus then decides what follows.
                    log.LogError("Adding AM Token failed: " + ex.Message);
                }

                if (mfaStatus == MfaStatus.Success)
                {
                    log.LogInfo("Token Imported Successfully.");
                    // OverWriteSoftwareToken is async void in the base class. It deletes each
                    // software token the SDK lists and removes each deleted one's UniqueId from
                    // the stored authenticator order. It is not awaited, so from its first await
                    // the remaining deletions run while the steps below continue.
                    if (_isOverWriteEnabled)
                    {
                        OverWriteSoftwareToken();
                        _isOverWriteEnabled = false;
                    }
                    // Takes the last software token in the authenticator list. If it has no
                    // friendly name, the token is named after its serial number, or "Serial
                    // Number" when that is empty. Its UniqueId is then added at the bottom of the
                    // stored order. This call is also async void and not awaited.
                    UpdateFriendlyNameAndStorage();
                    DialogNavigateParameter dialogNavigateParameter = new DialogNavigateParameter
                    {
                        Title = Resources.Success_Dialog_Header,
                        Message = Resources.OtpCredentialAddedSuccessMessage,
                        IsDialogVisible = true,
                        ImportCredentialsOnLaunchConfigurationsModel = importCredentialsOnLaunchConfigurationsModel
                    };
                    // The dialog parameter carries the launch-import settings on to the
                    // authenticators list, and the return skips the spinner reset.
                    await NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(dialogNavigateParameter);
                    return;
                }
                IsSpinnerVisible = false;
            }
        }

        private void UpdateWaterMark()
        {
            if (string.IsNullOrEmpty(ActivationCode))
            {
                ShowActivationCodeWatermark = true;
                return;
            }
            ShowActivationCodeWatermark = false;
        }

        private void CheckIfSubmitBtnEnabled()
        {
            // For example, code "12345678" with no error showing gives true; the same code with
            // the error visible, or an empty code, gives false.
            IsSubmitBtnEnabled = !IsErrorOnActivationCodeVisible && !string.IsNullOrEmpty(ActivationCode);
        }

        /// <summary>
        /// Navigates back to the Add Account page with the Url as copied by the user.
        /// </summary>
        private async Task GoBackToAddCredentialPage()
        {
            using (new PrivoDorLogContext(_logger, GetType(), nameof(GoBackToAddCredentialPage)))
            {
                using (MfaAuthenticatorModel mfaAuthenticatorModel = new MfaAuthenticatorModel())
                {
                    // CanceledFromActivationCodeView marks this return as coming from Cancel. The
                    // launch-import settings are set to null explicitly so they are not carried
                    // back.
                    mfaAuthenticatorModel.CanceledFromActivationCodeView = true;
                    mfaAuthenticatorModel.CtkipUrlWithoutAc = _ctkipUrlAsCopiedByUser;
                    mfaAuthenticatorModel.ImportCredentialsOnLaunchConfigurationsModel = null;
                    await mvxNavigationService.Navigate<AddAccountViewModel, MfaAuthenticatorModel>(mfaAuthenticatorModel);
                }
            }
        }

        /// <summary>
        /// This is async void because a plain MvxCommand wraps it. It submits only when
        /// IsSubmitBtnEnabled is true, so Enter follows the same rule as the Submit button. The
        /// empty catch stops an exception from escaping the async void method, where the caller
        /// could not observe it.
        /// </summary>
        private async void EnterPressedByUserDuringActCode()
        {
            using (var log = new PrivoDorLogContext(_logger, GetType(), nameof(EnterPressedByUserDuringActCode)))
            {
                try
                {
                    if (IsSubmitBtnEnabled)
                    {
                        log.LogInfo("Enter is pressed and Submit Btn is Enabled, hence going ahead with Adding AM Token.");
                        await AddAmTokenToDataBase();
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Commands are rebuilt on every appearance because ViewDisappearing clears them.
        /// EnableOrDisableCurrentPagescreenshare(false) publishes a display-affinity message whose
        /// value comes from the shared IsDisplayAffinityNeedsToBeEnabled flag.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            LoadAllCommandsAtStart();
            EnableOrDisableCurrentPagescreenshare(false);
        }

        /// <summary>
        /// Clearing the command properties raises change notifications, so bound controls drop
        /// command objects that hold delegates to this instance; Dispose and a forced collection
        /// follow.
        /// </summary>
        public override void ViewDisappearing()
        {
            RemoveRefToAllCommands();
            Dispose();
            GC.Collect();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// ActivationCodeLostFocusCommand and EnterPressedByUserActCodeCommand are synchronous
        /// MvxCommands; Submit and Cancel are MvxAsyncCommands around the Task-returning methods.
        /// </summary>
        public void LoadAllCommandsAtStart()
        {
            ActivationCodeLostFocusCommand = new MvxCommand(ValidateActivationCode);
            SubmitBtnCommand = new MvxAsyncCommand(AddAmTokenToDataBase);
            CancelBtnCommand = new MvxAsyncCommand(GoBackToAddCredentialPage);
            EnterPressedByUserActCodeCommand = new MvxCommand(EnterPressedByUserDuringActCode);
        }

        public void RemoveRefToAllCommands()
        {
            ActivationCodeLostFocusCommand = null;
            SubmitBtnCommand = null;
            CancelBtnCommand = null;
            EnterPressedByUserActCodeCommand = null;
        }
    }
}
