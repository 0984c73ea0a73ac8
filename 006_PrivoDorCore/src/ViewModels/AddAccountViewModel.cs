using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using GongSolutions.Wpf.DragDrop;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

using EVREREN.SecurID;
using EVREREN.SecurID.Hardware;

using PrivoDor.Core.Helpers;
using PrivoDor.Core.Models;
using PrivoDor.Core.Services;
using PrivoDor.Logging;
using PrivoDor.Storage;
using PrivoDor.Storage.DataAccess.DataServices;


namespace PrivoDor.Core.ViewModels {
  public partial class AddAccountViewModel : BaseViewModel<MfaAuthenticatorModel>, IDataErrorInfo, IDropTarget, IDisposable {
    /// <summary>
    /// This is used for subscriptions such as _gpoConfigurationChangedToken and the device password
    /// tokens. Those tokens must be kept for as long as the subscriptions are needed.
    /// </summary>
    private IMvxMessenger _localMessenger;
    private IMvxNavigationService mvxNavigationService;
    private MvxSubscriptionToken _gpoConfigurationChangedToken;

    private INotificationService _NotificationService;
    private IMfaSecurIDService mfaSecurID;
    private IStorageService _storageService;
    private bool _isOnlyOneSoftwareTokenImportAllowed;
    protected IProgress<int> ProgressProvider;

    private string _tagForRegCode;
    private string _tagForEmailId;
    private string _tagForAccountName;
    private string _addAccountPageHeader;
    private string _addAccountPageSubtitle;
    private string _registrationCodeEnteredByUser;
    private string _emailIdEnteredByUser;
    private string _accountNameEnteredByUser;
    private string _regCode;
    private string _emailId;
    private string _accountName;
    private string _submitBtnName;
    private string _emailToolTipText;
    private bool _isError;
    private bool _isEmailError;
    private bool _isEmailToolTipEnabled;
    private bool _isMultipleError;
    private bool _isSubmitBtnEnabled;
    private bool _isSpinnerVisible;
    private string _result;
    private bool _isUserAcceptforOverwriteSoftwareToken;
    private IMvxAsyncCommand _submitBtnCommand;
    private IMvxCommand _lostFocusCommand;
    private IMvxCommand _regCodeLostFocusCommand;
    private IMvxCommand _closeErrorDialogCommand;

    private SecurIDAccessClientDb _ixbeTraClientID;

    private int count;

    private IMvxCommand _closeDialogCommand;
    private IMvxAsyncCommand _acceptDialogCommand;
    /// <summary>
    /// This token and _devicePwdCancelDuringImportToken hold the device password subscriptions used
    /// during import. Releasing a token ends its subscription.
    /// </summary>
    private MvxSubscriptionToken _devicePwdDuringImportToken;
    private MvxSubscriptionToken _devicePwdCancelDuringImportToken;

    private IMvxCommand _closeActionDialogCommand;

    private bool IsOtpMethodRegistration;
    private bool _isImportFromBrowse;
    /// <summary>
    /// This holds a file password as a SecureString, not a plain string, so the value is not kept
    /// in an ordinary string field.
    /// </summary>
    private SecureString _fileProtectedPassword;
    private bool IsAcceptUntrustCert;

    private bool IsCtkipUrl;


    private bool IsCtfData;

    private bool IsCtkipWithoutActCodeUrl;

    /// <summary>
    /// This counts token files for import. _isOnlyOneSoftwareTokenImportAllowed is held alongside
    /// it for the import path.
    /// </summary>
    private int _sdtidFileCount;

    /// <summary>
    /// Both DS100 flags start false. They are only true after the registration flow has marked the
    /// registration as DS100.
    /// </summary>
    private bool IsDs100Registration = false;

    private bool IsDs100RegistrationFromMyPage = false;

    public IMvxAsyncCommand SubmitBtnCommand {
      get {
        return this._submitBtnCommand;
      }
      set {
        this._submitBtnCommand = value;
        this.RaisePropertyChanged(() => this.SubmitBtnCommand);
      }
    }

    public IMvxCommand LostFocusCommand {
      get {
        return this._lostFocusCommand;
      }
      set {
        this._lostFocusCommand = value;
        this.RaisePropertyChanged(() => this.LostFocusCommand);
      }
    }

    public IMvxCommand RegCodeLostFocusCommand {
      get {
        return this._regCodeLostFocusCommand;
      }
      set {
        this._regCodeLostFocusCommand = value;
        this.RaisePropertyChanged(() => this.RegCodeLostFocusCommand);
      }
    }

    public IMvxCommand CloseErrorDialogCommand {
      get {
        return this._closeErrorDialogCommand;
      }
      set {
        this._closeErrorDialogCommand = value;
        this.RaisePropertyChanged(() => this.CloseErrorDialogCommand);
      }
    }

