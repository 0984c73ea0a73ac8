/*
 * Holds the bindable state of the add-account page: display texts, visibility and enabled flags
 * for the URL or activation-code field, the QR-code scan and device-binding choices, the token
 * lists and the buttons, plus the command objects the view binds to. Every property setter stores
 * its value and then raises a change notification so the bound view refreshes. UrlOrActivationCode
 * is the only setter that does more: after notifying, it re-runs the watermark update and both
 * button-enable checks, so typing in that field drives the rest of the page's enabled state. Three
 * private command fields sit outside these notifying properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PrivoDor.Core.Models;
using PrivoDor.Core.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using EVREREN.SecurID;
using PrivoDor.Core.Services;
using PrivoDor.Logging;
using PrivoDor.Core.Navigation_Parameters;
using PrivoDor.Core.Spec_Helpers;
using PrivoDor.Core.Helpers;
using PrivoDor.Core.Singleton_Instances;
using System.ComponentModel;
using GongSolutions.Wpf.DragDrop;
using System.Windows;
using MvvmCross;
using Windows.ApplicationModel.Activation;
using System.Security.Principal;
using Newtonsoft.Json.Converters;

namespace PrivoDor.Core.ViewModels
{
    /// <summary>
    /// View model for the AddAccount View which presents the main page for adding Tokens
    /// </summary>
    [SuppressMessage("ReSharper", "ConstantConditionalAccessQualifier")]
    public partial class AddAccountViewModel : BaseViewModel<MfaAuthenticatorModel>, IDataErrorInfo, IDropTarget, IDisposable
    {
        /// <summary>
        /// Configuration of the credentials which are imported programmatically on launch.
        /// </summary>
        public ImportCredentialsOnLaunchConfigurationsModel importCredentialsOnLaunchConfigurationsModel { get; set; }

        #region Binding Properties

        /// <summary>
        /// Every property in this region has the same shape: the setter writes the backing field,
        /// then raises PropertyChanged through a lambda, which takes the property name from the
        /// expression so a rename keeps the notification in step. There is no equality check, so
        /// assigning the same value again still raises a notification and refreshes the binding.
        /// </summary>
        private string _titleName;
        public string TitleName
        {
            get
            {
                return _titleName;
            }
            set
            {
                _titleName = value;

                RaisePropertyChanged(() => TitleName);
            }
        }
        /// <summary>
        /// Whether scanning is allowed is kept apart from whether the scanning panel is shown;
        /// neither setter touches the other, so scanning can be enabled while the panel stays
        /// hidden, or the reverse.
        /// </summary>
        private bool _isQrCodeScanningEnabled;
        public bool IsQrCodeScanningEnabled
        {
            get
            {
                return _isQrCodeScanningEnabled;
            }
            set
            {
                _isQrCodeScanningEnabled = value;

                RaisePropertyChanged(() => IsQrCodeScanningEnabled);
            }
        }
        private bool _isQrCodeScanningPanelVisible;
        public bool IsQrCodeScanningPanelVisible
        {
            get
            {
                return _isQrCodeScanningPanelVisible;
            }
            set
            {
                _isQrCodeScanningPanelVisible = value;

                RaisePropertyChanged(() => IsQrCodeScanningPanelVisible);
            }
        }
        /// <summary>
        /// IsQrCodeNotScanned and IsQrCodeScanned are two independent fields rather than one flag
        /// and its negation; each setter changes only its own value, so code that flips the scan
        /// state has to set both, or the view can show both states, or neither, at once.
        /// </summary>
        private bool _isQrCodeNotScanned;
        public bool IsQrCodeNotScanned
        {
            get
            {
                return _isQrCodeNotScanned;
            }
            set
            {
                _isQrCodeNotScanned = value;

                RaisePropertyChanged(() => IsQrCodeNotScanned);
            }
        }
        private bool _isQrCodeScanned;
        public bool IsQrCodeScanned
        {
            get
            {
                return _isQrCodeScanned;
            }
            set
            {
                _isQrCodeScanned = value;

                RaisePropertyChanged(() => IsQrCodeScanned);
            }
        }
        /// <summary>
        /// Changing this text raises only its own notification; unlike UrlOrActivationCode, it
        /// triggers no watermark update and no button re-check.
        /// </summary>
        private string _deviceBindingTokenEncryptionCode;
        public string DeviceBindingTokenEncryptionCode
        {
            get
            {
                return _deviceBindingTokenEncryptionCode;
            }
            set
            {
                _deviceBindingTokenEncryptionCode = value;

                RaisePropertyChanged(() => DeviceBindingTokenEncryptionCode);
            }
        }
        /// <summary>
        /// HeadingText, PageContentText and PageContentAlternateText carry display strings only;
        /// none of these setters derives one from another, so each must be assigned on its own.
        /// </summary>
        private string _headingText;
        public string HeadingText
        {
            get
            {
                return _headingText;
            }
            set
            {
                _headingText = value;

                RaisePropertyChanged(() => HeadingText);
            }
        }
        private string _pageContentText;
        public string PageContentText
        {
            get
            {
                return _pageContentText;
            }
            set
            {
                _pageContentText = value;

                RaisePropertyChanged(() => PageContentText);
            }
        }
        private string _pageContentAlternateText;
        public string PageContentAlternateText
        {
            get
            {
                return _pageContentAlternateText;
            }
            set
            {
                _pageContentAlternateText = value;

                RaisePropertyChanged(() => PageContentAlternateText);
            }
        }
        /// <summary>
        /// The text typed or pasted into the main input box; its setter is the one place in this
        /// class where a value change drives other state, so the bound text box has to write
        /// through this property rather than the backing field.
        /// </summary>
        private string _urlOrActivationCode;
        public string UrlOrActivationCode
        {
            get
            {
                return _urlOrActivationCode;
            }
            set
            {
                _urlOrActivationCode = value;

                RaisePropertyChanged(() => UrlOrActivationCode);
                // These three calls run after _urlOrActivationCode is assigned, so anything they
                // read from UrlOrActivationCode is already the new value; the watermark is updated
                // first, then the Confirm/Next check, then the Submit check. Writing the backing
                // field directly would skip all three and leave the watermark and button states
                // matching the previous text.
                UpdateWaterMarkForImportCode();
                CheckIfConfirmOrNextBtnisEnabled();
                CheckIfSubmitBtnBeEnabled();
            }
        }
        /// <summary>
        /// Caption of the paste-or-import button only; what the button does comes from
        /// PasteOrImportBtnCommand, so changing this text leaves its action as it was.
        /// </summary>
        private string _pasteOrImportBtnName;
        public string PasteOrImportBtnName
        {
            get
            {
                return _pasteOrImportBtnName;
            }
            set
            {
                _pasteOrImportBtnName = value;

                RaisePropertyChanged(() => PasteOrImportBtnName);
            }
        }
        /// <summary>
        /// Stored rather than derived from UrlOrActivationCode, so it changes only when some code
        /// assigns it explicitly.
        /// </summary>
        private bool _showUrlOrActivationCodeWatermark;
        public bool ShowUrlOrActivationCodeWatermark
        {
            get
            {
                return _showUrlOrActivationCodeWatermark;
            }
            set
            {
                _showUrlOrActivationCodeWatermark = value;

                RaisePropertyChanged(() => ShowUrlOrActivationCodeWatermark);
            }
        }
        private bool _showDeviceBindingToolTip;
        public bool ShowDeviceBindingToolTip
        {
            get
            {
                return _showDeviceBindingToolTip;
            }
            set
            {
                _showDeviceBindingToolTip = value;

                RaisePropertyChanged(() => ShowDeviceBindingToolTip);
            }
        }
        private bool _showBrowseTokensTxt;
        public bool ShowBrowseTokensTxt
        {
            get
            {
                return _showBrowseTokensTxt;
            }
            set
            {
                _showBrowseTokensTxt = value;

                RaisePropertyChanged(() => ShowBrowseTokensTxt);
            }
        }
        /// <summary>
        /// Setting the error flag raises only its own notification and does not re-run the button
        /// checks, so code that shows or hides the error and needs the buttons to follow must
        /// trigger those checks itself.
        /// </summary>
        private bool _isErrorOnUrlOrActivationCodeVisible;
        public bool IsErrorOnUrlOrActivationCodeVisible
        {
            get
            {
                return _isErrorOnUrlOrActivationCodeVisible;
            }
            set
            {
                _isErrorOnUrlOrActivationCodeVisible = value;

                RaisePropertyChanged(() => IsErrorOnUrlOrActivationCodeVisible);
            }
        }

        /// <summary>
        /// The browse link, the token list box and the selected-tokens panel each have an
        /// independent boolean; showing one does not hide another.
        /// </summary>
        private bool _isBrowseLinkVisible;
        public bool IsBrowseLinkVisible
        {
            get
            {
                return _isBrowseLinkVisible;
            }
            set
            {
                _isBrowseLinkVisible = value;

                RaisePropertyChanged(() => IsBrowseLinkVisible);
            }
        }
        private bool _isTokensListBoxVisible;
        public bool IsTokensListBoxVisible
        {
            get
            {
                return _isTokensListBoxVisible;
            }
            set
            {
                _isTokensListBoxVisible = value;

                RaisePropertyChanged(() => IsTokensListBoxVisible);
            }
        }

        private bool _isSelectedTokensPanelVisible;
        public bool IsSelectedTokensPanelVisible
        {
            get
            {
                return _isSelectedTokensPanelVisible;
            }
            set
            {
                _isSelectedTokensPanelVisible = value;

                RaisePropertyChanged(() => IsSelectedTokensPanelVisible);
            }
        }

        /// <summary>
        /// The QR-code and device-binding images each have a Visible flag and a separate Pressed
        /// flag; the setters do not link them, so hiding an image leaves its pressed flag as it
        /// was.
        /// </summary>
        private bool _isScanQrCodeSvgImageVisible;
        public bool IsScanQrCodeSvgImageVisible
        {
            get
            {
                return _isScanQrCodeSvgImageVisible;
            }
            set
            {
                _isScanQrCodeSvgImageVisible = value;

                RaisePropertyChanged(() => IsScanQrCodeSvgImageVisible);
            }
        }
        private bool _isDeviceBindingTokenImageVisible;
        public bool IsDeviceBindingTokenImageVisible
        {
            get
            {
                return _isDeviceBindingTokenImageVisible;
            }
            set
            {
                _isDeviceBindingTokenImageVisible = value;

                RaisePropertyChanged(() => IsDeviceBindingTokenImageVisible);
            }
        }

        private bool _isScanQrCodeSvgImagePressed;
        public bool IsScanQrCodeSvgImagePressed
        {
            get
            {
                return _isScanQrCodeSvgImagePressed;
            }
            set
            {
                _isScanQrCodeSvgImagePressed = value;

                RaisePropertyChanged(() => IsScanQrCodeSvgImagePressed);
            }
        }
        private bool _isDeviceBindingTokenImagePressed;
        public bool IsDeviceBindingTokenImagePressed
        {
            get
            {
                return _isDeviceBindingTokenImagePressed;
            }
            set
            {
                _isDeviceBindingTokenImagePressed = value;

                RaisePropertyChanged(() => IsDeviceBindingTokenImagePressed);
            }
        }

        /// <summary>
        /// Despite the Is prefix, these two properties hold display text, not booleans.
        /// </summary>
        private string _isSelectedScanAnotherQrCodeText;
        public string IsSelectedScanAnotherQrCodeText
        {
            get
            {
                return _isSelectedScanAnotherQrCodeText;
            }
            set
            {
                _isSelectedScanAnotherQrCodeText = value;

                RaisePropertyChanged(() => IsSelectedScanAnotherQrCodeText);
            }
        }
        private string _isSelectedEnterDeviceBindingTokenText;
        public string IsSelectedEnterDeviceBindingTokenText
        {
            get
            {
                return _isSelectedEnterDeviceBindingTokenText;
            }
            set
            {
                _isSelectedEnterDeviceBindingTokenText = value;

                RaisePropertyChanged(() => IsSelectedEnterDeviceBindingTokenText);
            }
        }

        /// <summary>
        /// Independent of IsErrorOnUrlOrActivationCodeVisible, so it keeps its last text while the
        /// error is hidden.
        /// </summary>
        private string _errorUrlTooltipText;
        public string ErrorUrlTooltipText
        {
            get
            {
                return _errorUrlTooltipText;
            }
            set
            {
                _errorUrlTooltipText = value;

                RaisePropertyChanged(() => ErrorUrlTooltipText);
            }
        }
        private string _continueBtnText;
        public string ContinueBtnText
        {
            get
            {
                return _continueBtnText;
            }
            set
            {
                _continueBtnText = value;

                RaisePropertyChanged(() => ContinueBtnText);
            }
        }
        private string _confirmBtnText;
        public string ConfirmBtnText
        {
            get
            {
                return _confirmBtnText;
            }
            set
            {
                _confirmBtnText = value;

                RaisePropertyChanged(() => ConfirmBtnText);
            }
        }
        private string _selectedQrCodeTagText;
        public string SelectedQrCodeTagText
        {
            get
            {
                return _selectedQrCodeTagText;
            }
            set
            {
                _selectedQrCodeTagText = value;

                RaisePropertyChanged(() => SelectedQrCodeTagText);
            }
        }
        /// <summary>
        /// The selected device-binding token is held as a plain string, not as a token object.
        /// </summary>
        private string _selectedDeviceBindingToken;
        public string SelectedDeviceBindingToken
        {
            get
            {
                return _selectedDeviceBindingToken;
            }
            set
            {
                _selectedDeviceBindingToken = value;

                RaisePropertyChanged(() => SelectedDeviceBindingToken);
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

        /// <summary>
        /// CustomIconText and IsCustomIconVisible are separate; setting the text does not show the
        /// icon.
        /// </summary>
        private string _customIconText;
        public string CustomIconText
        {
            get
            {
                return _customIconText;
            }
            set
            {
                _customIconText = value;

                RaisePropertyChanged(() => CustomIconText);
            }
        }
        private bool _isCustomIconVisible;
        public bool IsCustomIconVisible
        {
            get
            {
                return _isCustomIconVisible;
            }
            set
            {
                _isCustomIconVisible = value;

                RaisePropertyChanged(() => IsCustomIconVisible);
            }
        }
        /// <summary>
        /// Enabled states for Cancel and for the shared Continue/Confirm button; one flag,
        /// IsContinueOrConfirmBtnEnabled, gates that button whichever of ContinueBtnText or
        /// ConfirmBtnText it shows.
        /// </summary>
        private bool _isCancelBtnEnabled;
        public bool IsCancelBtnEnabled
        {
            get
            {
                return _isCancelBtnEnabled;
            }
            set
            {
                _isCancelBtnEnabled = value;

                RaisePropertyChanged(() => IsCancelBtnEnabled);
            }
        }

        private bool _isContinueOrConfirmBtnEnabled;
        public bool IsContinueOrConfirmBtnEnabled
        {
            get
            {
                return _isContinueOrConfirmBtnEnabled;
            }
            set
            {
                _isContinueOrConfirmBtnEnabled = value;

                RaisePropertyChanged(() => IsContinueOrConfirmBtnEnabled);
            }
        }

        /// <summary>
        /// Commands are exposed as notifying properties rather than read-only fields, so a command
        /// object assigned after the view has bound still reaches the control, and setting one to
        /// null raises a notification that leaves the bound control with no command.
        /// </summary>
        private IMvxCommand _urlOrActivationCodeLostFocusCommand;
        public IMvxCommand UrlOrActivationCodeLostFocusCommand
        {
            get
            {
                return _urlOrActivationCodeLostFocusCommand;
            }
            set
            {
                _urlOrActivationCodeLostFocusCommand = value;

                RaisePropertyChanged(() => UrlOrActivationCodeLostFocusCommand);
            }
        }
        private IMvxCommand _pasteOrImportBtnCommand;
        public IMvxCommand PasteOrImportBtnCommand
        {
            get
            {
                return _pasteOrImportBtnCommand;
            }
            set
            {
                _pasteOrImportBtnCommand = value;

                RaisePropertyChanged(() => PasteOrImportBtnCommand);
            }
        }

        /// <summary>
        /// Mouse enter, mouse leave and press on the scan image are three separate commands; each
        /// must be assigned for its gesture to reach the view model.
        /// </summary>
        private IMvxCommand _scanQrCodeSvgImageMouseEnterCommand;
        public IMvxCommand ScanQrCodeSvgImageMouseEnterCommand
        {
            get
            {
                return _scanQrCodeSvgImageMouseEnterCommand;
            }
            set
            {
                _scanQrCodeSvgImageMouseEnterCommand = value;

                RaisePropertyChanged(() => ScanQrCodeSvgImageMouseEnterCommand);
            }
        }
        private IMvxCommand _scanQrCodeSvgImageMouseLeaveCommand;
        public IMvxCommand ScanQrCodeSvgImageMouseLeaveCommand
        {
            get
            {
                return _scanQrCodeSvgImageMouseLeaveCommand;
            }
            set
            {
                _scanQrCodeSvgImageMouseLeaveCommand = value;

                RaisePropertyChanged(() => ScanQrCodeSvgImageMouseLeaveCommand);
            }
        }

        private IMvxCommand _scanQrCodeSvgImagePressedCommand;
        public IMvxCommand ScanQrCodeSvgImagePressedCommand
        {
            get
            {
                return _scanQrCodeSvgImagePressedCommand;
            }
            set
            {
                _scanQrCodeSvgImagePressedCommand = value;

                RaisePropertyChanged(() => ScanQrCodeSvgImagePressedCommand);
            }
        }
        /// <summary>
        /// Press on the device-binding image has its own command, separate from the QR-code press
        /// command.
        /// </summary>
        private IMvxCommand _deviceBindingTokenImagePressedCommand;
        public IMvxCommand DeviceBindingTokenImagePressedCommand
        {
            get
            {
                return _deviceBindingTokenImagePressedCommand;
            }
            set
            {
                _deviceBindingTokenImagePressedCommand = value;

                RaisePropertyChanged(() => DeviceBindingTokenImagePressedCommand);
            }
        }
        private IMvxCommand _continueOrConfirmBtnCommand;
        public IMvxCommand ContinueOrConfirmBtnCommand
        {
            get
            {
                return _continueOrConfirmBtnCommand;
            }
            set
            {
                _continueOrConfirmBtnCommand = value;

                RaisePropertyChanged(() => ContinueOrConfirmBtnCommand);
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
        private IMvxCommand _addTokenBtnCommand;
        public IMvxCommand AddTokenBtnCommand
        {
            get
            {
                return _addTokenBtnCommand;
            }
            set
            {
                _addTokenBtnCommand = value;

                RaisePropertyChanged(() => AddTokenBtnCommand);
            }
        }

        /// <summary>
        /// Enter is split into two commands named for phase one and phase two; each is its own
        /// property, so the two can be assigned and bound independently.
        /// </summary>
        private IMvxCommand _enterPressedByUserPhaseOneCommand;
        public IMvxCommand EnterPressedByUserPhaseOneCommand
        {
            get
            {
                return _enterPressedByUserPhaseOneCommand;
            }
            set
            {
                _enterPressedByUserPhaseOneCommand = value;

                RaisePropertyChanged(() => EnterPressedByUserPhaseOneCommand);
            }
        }

        private IMvxCommand _enterPressedByUserPhaseTwoCommand;
        public IMvxCommand EnterPressedByUserPhaseTwoCommand
        {
            get
            {
                return _enterPressedByUserPhaseTwoCommand;
            }
            set
            {
                _enterPressedByUserPhaseTwoCommand = value;

                RaisePropertyChanged(() => EnterPressedByUserPhaseTwoCommand);
            }
        }

        #endregion

        #region Private Fields


        /// <summary>
        /// These command fields are not wrapped by notifying properties, so assigning them raises
        /// no PropertyChanged. _browseLinkClickedCommand is typed as the concrete MvxCommand, while
        /// the other two use the IMvxCommand interface.
        /// </summary>
        private MvxCommand _browseLinkClickedCommand;
        private IMvxCommand _removeSelectedTokensCommand;
        private IMvxCommand _removeSelectedTokensFromListViewCommand;
        #endregion
    }
}