    /// <summary>
    /// Gets or sets the close dialog command.
    /// </summary>
    /// <value>
    /// The close dialog command.
    /// </value>
    public IMvxCommand CloseDialogCommand {
      get {
        return this._closeDialogCommand;
      }
      set {
        this._closeDialogCommand = value;
        this.RaisePropertyChanged(() => this.CloseDialogCommand);
      }
    }

    /// <summary>
    /// Gets or sets the accept dialog command.
    /// </summary>
    /// <value>
    /// The accept dialog command.
    /// </value>
    public IMvxAsyncCommand AcceptDialogCommand {
      get {
        return this._acceptDialogCommand;
      }
      set {
        this._acceptDialogCommand = value;
        this.RaisePropertyChanged(() => this.AcceptDialogCommand);
      }
    }

    /// <summary>
    /// Gets or sets the close action dialog command.
    /// </summary>
    /// <value>
    /// The close action dialog command.
    /// </value>
    public IMvxCommand CloseActionDialogCommand {
      get {
        return this._closeActionDialogCommand;
      }
      set {
        this._closeActionDialogCommand = value;
        this.RaisePropertyChanged(() => this.CloseActionDialogCommand);
      }
    }

    private HardwareAccessibility hardwareAccessibility;
    private bool _isDialogWithNoHeaderVisible;
    private bool _dialogServiceWithNoHeaderOnFocus;
    private string _dialogContent;
    private string _dialogBtnText;
    private string _dialogCancelBtnText;
    private bool _isAllowOnlySoftTokenDialogVisible;

    private string _dialogTitle;
    private bool _isErrorCloseButtonInFocus;
    private PasswordManagementModel _passwordanagement;
    private ElevatedPrevilegesModel _elevatedPrevilegesModel;
    private Ds100AuthenticatorModel _ds100AuthenticatorModel;
    private ErrorDuringFidoOrDs100ManagementModel _errorDuringFidoOrDs100ManagementModel;
    private bool _isRegCodeTextBoxEnabled;
    private bool _isEmailTextBoxEnabled;
    private bool _isAccountNameTextBoxEnabled;
    private int _progress;

    private bool _isRegCodeFocused;

    private bool _dialogServiceCancelBtnOnFocus;


    private bool _isRegCodeToolTipEnabled;
    private string _regCodeToolTipText;
    private bool _isAccountNameToolTipEnabled;
    private string _accountNameToolTipText;
    private bool _isAddAccountHeaderVisible;
    private bool _isAddAccountContentVisible;


    private bool _isStImportSpinnerVisible;
    private string _importStTokenPageHeader;
    private string _importStTokenPageSubtitle;
    private string _importFilePath;
    private bool _isStMultipleError;
    private bool _isFilePathTextBoxEnabled;
    private bool _isImportFilePathErrorToolTipEnabled;
    private string _browseFileBtnContent;
    private IMvxCommand _browseFileBtnCommand;
    private string _importTokenSubmitBtnName;
    private IMvxCommand _importTokenSubmitBtnCommand;
    private bool _isImportTokenSubmitBtnEnabled;

    private bool _isImportStTokenFocused;
    public ImportCredentialsOnLaunchConfigurationsModel ImportCredentialsOnLaunchConfigurationsModel { get; set; }

    public IMvxCommand DeleteFileButtonClicked {
      get { return this._deleteFileButtonClicked; }
      set {
        this._deleteFileButtonClicked = value;
        this.RaisePropertyChanged(() => this.DeleteFileButtonClicked);
      }
    }

    private IMvxCommand _deleteFileButtonClicked;

    private string _deleteFontIcon;
    private string _dragDropFileHere;
    private string _dragDropFileOr;

    private string _chooseFileBtnContent;
    private string _enterDetailsRadioBtnContent;
    private string _importFileRadioBtnContent;
    private string _selectedFileLabel;
    private bool _isFileSelectedForImport;
    private string _displayFileName;
    private bool _isImportFileViewVisible;
    private bool _importFileChecked;
    private EnterDevicePasswordModel _enterDevicePasswordModel;

    private IMvxCommand _enterPressedByUserDuringAddCred;

    private string _failureMessageIcon;
    private string _closeMessageIcon;
    private IMvxCommand _closeErrorMessageBtnCommand;
    private bool _isCtkipUrlError;
    private bool _isCasOtpCredLimitReachedDialogVisible;
    private string _ctkipUrlError1;
    private string _ctkipUrlError2;
    private bool _importTokenBtnFocus;
    private bool _isSubmitBtnInFocus;
    private bool _isRequireUserToInsertDs100;
    private bool _ds100DeviceRemovedInProgress;
    private bool _ds100DeviceInsertedDuringProgress;

    private DS100Authenticator DS100AuthenticatorInUse;

    private bool _isUserSelectedDevice;
    /// <summary>
    /// This and _isSubmitBtnClicked start false, so no DS100 selection or submit is assumed to be
    /// in progress when the screen opens.
    /// </summary>
    private bool _multipleDs100SelectionInProgress = false;
    private bool _isSubmitBtnClicked = false;
    private bool _isUserSelectedDs100CredToDelete;
    private bool _isAcceptServerCertDialogVisible;
    private string _acceptServerCertDialogServerName;
    private IMvxCommand _closeAcceptServerCertDialogCommand;
    private IMvxCommand _acceptServerCertCommand;
    private bool _isTrustCertAcceptAfterActivationCode;
    private string _acceptServerCertDialogTitle;
    private string _acceptServerCertDialogServerLabel;
    private string _acceptServerCertDialogContent;
    private string _acceptServerCertDialogCancelBtnText;
    private string _acceptServerCertDialogBtnText;

    /// <summary>
    /// Gets or Sets the RegCode
    /// </summary>
    public string RegCode {
      get { return this._regCode; }
      set {
        this._regCode = value;
        this.RaisePropertyChanged(() => this.RegCode);
        // The code is stored and the change is raised before the dependent updates run, so
        // UpdateRegistrationCode and CheckForDs100Registration both read the new value through
        // RegCode. This setter always raises and re-runs both checks, even when the same value is
        // assigned again.
        this.UpdateRegistrationCode();
        // The DS100 check runs after the registration-code update, so it sees any state that
        // update has just set. Keep this order if either call is moved.
        this.CheckForDs100Registration();
      }
    }

    /// <summary>
    /// Gets or Sets the EmailId
    /// </summary>
    [RegularExpression("^[^\\s][a-zA-Z0-9\\u0080-\\uFFFF.@_\\-%+!#$%&'*/=\\?\\^`{|}~\\[\\]\\(\\)<>:;\\x22;,\\\\]*$", ErrorMessage = "Error")]
    [EmailAddress(ErrorMessage = "Error")]
    public string EmailId {
      get { return this._emailId; }
      set {
        this._emailId = value;
        this.RaisePropertyChanged(() => this.EmailId);
        // The value is stored and raised before UpdateEmailId runs. That method therefore
        // validates the text just entered, not the previous text.
        this.UpdateEmailId();
      }
    }

    /// <summary>
    /// Gets or Sets the AccountName
    /// </summary>
    [RegularExpression("^[a-zA-Z0-9-_]*$", ErrorMessage = "Error")]
    public string AccountName {
      get { return this._accountName; }
      set {
        this._accountName = value;
        this.RaisePropertyChanged(() => this.AccountName);
        // The change is raised before UpdateAccountName runs, so any tooltip or error state that
        // method sets follows the new text.
        this.UpdateAccountName();
      }
    }

    /// <summary>
    /// Gets or Sets value for IsDialogWithNoHeaderVisible
    /// </summary>
    public bool IsDialogWithNoHeaderVisible {
      get {
        return this._isDialogWithNoHeaderVisible;
      }
      set {
        this._isDialogWithNoHeaderVisible = value;
        this.RaisePropertyChanged(() => this.IsDialogWithNoHeaderVisible);
      }
    }

    /// <summary>
    /// Gets or Sets value for DialogServiceWithNoHeaderOnFocus
    /// </summary>
    public bool DialogServiceWithNoHeaderOnFocus {
      get {
        return this._dialogServiceWithNoHeaderOnFocus;
      }
      set {
        this._dialogServiceWithNoHeaderOnFocus = value;
        this.RaisePropertyChanged(() => this.DialogServiceWithNoHeaderOnFocus);
      }
    }

    /// <summary>
    /// Gets or Sets value for DialogContent
    /// </summary>
    public string DialogContent {
      get {
        return this._dialogContent;
      }
      set {
        // SetProperty stores the value and raises PropertyChanged only when the new value differs
        // from the current one. Properties written this way stay silent when the same value is
        // assigned again, unlike the setters that call RaisePropertyChanged directly.
        this.SetProperty(ref this._dialogContent, value, nameof(this.DialogContent));
      }
    }

    /// <summary>
    /// Gets or Sets value for DialogBtnText
    /// </summary>
    public string DialogBtnText {
      get {
        return this._dialogBtnText;
      }
      set {
        this.SetProperty(ref this._dialogBtnText, value, nameof(this.DialogBtnText));
      }
    }

    /// <summary>
    /// Gets or Sets value for DialogCancelBtnText
    /// </summary>
    public string DialogCancelBtnText {
      get {
        return this._dialogCancelBtnText;
      }
      set {
        this.SetProperty(ref this._dialogCancelBtnText, value, nameof(this.DialogCancelBtnText));
      }
    }

    /// <summary>
    /// Gets or Sets value for IsAllowOnlySoftTokenDialogVisible
    /// </summary>
    public bool IsAllowOnlySoftTokenDialogVisible {
      get {
        return this._isAllowOnlySoftTokenDialogVisible;
      }
      set {
        this.SetProperty(ref this._isAllowOnlySoftTokenDialogVisible, value, nameof(this.IsAllowOnlySoftTokenDialogVisible));
      }
    }

    /// <summary>
    /// Gets or Sets value for The title name of dialog box.
    /// </summary>
    public string DialogTitle {
      get { return this._dialogTitle; }
      set { this.SetProperty(ref this._dialogTitle, value, nameof(this.DialogTitle)); }
    }

    /// <summary>
    /// Gets or Sets the SubmitBtnEnabled Boolean On/Off
    /// </summary>
    public bool IsSubmitBtnEnabled {
      get { return _isSubmitBtnEnabled; }
      // Because SetProperty skips unchanged values, assigning the current enabled state does not
      // notify the view again.
      set { this.SetProperty(ref this._isSubmitBtnEnabled, value, nameof(this.IsSubmitBtnEnabled)); }
    }

    /// <summary>
    /// Gets or Sets the RegCode Tag
    /// </summary>
    public string TagForRegCode {
      get { return this._tagForRegCode; }
      set {
        this.SetProperty(ref this._tagForRegCode, value, nameof(this.TagForRegCode));
      }
    }

    /// <summary>
    /// Gets or Sets the EmailId_Tag
    /// </summary>
    public string TagForEmailId {
      get { return this._tagForEmailId; }
      set {
        this.SetProperty(ref this._tagForEmailId, value, nameof(this.TagForEmailId));
      }
    }

    /// <summary>
    /// Gets or Sets the AccountName_Tag
    /// </summary>
    public string TagForAccountName {
      get { return this._tagForAccountName; }
      set {
        this.SetProperty(ref this._tagForAccountName, value, nameof(this.TagForAccountName));
      }
    }
    /// <summary>
    /// Gets or Sets the SubmitBtnName
    /// </summary>
    public string SubmitBtnName {
      get { return this._submitBtnName; }
      set {
        this.SetProperty(ref this._submitBtnName, value, nameof(this.SubmitBtnName));
      }
    }
    /// <summary>
    /// Gets or Sets the _addAccountPageHeader
    /// </summary>
    public string AddAccountPageHeader {
      get { return this._addAccountPageHeader; }
      set {
        this.SetProperty(ref this._addAccountPageHeader, value, nameof(this.AddAccountPageHeader));
      }
    }
    /// <summary>
    /// Gets or Sets the AddAccountPageSubtitle
    /// </summary>
    public string AddAccountPageSubtitle {
      get { return this._addAccountPageSubtitle; }
      set {
        this.SetProperty(ref this._addAccountPageSubtitle, value, nameof(this.AddAccountPageSubtitle));
      }
    }
    /// <summary>
    /// Gets or Sets the result
    /// </summary>
    public string Result {
      get { return this._result; }
      set { this.SetProperty(ref this._result, value, nameof(this.Result)); }
    }
    /// <summary>
    /// Gets or Sets the _isEmailToolTipEnabled flag
    /// </summary>
    public bool IsEmailToolTipEnabled {
      get { return this._isEmailToolTipEnabled; }
      set {
        this.SetProperty(ref this._isEmailToolTipEnabled, value, nameof(this.IsEmailToolTipEnabled));
      }
    }
    /// <summary>
    /// Gets or Sets the _EmailToolTipText flag
    /// </summary>
    public string EmailToolTipText {
      get { return this._emailToolTipText; }
      set {
        this.SetProperty(ref this._emailToolTipText, value, nameof(this.EmailToolTipText));
      }
    }
    /// <summary>
    /// Gets or Sets the ISError flag
    /// </summary>
    public bool IsError {
      get { return this._isError; }
      set { this.SetProperty(ref this._isError, value, nameof(this.IsError)); }
    }
    /// <summary>
    /// Gets or Sets the ISErrorCloseButtonInFocus flag
    /// </summary>
    public bool IsErrorCloseButtonInFocus {
      get { return this._isErrorCloseButtonInFocus; }
      set {
        this.SetProperty(ref this._isErrorCloseButtonInFocus, value, nameof(this.IsErrorCloseButtonInFocus));
      }
    }
    /// <summary>
    /// Gets or Sets the ISErrorEmail flag
    /// </summary>
    public bool IsEmailError {
      get { return this._isEmailError; }
      set { this.SetProperty(ref this._isEmailError, value, nameof(this.IsEmailError)); }
    }
    /// <summary>
    /// Gets or Sets the ISMultipleError flag
    /// </summary>
    public bool IsMultipleError {
      get { return this._isMultipleError; }
      set { this.SetProperty(ref this._isMultipleError, value, nameof(this.IsMultipleError)); }
    }

    /// <summary>
    /// Gets or Sets the PasswordManagementModel flag
    /// </summary>
    public PasswordManagementModel PasswordManagementModel {
      get { return this._passwordanagement; }
      set {
        // The model reference is replaced and raised as a whole. Changes made inside the existing
        // model are not reported by this property.
        this._passwordanagement = value;
        this.RaisePropertyChanged(() => this.PasswordManagementModel);
      }
    }

    /// <summary>
    /// Gets or Sets the ElevatedPrevilegesModel flag
    /// </summary>
    public ElevatedPrevilegesModel ElevatedPrevilegesModel {
      get { return this._elevatedPrevilegesModel; }
      set {
        // The whole model is replaced and raised. Edits to its members are not reported by this
        // setter.
        this._elevatedPrevilegesModel = value;
        this.RaisePropertyChanged(() => this.ElevatedPrevilegesModel);
      }
    }

    /// <summary>
    /// Gets or Sets the Ds100AuthenticatorModel flag
    /// </summary>
    public Ds100AuthenticatorModel Ds100AuthenticatorModel {
      get { return this._ds100AuthenticatorModel; }
      set {
        // The whole model is replaced and raised. Edits made inside the current model are not
        // reported here.
        this._ds100AuthenticatorModel = value;
        this.RaisePropertyChanged(() => this.Ds100AuthenticatorModel);
      }
    }

    /// <summary>
    /// Gets or Sets the ErrorDuringFidoOrDs100ManagementModel flag
    /// </summary>
    public ErrorDuringFidoOrDs100ManagementModel ErrorDuringFidoOrDs100ManagementModel {
      get { return this._errorDuringFidoOrDs100ManagementModel; }
      set {
        // The whole model is replaced and raised. Its own members report their own changes.
        this._errorDuringFidoOrDs100ManagementModel = value;
        this.RaisePropertyChanged(() => this.ErrorDuringFidoOrDs100ManagementModel);
      }
    }
    /// <summary>
    /// Gets or Sets the IsSpinnerVisible flag
    /// </summary>
    public bool IsSpinnerVisible {
      get { return this._isSpinnerVisible; }
      set {
        this.SetProperty(ref this._isSpinnerVisible, value, nameof(this.IsSpinnerVisible));
      }
    }

    /// <summary>
    /// Gets or Sets the isRegCodeTextBoxEnabled flag
    /// </summary>
    public bool IsRegCodeTextBoxEnabled {
      get { return this._isRegCodeTextBoxEnabled; }
      set {
        this._isRegCodeTextBoxEnabled = value;
        this.RaisePropertyChanged(() => this.IsRegCodeTextBoxEnabled);
      }
    }

    /// <summary>
    /// Gets or Sets the IsEmailTextBoxEnabled flag
    /// </summary>
    public bool IsEmailTextBoxEnabled {
      get { return this._isEmailTextBoxEnabled; }
      set {
        this._isEmailTextBoxEnabled = value;
        this.RaisePropertyChanged(() => this.IsEmailTextBoxEnabled);
      }
    }

    /// <summary>
    /// Gets or Sets the IsAccountNameTextBoxEnabled flag
    /// </summary>
    public bool IsAccountNameTextBoxEnabled {
      get { return this._isAccountNameTextBoxEnabled; }
      set {
        this._isAccountNameTextBoxEnabled = value;
        this.RaisePropertyChanged(() => this.IsAccountNameTextBoxEnabled);
      }
    }

    /// <summary>
    /// Gets or Sets the Progress value
    /// </summary>
    public int Progress {
      set {
        // Progress raises a change on every assignment, including repeated values, so each report
        // from ProgressProvider reaches the view. Nothing here limits the value to a range.
        this._progress = value;
        this.RaisePropertyChanged(() => this.Progress);
      }
      get {
        return this._progress;
      }
    }

    /// <summary>
    /// Gets or Sets the IsRegCodeFocused Boolean value
    /// </summary>
    public bool IsRegCodeFocused {
      get {
        return this._isRegCodeFocused;
      }
      set {
        // Focus flags raise on every assignment, so setting true again while the flag is already
        // true still notifies the view. The view can use that to move focus back to the control.
        this._isRegCodeFocused = value;
        this.RaisePropertyChanged(() => this.IsRegCodeFocused);
      }
    }

    /// <summary>
    /// Gets or Sets the DialogServiceCancelBtnOnFocus Boolean value
    /// </summary>
    public bool DialogServiceCancelBtnOnFocus {
      get {
        return this._dialogServiceCancelBtnOnFocus;
      }
      set {
        // As with IsRegCodeFocused, this always raises, so the same value can be reassigned to
        // request focus again.
        this._dialogServiceCancelBtnOnFocus = value;
        this.RaisePropertyChanged(() => this.DialogServiceCancelBtnOnFocus);
      }
    }

    /// <summary>
    /// Gets or Sets the IsRegCodeToolTipEnabled flag
    /// </summary>
    public bool IsRegCodeToolTipEnabled {
      get {
        return this._isRegCodeToolTipEnabled;
      }
      set {
        this._isRegCodeToolTipEnabled = value;
        this.RaisePropertyChanged(() => this.IsRegCodeToolTipEnabled);
      }
    }

    /// <summary>
    /// Gets or Sets the RegCodeToolTipText
    /// </summary>
    public string RegCodeToolTipText {
      get {
        return this._regCodeToolTipText;
      }
      set {
        this._regCodeToolTipText = value;
        this.RaisePropertyChanged(() => this.RegCodeToolTipText);
      }
    }

    /// <summary>
    /// Gets or Sets the IsAccountNameToolTipEnabled flag
    /// </summary>
    public bool IsAccountNameToolTipEnabled {
      get {
        return this._isAccountNameToolTipEnabled;
      }
      set {
        this._isAccountNameToolTipEnabled = value;
        this.RaisePropertyChanged(() => this.IsAccountNameToolTipEnabled);
      }
    }

    /// <summary>
    /// Gets or Sets the AccountNameToolTipText
    /// </summary>
    public string AccountNameToolTipText {
      get {
        return this._accountNameToolTipText;
      }
      set {
        this._accountNameToolTipText = value;
        this.RaisePropertyChanged(() => this.AccountNameToolTipText);
      }
    }

    /// <summary>
    /// Gets or Sets the IsAddAccountHeaderVisible flag
    /// </summary>
    public bool IsAddAccountHeaderVisible {
      get {
        return this._isAddAccountHeaderVisible;
      }
      set {
        this._isAddAccountHeaderVisible = value;
        this.RaisePropertyChanged(() => this.IsAddAccountHeaderVisible);
      }
    }

    /// <summary>
    /// Gets or Sets the IsAddAccountContentVisible flag
    /// </summary>
    public bool IsAddAccountContentVisible {
      get {
        return this._isAddAccountContentVisible;
      }
      set {
        this._isAddAccountContentVisible = value;
        this.RaisePropertyChanged(() => this.IsAddAccountContentVisible);
      }
    }

    /// <summary>
    /// Gets or Sets the IsStImportSpinnerVisible flag
    /// </summary>
    public bool IsStImportSpinnerVisible {
      get { return this._isStImportSpinnerVisible; }
      set {
        // This spinner flag is separate from IsSpinnerVisible and belongs to the file import path.
        // It always raises, even when the value is unchanged.
        this._isStImportSpinnerVisible = value;
        this.RaisePropertyChanged(() => this.IsStImportSpinnerVisible);
      }
    }

    /// <summary>
    /// Gets or Sets the ImportStTokenPageHeader
    /// </summary>
    public string ImportStTokenPageHeader {
      get {
        return this._importStTokenPageHeader;
      }
      set {
        this._importStTokenPageHeader = value;
        this.RaisePropertyChanged(() => this.ImportStTokenPageHeader);
      }
    }

    /// <summary>
    /// Gets or Sets the ImportStTokenPageSubtitle
    /// </summary>
    public string ImportStTokenPageSubtitle {
      get {
        return this._importStTokenPageSubtitle;
      }
      set {
        this._importStTokenPageSubtitle = value;
        this.RaisePropertyChanged(() => this.ImportStTokenPageSubtitle);
      }
    }

    /// <summary>
    /// Gets or Sets the ImportFilePath
    /// </summary>
    public string ImportFilePath {
      get {
        return this._importFilePath;
      }
      set {
        this._importFilePath = value;
        this.RaisePropertyChanged(() => this.ImportFilePath);
        // The path is validated before the submit state is recomputed, so
        // CheckIfImportFileSubmitBtnEnabled sees the error flags for this path. If the order is
        // reversed, the button reflects the previous path. Every assignment, including the same or
        // a null path, triggers both steps.
        this.ValidateImportFilePath();
        this.CheckIfImportFileSubmitBtnEnabled();
      }
    }

    /// <summary>
    /// Gets or Sets the IsStMultipleError flag
    /// </summary>
    public bool IsStMultipleError {
      get { return this._isStMultipleError; }
      set {
        this._isStMultipleError = value;
        this.RaisePropertyChanged(() => this.IsStMultipleError);
      }
    }

    /// <summary>
    /// Gets or Sets the IsFilePathTextBoxEnabled flag
    /// </summary>
    public bool IsFilePathTextBoxEnabled {
      get { return this._isFilePathTextBoxEnabled; }
      set {
        // This flag always raises on assignment. The import path text box can be toggled without
        // checking the previous state.
        this._isFilePathTextBoxEnabled = value;
        this.RaisePropertyChanged(() => this.IsFilePathTextBoxEnabled);
      }
    }

    /// <summary>
    /// Gets or Sets the IsImportFilePathErrorToolTipEnabled flag
    /// </summary>
    public bool IsImportFilePathErrorToolTipEnabled {
      get {
        return this._isImportFilePathErrorToolTipEnabled;
      }
      set {
        this._isImportFilePathErrorToolTipEnabled = value;
        this.RaisePropertyChanged(() => this.IsImportFilePathErrorToolTipEnabled);
      }
    }

    /// <summary>
    /// Gets or Sets the BrowseFileBtnContent
    /// </summary>
    public string BrowseFileBtnContent {
      get { return this._browseFileBtnContent; }
      set {
        this._browseFileBtnContent = value;
        this.RaisePropertyChanged(() => this.BrowseFileBtnContent);
      }
    }

    /// <summary>
    /// Gets or Sets the BrowseFileBtnCommand
    /// </summary>
    public IMvxCommand BrowseFileBtnCommand {
      get {
        return this._browseFileBtnCommand;
      }
      set {
        this._browseFileBtnCommand = value;
        this.RaisePropertyChanged(() => this.BrowseFileBtnCommand);
      }
    }

    /// <summary>
    /// Gets or Sets the ImportTokenSubmitBtnName
    /// </summary>
    public string ImportTokenSubmitBtnName {
      get { return this._importTokenSubmitBtnName; }
      set {
        this._importTokenSubmitBtnName = value;
        this.RaisePropertyChanged(() => this.ImportTokenSubmitBtnName);
      }
    }

    /// <summary>
    /// Gets or Sets the ImportTokenSubmitBtnCommand
    /// </summary>
    public IMvxCommand ImportTokenSubmitBtnCommand {
      get {
        return this._importTokenSubmitBtnCommand;
      }
      set {
        this._importTokenSubmitBtnCommand = value;
        this.RaisePropertyChanged(() => this.ImportTokenSubmitBtnCommand);
      }
    }

    /// <summary>
    /// Gets or Sets the IsImportTokenSubmitBtnEnabled
    /// </summary>
    public bool IsImportTokenSubmitBtnEnabled {
      get { return this._isImportTokenSubmitBtnEnabled; }
      set {
        this._isImportTokenSubmitBtnEnabled = value;
        this.RaisePropertyChanged(() => this.IsImportTokenSubmitBtnEnabled);
      }
    }

    /// <summary>
    /// Gets or Sets the IsImportStTokenFocused flag
    /// </summary>
    public bool IsImportStTokenFocused {
      get {
        return this._isImportStTokenFocused;
      }
      set {
        // This always raises, so assigning true again can be used to request focus on the import
        // control again.
        this._isImportStTokenFocused = value;
        this.RaisePropertyChanged(() => this.IsImportStTokenFocused);
      }
    }

    /// <summary>
    /// Gets or Sets the DeleteFontIcon
    /// </summary>
    public string DeleteFontIcon {
      get { return this._deleteFontIcon; }
      set {
        this._deleteFontIcon = value;
        this.RaisePropertyChanged(() => this.DeleteFontIcon);
      }
    }

    /// <summary>
    /// Gets or Sets the DragDropFileHere
    /// </summary>
    public string DragDropFileHere {
      get { return this._dragDropFileHere; }
      set {
        this._dragDropFileHere = value;
        this.RaisePropertyChanged(() => this.DragDropFileHere);
      }
    }

    /// <summary>
    /// Gets or Sets the DragDropFileOr
    /// </summary>
    public string DragDropFileOr {
      get { return this._dragDropFileOr; }
      set {
        this._dragDropFileOr = value;
        this.RaisePropertyChanged(() => this.DragDropFileOr);
      }
    }

    /// <summary>
    /// Gets or Sets the ChooseFileBtnContent
    /// </summary>
    public string ChooseFileBtnContent {
      get { return this._chooseFileBtnContent; }
      set {
        this._chooseFileBtnContent = value;
        this.RaisePropertyChanged(() => this.ChooseFileBtnContent);
      }
    }


    /// <summary>
    /// Gets or Sets the EnterDetailsRadioBtnContent
    /// </summary>
    public string EnterDetailsRadioBtnContent {
      get { return this._enterDetailsRadioBtnContent; }
      set {
        this._enterDetailsRadioBtnContent = value;
        this.RaisePropertyChanged(() => this.EnterDetailsRadioBtnContent);
      }
    }

    /// <summary>
    /// Gets or Sets the ImportFileRadioBtnContent
    /// </summary>
    public string ImportFileRadioBtnContent {
      get { return this._importFileRadioBtnContent; }
      set {
        this._importFileRadioBtnContent = value;
        this.RaisePropertyChanged(() => this.ImportFileRadioBtnContent);
      }
    }

    /// <summary>
    /// Gets or Sets the SelectedFileLabel
    /// </summary>
    public string SelectedFileLabel {
      get { return this._selectedFileLabel; }
      set {
        this._selectedFileLabel = value;
        this.RaisePropertyChanged(() => this.SelectedFileLabel);
      }
    }

    /// <summary>
    /// Gets or Sets the IsFileSelectedForImport
    /// </summary>
    public bool IsFileSelectedForImport {
      get { return this._isFileSelectedForImport; }
      set {
        this._isFileSelectedForImport = value;
        this.RaisePropertyChanged(() => this.IsFileSelectedForImport);
      }
    }

    /// <summary>
    /// Gets or Sets the IsChooseFileBtnEnabled
    /// </summary>
    public bool IsChooseFileBtnEnabled {
      get { return this._isChooseFileBtnEnabled; }
      set {
        this._isChooseFileBtnEnabled = value;
        this.RaisePropertyChanged(() => this.IsChooseFileBtnEnabled);
      }
    }

    /// <summary>
    /// Gets or Sets the EnableDragDropFiles
    /// </summary>
    public bool EnableDragDropFiles {
      get { return this._enableDragDropFiles; }
      set {
        // This always raises. Whether drops are accepted depends on how the IDropTarget handlers
        // read this flag.
        this._enableDragDropFiles = value;
        this.RaisePropertyChanged(() => this.EnableDragDropFiles);
      }
    }

    /// <summary>
    /// Gets or Sets the DisplayFileName
    /// </summary>
    public string DisplayFileName {
      get { return this._displayFileName; }
      set {
        this._displayFileName = value;
        this.RaisePropertyChanged(() => this.DisplayFileName);
      }
    }

    /// <summary>
    /// Gets or Sets the isEnterDetailsViewVisible
    /// </summary>
    public bool IsEnterDetailsViewVisible {
      get { return this._isEnterDetailsViewVisible; }
      set {
        this._isEnterDetailsViewVisible = value;
        this.RaisePropertyChanged(() => this.IsEnterDetailsViewVisible);
      }
    }

    /// <summary>
    /// Gets or Sets the isImportFileViewVisible
    /// </summary>
    public bool IsImportFileViewVisible {
      get { return this._isImportFileViewVisible; }
      set {
        this._isImportFileViewVisible = value;
        this.RaisePropertyChanged(() => this.IsImportFileViewVisible);
      }
    }

    /// <summary>
    /// Gets or Sets the EnterDetailsChecked
    /// </summary>
    public bool EnterDetailsChecked {
      get {
        return this._enterDetailsChecked;
      }
      set {
        this._enterDetailsChecked = value;
        this.RaisePropertyChanged(() => this.EnterDetailsChecked);
        // Each radio button setter rebuilds the page view on every assignment. When the selection
        // switches, both EnterDetailsChecked and ImportFileChecked usually change, so
        // UpdateViewOfAddCredentialPage can run twice. It must give the same result whichever flag
        // is updated first.
        this.UpdateViewOfAddCredentialPage();
      }
    }

    /// <summary>
    /// Gets or Sets the isImportFileChecked
    /// </summary>
    public bool ImportFileChecked {
      get {
        return this._importFileChecked;
      }
      set {
        this._importFileChecked = value;
        this.RaisePropertyChanged(() => this.ImportFileChecked);
        // This mirrors EnterDetailsChecked. The view update reads both flags, so it can run while
        // only one of them has been changed.
        this.UpdateViewOfAddCredentialPage();
      }
    }

    /// <summary>
    /// Gets or Sets the EnterDevicePasswordModel
    /// </summary>
    public EnterDevicePasswordModel EnterDevicePasswordModel {
      get {
        return this._enterDevicePasswordModel;
      }
      set {
        // The whole model is replaced and raised. Only assigning a new reference notifies bindings
        // through this property.
        this._enterDevicePasswordModel = value;
        this.RaisePropertyChanged(() => this.EnterDevicePasswordModel);
      }
    }
  }
}
