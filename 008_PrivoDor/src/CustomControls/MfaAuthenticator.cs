/*
 * A WPF custom control that holds no behaviour of its own and acts as a bag of dependency
 * properties for the multi-factor authenticator card. A view model binds visibilities, display
 * strings, numeric values and MvvmCross commands onto these properties. A theme style keyed by
 * this type, chosen in the static constructor, renders them. The fields are registered first, in
 * textual order, as static initializers, and the static constructor body runs after them. The CLR
 * wrappers further down only forward to GetValue and SetValue, so no property reacts to another.
 * Every coupling between them, such as an edit view and a non-edit view, is kept by whoever sets
 * the values.
 */
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Commands;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Derives from UserControl but is not declared partial, so it has no XAML code-behind part.
    /// Its visual tree comes from the style found through the default style key rather than from an
    /// InitializeComponent call.
    /// </summary>
    public class MfaAuthenticator : UserControl
    {
        #region Dependency Properties

        #region MfaAuthenticator Properties
        /// <summary>
        /// Each registration pairs a name, a value type, this owner type and a default. nameof
        /// keeps the registered name equal to the wrapper's name, which XAML bindings resolve
        /// against. Registering the same name twice for this owner throws during type
        /// initialization, so renamed properties must stay unique. No changed callback is supplied,
        /// so setting a value only stores it and raises change notification for bindings.
        /// </summary>
        public static readonly DependencyProperty IsMfaAuthenticatorVisibleProperty =
                DependencyProperty.Register(nameof(IsMfaAuthenticatorVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Like most Visibility properties here it defaults to Collapsed. A freshly created control
        /// therefore shows none of the authenticator, FIDO or software-token sections until a
        /// binding or setter makes one Visible.
        /// </summary>
        public static readonly DependencyProperty IsFidoAuthenticatorVisibleProperty =
            DependencyProperty.Register(nameof(IsFidoAuthenticatorVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Gates the software-token section whose properties are grouped in the second region.
        /// Nothing here hides the other sections when this becomes Visible, so the binder must keep
        /// the section visibilities consistent.
        /// </summary>
        public static readonly DependencyProperty IsSoftwareTokenVisibleProperty =
            DependencyProperty.Register(nameof(IsSoftwareTokenVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Typed as Visibility, so a binding from a bool source needs a converter. Otherwise WPF
        /// rejects the value and leaves the default Collapsed in place.
        /// </summary>
        public static readonly DependencyProperty TokenNotificationExpirationVisibilityProperty =
            DependencyProperty.Register(nameof(TokenNotificationExpirationVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// The code shown to the user for the main authenticator. ViewTokencode, further down, is a
        /// separate property with its own default, so the two are not linked here.
        /// </summary>
        public static readonly DependencyProperty TokencodeProperty =
            DependencyProperty.Register(nameof(Tokencode), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Paired with IsEmailIDVisible, which is the one Visibility property in this class that
        /// defaults to Visible. An empty EmailId is therefore still laid out unless the binder
        /// collapses it.
        /// </summary>
        public static readonly DependencyProperty EmailIdProperty =
            DependencyProperty.Register(nameof(EmailId), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The editable display name. Whether the user can type into it is governed by IsReadOnly,
        /// and the edit, done and cancel visibilities below switch its presentation. This class
        /// does not flip any of them when the name changes.
        /// </summary>
        public static readonly DependencyProperty FriendlyNameProperty =
            DependencyProperty.Register(nameof(FriendlyName), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to true, so the name starts out non-editable. Editing becomes possible only
        /// after a binder sets it to false, typically when the edit command runs.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(MfaAuthenticator), new PropertyMetadata(true));

        /// <summary>
        /// Despite its name this holds a Visibility, not a bool or an action. It defaults to
        /// Collapsed like its neighbours.
        /// </summary>
        public static readonly DependencyProperty EditTenantProperty =
            DependencyProperty.Register(nameof(EditTenant), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Visibility of the edit-name button. With the default Collapsed,
        /// EditFriendlyNameButtonClicked cannot be reached through that button until a binder shows
        /// it.
        /// </summary>
        public static readonly DependencyProperty FriendlyNameButtonVisibilityProperty =
            DependencyProperty.Register(nameof(FriendlyNameButtonVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Typed as IMvxCommand, which extends ICommand. A binding source providing a plain
        /// ICommand that does not implement IMvxCommand cannot be assigned and leaves the default
        /// null.
        /// </summary>
        public static readonly DependencyProperty EditFriendlyNameButtonClickedProperty =
            DependencyProperty.Register(nameof(EditFriendlyNameButtonClicked), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// One of the two edit-mode button visibilities. Done and Cancel each have their own
        /// visibility and command, so showing one does not show the other.
        /// </summary>
        public static readonly DependencyProperty CancelEditButtonClickedVisibilityProperty =
            DependencyProperty.Register(nameof(CancelEditButtonClickedVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty DoneEditButtonClickedVisibilityProperty =
            DependencyProperty.Register(nameof(DoneEditButtonClickedVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// The command for committing a name edit. It is separate from the software-token
        /// counterpart STDoneButtonClickedCommand, so each section's done button can be wired to
        /// different handling.
        /// </summary>
        public static readonly DependencyProperty DoneButtonClickedCommandProperty =
            DependencyProperty.Register(nameof(DoneButtonClickedCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Cancel counterpart to DoneButtonClickedCommand. A null default means the cancel action
        /// is absent until a view model binds one.
        /// </summary>
        public static readonly DependencyProperty CancelEditButtonClickedCommandProperty =
            DependencyProperty.Register(nameof(CancelEditButtonClickedCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Registered with a default of 0 and with no coerce or validate callback. Negative values
        /// or values above any period are stored unchanged, and any countdown display shows exactly
        /// what the binder supplies.
        /// </summary>
        public static readonly DependencyProperty RemainingSecondsOfTimerProperty =
            DependencyProperty.Register(nameof(RemainingSecondsOfTimer), typeof(int), typeof(MfaAuthenticator), new PropertyMetadata(0));

        /// <summary>
        /// Copy action for Tokencode. Its display label lives in CopyDisplayText, so changing the
        /// label after copying is the binder's job.
        /// </summary>
        public static readonly DependencyProperty TokenCodeCopyCommandProperty =
            DependencyProperty.Register(nameof(TokenCodeCopyCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Label shown for the copy action, defaulting to empty. The software-token section keeps
        /// its own label in StCopyDisplayText.
        /// </summary>
        public static readonly DependencyProperty CopyDisplayTextProperty =
            DependencyProperty.Register(nameof(CopyDisplayText), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Delete action for the main authenticator. The confirmation flow is carried by
        /// PopUpVisible, CancelText, DeleteText and CancelDeleteAccountButtonClick, none of which
        /// this command sets.
        /// </summary>
        public static readonly DependencyProperty DeleteButtonClickedProperty =
            DependencyProperty.Register(nameof(DeleteButtonClicked), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Command for loading token details. The results arrive through TokenSerialNumber,
        /// TokenExpirationDate and their label visibilities, and TokenInformationClose is its
        /// closing counterpart.
        /// </summary>
        public static readonly DependencyProperty LoadTokenInformationProperty =
            DependencyProperty.Register(nameof(LoadTokenInformation), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Default empty string. Bindings that display it show nothing until a value is pushed.
        /// </summary>
        public static readonly DependencyProperty TenantAliasProperty =
            DependencyProperty.Register(nameof(TenantAlias), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Hides the delete entry point by default. DeleteButtonClicked can still be invoked
        /// programmatically regardless of this value.
        /// </summary>
        public static readonly DependencyProperty DeleteButtonVisibilityProperty =
            DependencyProperty.Register(nameof(DeleteButtonVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Unlike most show/hide flags here it is a bool with default false, not a Visibility.
        /// Template bindings must convert it where a Visibility is needed.
        /// </summary>
        public static readonly DependencyProperty PopUpVisibleProperty =
            DependencyProperty.Register(nameof(PopUpVisible), typeof(bool), typeof(MfaAuthenticator), new PropertyMetadata(false));

        /// <summary>
        /// Button texts for the delete confirmation. Both default to empty, so the buttons carry no
        /// caption until localized text is bound.
        /// </summary>
        public static readonly DependencyProperty CancelTextProperty =
            DependencyProperty.Register(nameof(CancelText), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DeleteTextProperty =
            DependencyProperty.Register(nameof(DeleteText), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Backs out of the delete confirmation. It is independent of DeleteButtonClicked, and
        /// closing the confirmation by resetting PopUpVisible is left to whichever command handler
        /// runs.
        /// </summary>
        public static readonly DependencyProperty CancelDeleteAccountButtonClickProperty =
            DependencyProperty.Register(nameof(CancelDeleteAccountButtonClick), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Each detail value has a separate label-visibility property. A serial number can be
        /// present while its label stays Collapsed, or the reverse.
        /// </summary>
        public static readonly DependencyProperty TokenSerialNumberLabelTextVisibilityProperty =
            DependencyProperty.Register(nameof(TokenSerialNumberLabelTextVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty TokenSerialNumberProperty =
            DependencyProperty.Register(nameof(TokenSerialNumber), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TokenExpirationDateLabelTextVisibilityProperty =
            DependencyProperty.Register(nameof(TokenExpirationDateLabelTextVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Stored as a string, so any date formatting or culture handling happens before the value
        /// reaches this control.
        /// </summary>
        public static readonly DependencyProperty TokenExpirationDateProperty =
            DependencyProperty.Register(nameof(TokenExpirationDate), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Device name text, defaulting to empty. It uses block-bodied accessors below, which
        /// behave the same as the expression-bodied ones.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register(nameof(DeviceName), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Closes the token information view. It does not reset the loaded detail strings, which
        /// remain until overwritten.
        /// </summary>
        public static readonly DependencyProperty TokenInformationCloseProperty =
            DependencyProperty.Register(nameof(TokenInformationClose), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Action for revealing the code. The revealed text is held in ViewTokencode, and
        /// IsTokencodeLock and IsTokencodeUnlock carry the locked and unlocked states.
        /// </summary>
        public static readonly DependencyProperty ViewTokenCodeCommandProperty =
            DependencyProperty.Register(nameof(ViewTokenCodeCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// This is the one string property registered with a null default rather than string.Empty.
        /// Before its first assignment, code that reads Length or compares it to string.Empty sees
        /// null instead.
        /// </summary>
        public static readonly DependencyProperty ViewTokencodeProperty =
            DependencyProperty.Register(nameof(ViewTokencode), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Icon glyph strings, all defaulting to empty, so icons render blank until set. The
        /// characters themselves come from the binder and the template's font.
        /// </summary>
        public static readonly DependencyProperty CopyFontIconProperty =
            DependencyProperty.Register(nameof(CopyFontIcon), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty EditFontIconProperty =
            DependencyProperty.Register(nameof(EditFontIcon), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DoneFontIconProperty =
            DependencyProperty.Register(nameof(DoneFontIcon), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DeleteFontIconProperty =
            DependencyProperty.Register(nameof(DeleteFontIcon), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Glyph for the next-code action. The software-token section enables or disables that
        /// action through StIsNextTokenCodeEnabled.
        /// </summary>
        public static readonly DependencyProperty NextTokenCodeFontIconProperty =
            DependencyProperty.Register(nameof(NextTokenCodeFontIcon), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TokenInfoFontIconProperty =
            DependencyProperty.Register(nameof(TokenInfoFontIcon), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Unlock and lock visibilities are stored separately and both default to Collapsed.
        /// Nothing here makes them mutually exclusive, so both or neither can be Visible.
        /// </summary>
        public static readonly DependencyProperty IsTokencodeUnlockProperty =
            DependencyProperty.Register(nameof(IsTokencodeUnlock), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty IsTokencodeLockProperty =
            DependencyProperty.Register(nameof(IsTokencodeLock), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Text for a push approval request. Each line of that request has its own visibility, so
        /// the binder decides which lines appear for a given notification.
        /// </summary>
        public static readonly DependencyProperty SecurIDPushNotificationTextProperty =
            DependencyProperty.Register(nameof(SecurIDPushNotificationText), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SecurIDPushNotificationSignLabelVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDPushNotificationSignLabelVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Each text label in this group is paired with a Visibility property, so a label with text
        /// can still be hidden and an empty label can still be shown.
        /// </summary>
        public static readonly DependencyProperty SecurIDFedRampTextLabelProperty =
            DependencyProperty.Register(nameof(SecurIDFedRampTextLabel), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SecurIDFedRampTextLabelVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDFedRampTextLabelVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty SecurIDFedRampCodeLabelProperty =
            DependencyProperty.Register(nameof(SecurIDFedRampCodeLabel), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SecurIDFedRampCodeLabelVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDFedRampCodeLabelVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Confirmation codes as one string rather than a collection. Any splitting or formatting
        /// into individual codes happens in the template or in whatever produced the string.
        /// </summary>
        public static readonly DependencyProperty SecurIDFedRampConfirmCodesListProperty =
            DependencyProperty.Register(nameof(SecurIDFedRampConfirmCodesList), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SecurIDFedRampConfirmCodesListVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDFedRampConfirmCodesListVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Text the user enters for the code check, defaulting to empty. Its intended length is
        /// held separately in SecurIDFedRampInputCodeLength.
        /// </summary>
        public static readonly DependencyProperty SecurIDFedRampInputCodeProperty =
            DependencyProperty.Register(nameof(SecurIDFedRampInputCode), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to 4 with no coerce or validate callback. Zero, negative or very large lengths
        /// are stored unchanged, and whatever consumes the value decides how to treat them.
        /// </summary>
        public static readonly DependencyProperty SecurIDFedRampInputCodeLengthProperty =
            DependencyProperty.Register(nameof(SecurIDFedRampInputCodeLength), typeof(int), typeof(MfaAuthenticator), new PropertyMetadata(4));

        public static readonly DependencyProperty SecurIDFedRampInputCodeVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDFedRampInputCodeVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty SecurIDPushNotificationDeviceLabelProperty =
            DependencyProperty.Register(nameof(SecurIDPushNotificationDeviceLabel), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SecurIDPushNotificationDeviceLabelVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDPushNotificationDeviceLabelVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty SecurIDPushNotificationDateLabelProperty =
            DependencyProperty.Register(nameof(SecurIDPushNotificationDateLabel), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SecurIDPushNotificationDateLabelVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDPushNotificationDateLabelVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Deny, approve and biometric buttons each have their own visibility and command, so the
        /// binder can offer any subset of the three responses.
        /// </summary>
        public static readonly DependencyProperty SecurIDPushNotificationDenyButtonVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDPushNotificationDenyButtonVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Response commands default to null. A response whose command is not bound has no effect
        /// even when its button is visible.
        /// </summary>
        public static readonly DependencyProperty PushNotificationDenyProperty =
            DependencyProperty.Register(nameof(PushNotificationDeny), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        public static readonly DependencyProperty PushNotificationApproveProperty =
            DependencyProperty.Register(nameof(PushNotificationApprove), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        public static readonly DependencyProperty PushNotificationUseBiometricProperty =
            DependencyProperty.Register(nameof(PushNotificationUseBiometric), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        public static readonly DependencyProperty SecurIDPushNotificationApproveButtonVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDPushNotificationApproveButtonVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty SecurIDPushNotificationUseBiometricButtonVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDPushNotificationUseBiometricButtonVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// The only Visibility registration in this class defaulting to Visible, so the email line
        /// is shown by default. It must be collapsed explicitly where it is not wanted.
        /// </summary>
        public static readonly DependencyProperty IsEmailIDVisibleProperty =
            DependencyProperty.Register(nameof(IsEmailIDVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Visible));

        /// <summary>
        /// Edit and non-edit name views both default to Collapsed and are not tied together. The
        /// binder must set one Visible and the other Collapsed to avoid showing both or neither.
        /// </summary>
        public static readonly DependencyProperty IsEditViewForFriendlyNameVisibleProperty =
            DependencyProperty.Register(nameof(IsEditViewForFriendlyNameVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty IsNonEditViewForFriendlyNameVisibleProperty =
            DependencyProperty.Register(nameof(IsNonEditViewForFriendlyNameVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Separate information pop-up visibilities for the main authenticator and for the St
        /// section, so opening one leaves the other unchanged.
        /// </summary>
        public static readonly DependencyProperty IsInfoPopUpVisibleProperty =
            DependencyProperty.Register(nameof(IsInfoPopUpVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty IsStInfoPopUpVisibleProperty =
            DependencyProperty.Register(nameof(IsStInfoPopUpVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty LoadStInfoBtnCommandProperty =
            DependencyProperty.Register(nameof(LoadStInfoBtnCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Next-code action for the St section. It is paired with StIsNextTokenCodeEnabled, which
        /// defaults to true, and with StNextTokenCodeToolTipText.
        /// </summary>
        public static readonly DependencyProperty StNextTokenCodeCommandProperty =
            DependencyProperty.Register(nameof(StNextTokenCodeCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Re-enter-PIN area visibility. StReEnterPinCommand and StReEnterPinBtnContent supply its
        /// action and caption independently of this flag.
        /// </summary>
        public static readonly DependencyProperty ReEnterPinVisibleProperty =
            DependencyProperty.Register(nameof(ReEnterPinVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty StReEnterPinCommandProperty =
            DependencyProperty.Register(nameof(StReEnterPinCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        public static readonly DependencyProperty StReEnterPinBtnContentProperty =
            DependencyProperty.Register(nameof(StReEnterPinBtnContent), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to true, so the next-code action starts enabled. Disabling it is entirely up to
        /// the binder.
        /// </summary>
        public static readonly DependencyProperty StIsNextTokenCodeEnabledProperty =
            DependencyProperty.Register(nameof(StIsNextTokenCodeEnabled), typeof(bool), typeof(MfaAuthenticator), new PropertyMetadata(true));

        public static readonly DependencyProperty StNextTokenCodeToolTipTextProperty =
            DependencyProperty.Register(nameof(StNextTokenCodeToolTipText), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SecurIDAuthTokenInfoButtonVisibilityProperty =
            DependencyProperty.Register(nameof(SecurIDAuthTokenInfoButtonVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Visibility for PIN management. It is Collapsed by default with no related command
        /// registered in this class.
        /// </summary>
        public static readonly DependencyProperty IsManagePinVisibleProperty =
            DependencyProperty.Register(nameof(IsManagePinVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));
        #endregion

        #region SoftwareToken Properties

        /// <summary>
        /// Software-token counterparts of the authenticator name-edit properties. They are stored
        /// separately, so editing one section's name never touches FriendlyName or IsReadOnly.
        /// </summary>
        public static readonly DependencyProperty SoftwareTokenFriendlyNameProperty =
            DependencyProperty.Register(nameof(SoftwareTokenFriendlyName), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsEditViewForSoftwareTokenFriendlyNameVisibleProperty =
            DependencyProperty.Register(nameof(IsEditViewForSoftwareTokenFriendlyNameVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty IsNonEditViewForSoftwareTokenFriendlyNameVisibleProperty =
            DependencyProperty.Register(nameof(IsNonEditViewForSoftwareTokenFriendlyNameVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Defaults to true, mirroring IsReadOnly, so the software-token name also starts out
        /// non-editable.
        /// </summary>
        public static readonly DependencyProperty IsSTReadOnlyProperty =
            DependencyProperty.Register(nameof(IsSTReadOnly), typeof(bool), typeof(MfaAuthenticator), new PropertyMetadata(true));

        public static readonly DependencyProperty SoftwareTokenFriendlyNameButtonVisibilityProperty =
            DependencyProperty.Register(nameof(SoftwareTokenFriendlyNameButtonVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Edit-name command for the software-token section, independent of
        /// EditFriendlyNameButtonClicked.
        /// </summary>
        public static readonly DependencyProperty EditSoftwareTokenFriendlyNameButtonClickedProperty =
            DependencyProperty.Register(nameof(EditSoftwareTokenFriendlyNameButtonClicked), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        public static readonly DependencyProperty STDoneEditButtonClickedVisibilityProperty =
            DependencyProperty.Register(nameof(STDoneEditButtonClickedVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty STDoneButtonClickedCommandProperty =
            DependencyProperty.Register(nameof(STDoneButtonClickedCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        public static readonly DependencyProperty STDeleteButtonVisibilityProperty =
            DependencyProperty.Register(nameof(STDeleteButtonVisibility), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Delete command for the software-token section. Its confirmation visibility is
        /// IsDialogServiceWithActionVisible rather than the bool PopUpVisible used by the other
        /// section.
        /// </summary>
        public static readonly DependencyProperty STDeleteButtonClickedProperty =
            DependencyProperty.Register(nameof(STDeleteButtonClicked), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDialogServiceWithActionVisibleProperty =
            DependencyProperty.Register(nameof(IsDialogServiceWithActionVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Text describing the code type, with StIsTokencodeTypeVisible controlling whether it is
        /// shown at all.
        /// </summary>
        public static readonly DependencyProperty StTokencodeTypeProperty =
            DependencyProperty.Register(nameof(StTokencodeType), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty StIsTokencodeTypeVisibleProperty =
            DependencyProperty.Register(nameof(StIsTokencodeTypeVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// PIN lock and unlock states for the software token. Like the other lock/unlock pair, both
        /// default to Collapsed and nothing here keeps them exclusive.
        /// </summary>
        public static readonly DependencyProperty IsSTPinLockProperty =
            DependencyProperty.Register(nameof(IsSTPinLock), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Typed as Visibility, so it directly shows or hides a watermark element rather than
        /// holding watermark text.
        /// </summary>
        public static readonly DependencyProperty StShowWaterMarkProperty =
            DependencyProperty.Register(nameof(StShowWaterMark), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        /// <summary>
        /// Submit action, typically the PIN entry while IsSTPinLock is shown. Its result reaches
        /// this control only if the binder updates the lock, unlock and code properties.
        /// </summary>
        public static readonly DependencyProperty StSubmitButtonCommandProperty =
            DependencyProperty.Register(nameof(StSubmitButtonCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        public static readonly DependencyProperty IsStPinUnlockProperty =
            DependencyProperty.Register(nameof(IsStPinUnlock), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty StTokenCodeCopyCommandProperty =
            DependencyProperty.Register(nameof(StTokenCodeCopyCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        /// <summary>
        /// Software-token code, separate from Tokencode. StTokenCodeCopyCommand and
        /// StCopyDisplayText serve it in the same way TokenCodeCopyCommand and CopyDisplayText
        /// serve the main one.
        /// </summary>
        public static readonly DependencyProperty StTokencodeProperty =
            DependencyProperty.Register(nameof(StTokencode), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty StCopyDisplayTextProperty =
            DependencyProperty.Register(nameof(StCopyDisplayText), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Visibility of a password-protected view. ViewStTokencodeCommand and
        /// ViewStTokencodeBtnContent supply that view's reveal action and caption.
        /// </summary>
        public static readonly DependencyProperty IsPwdProtectedViewForPinlessProperty =
            DependencyProperty.Register(nameof(IsPwdProtectedViewForPinless), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty ViewStTokencodeCommandProperty =
            DependencyProperty.Register(nameof(ViewStTokencodeCommand), typeof(IMvxCommand), typeof(MfaAuthenticator), new PropertyMetadata(null));

        public static readonly DependencyProperty ViewStTokencodeBtnContentProperty =
            DependencyProperty.Register(nameof(ViewStTokencodeBtnContent), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Glyph for a close button, defaulting to empty like the other icon strings.
        /// </summary>
        public static readonly DependencyProperty CloseButtonIconProperty =
            DependencyProperty.Register(nameof(CloseButtonIcon), typeof(string), typeof(MfaAuthenticator), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Expiry notice and renewal link have separate flags, so the notice can appear with or
        /// without the link.
        /// </summary>
        public static readonly DependencyProperty IsTokenExpiryNotificationVisibleProperty =
            DependencyProperty.Register(nameof(IsTokenExpiryNotificationVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));

        public static readonly DependencyProperty IsTokenRenewalURLVisibleProperty =
            DependencyProperty.Register(nameof(IsTokenRenewalURLVisible), typeof(System.Windows.Visibility), typeof(MfaAuthenticator), new PropertyMetadata(System.Windows.Visibility.Collapsed));
        #endregion
        #endregion

        #region Public Properties

        #region MfaAuthenticator Properties
        /// <summary>
        /// Each wrapper only calls GetValue or SetValue. WPF bindings, styles and XAML write
        /// through the dependency property directly and bypass these setters, so logic added inside
        /// a wrapper would not run for bound changes.
        /// </summary>
        public Visibility IsMfaAuthenticatorVisible
        {
            // The cast unboxes or casts the stored object. Registration with a fixed property type
            // means GetValue returns a value of that type, or the registered default, so the cast
            // succeeds.
            get => (Visibility)GetValue(IsMfaAuthenticatorVisibleProperty);
            // Calling the setter stores a local value, which outranks style setters. It also
            // replaces a one-way binding on this property, so code setting values while bindings
            // are active should update the source instead.
            set => SetValue(IsMfaAuthenticatorVisibleProperty, value);
        }

        public Visibility IsFidoAuthenticatorVisible
        {
            get => (Visibility)GetValue(IsFidoAuthenticatorVisibleProperty);
            set => SetValue(IsFidoAuthenticatorVisibleProperty, value);
        }

        public Visibility IsSoftwareTokenVisible
        {
            get => (Visibility)GetValue(IsSoftwareTokenVisibleProperty);
            set => SetValue(IsSoftwareTokenVisibleProperty, value);
        }

        public Visibility TokenNotificationExpirationVisibility
        {
            get => (Visibility)GetValue(TokenNotificationExpirationVisibilityProperty);
            set => SetValue(TokenNotificationExpirationVisibilityProperty, value);
        }

        public string Tokencode
        {
            get => (string)GetValue(TokencodeProperty);
            set => SetValue(TokencodeProperty, value);
        }

        public string EmailId
        {
            get => (string)GetValue(EmailIdProperty);
            set => SetValue(EmailIdProperty, value);
        }

        public string FriendlyName
        {
            get => (string)GetValue(FriendlyNameProperty);
            set => SetValue(FriendlyNameProperty, value);
        }

        /// <summary>
        /// Backed by a bool registration, so a null assigned through a binding is rejected rather
        /// than stored.
        /// </summary>
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public Visibility EditTenant
        {
            get => (Visibility)GetValue(EditTenantProperty);
            set => SetValue(EditTenantProperty, value);
        }

        public Visibility FriendlyNameButtonVisibility
        {
            get => (Visibility)GetValue(FriendlyNameButtonVisibilityProperty);
            set => SetValue(FriendlyNameButtonVisibilityProperty, value);
        }

        public IMvxCommand EditFriendlyNameButtonClicked
        {
            get => (IMvxCommand)GetValue(EditFriendlyNameButtonClickedProperty);
            set => SetValue(EditFriendlyNameButtonClickedProperty, value);
        }

        public Visibility CancelEditButtonClickedVisibility
        {
            get => (Visibility)GetValue(CancelEditButtonClickedVisibilityProperty);
            set => SetValue(CancelEditButtonClickedVisibilityProperty, value);
        }

        public Visibility DoneEditButtonClickedVisibility
        {
            get => (Visibility)GetValue(DoneEditButtonClickedVisibilityProperty);
            set => SetValue(DoneEditButtonClickedVisibilityProperty, value);
        }

        public IMvxCommand DoneButtonClickedCommand
        {
            get => (IMvxCommand)GetValue(DoneButtonClickedCommandProperty);
            set => SetValue(DoneButtonClickedCommandProperty, value);
        }

        public IMvxCommand CancelEditButtonClickedCommand
        {
            get => (IMvxCommand)GetValue(CancelEditButtonClickedCommandProperty);
            set => SetValue(CancelEditButtonClickedCommandProperty, value);
        }

        /// <summary>
        /// Unboxes to int. The stored number is returned exactly as set, with no clamping to a
        /// timer range.
        /// </summary>
        public int RemainingSecondsOfTimer
        {
            get => (int)GetValue(RemainingSecondsOfTimerProperty);
            set => SetValue(RemainingSecondsOfTimerProperty, value);
        }

        public IMvxCommand TokenCodeCopyCommand
        {
            get => (IMvxCommand)GetValue(TokenCodeCopyCommandProperty);
            set => SetValue(TokenCodeCopyCommandProperty, value);
        }      

        public string CopyDisplayText
        {
            get => (string)GetValue(CopyDisplayTextProperty);
            set => SetValue(CopyDisplayTextProperty, value);
        }

        public IMvxCommand DeleteButtonClicked
        {
            get => (IMvxCommand)GetValue(DeleteButtonClickedProperty);
            set => SetValue(DeleteButtonClickedProperty, value);
        }

        public IMvxCommand LoadTokenInformation
        {
            get => (IMvxCommand)GetValue(LoadTokenInformationProperty);
            set => SetValue(LoadTokenInformationProperty, value);
        }

        public string TenantAlias
        {
            get => (string)GetValue(TenantAliasProperty);
            set => SetValue(TenantAliasProperty, value);
        }

        public Visibility DeleteButtonVisibility
        {
            get => (Visibility)GetValue(DeleteButtonVisibilityProperty);
            set => SetValue(DeleteButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Returns the bool stored in PopUpVisible, false until set.
        /// </summary>
        public bool PopUpVisible
        {
            get => (bool)GetValue(PopUpVisibleProperty);
            set => SetValue(PopUpVisibleProperty, value);
        }

        public string CancelText
        {
            get => (string)GetValue(CancelTextProperty);
            set => SetValue(CancelTextProperty, value);
        }

        public string DeleteText
        {
            get => (string)GetValue(DeleteTextProperty);
            set => SetValue(DeleteTextProperty, value);
        }

        public IMvxCommand CancelDeleteAccountButtonClick
        {
            get => (IMvxCommand)GetValue(CancelDeleteAccountButtonClickProperty);
            set => SetValue(CancelDeleteAccountButtonClickProperty, value);
        }

        public Visibility TokenSerialNumberLabelTextVisibility
        {
            get => (Visibility)GetValue(TokenSerialNumberLabelTextVisibilityProperty);
            set => SetValue(TokenSerialNumberLabelTextVisibilityProperty, value);
        }

        public string TokenSerialNumber
        {
            // Block-bodied accessors are equivalent to the expression-bodied ones used elsewhere.
            get { return (string)GetValue(TokenSerialNumberProperty); }
            set { SetValue(TokenSerialNumberProperty, value); }
        }

        public Visibility TokenExpirationDateLabelTextVisibility
        {
            get => (Visibility)GetValue(TokenExpirationDateLabelTextVisibilityProperty);
            set => SetValue(TokenExpirationDateLabelTextVisibilityProperty, value);
        }

        public string TokenExpirationDate
        {
            get => (string)GetValue(TokenExpirationDateProperty);
            set => SetValue(TokenExpirationDateProperty, value);
        }

        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        public IMvxCommand TokenInformationClose
        {
            get => (IMvxCommand)GetValue(TokenInformationCloseProperty);
            set => SetValue(TokenInformationCloseProperty, value);
        }

        public IMvxCommand ViewTokenCodeCommand
        {
            get => (IMvxCommand)GetValue(ViewTokenCodeCommandProperty);
            set => SetValue(ViewTokenCodeCommandProperty, value);
        }

        /// <summary>
        /// Can return null before ViewTokencode is first set, because of its null default.
        /// </summary>
        public string ViewTokencode
        {
            get => (string)GetValue(ViewTokencodeProperty);
            set => SetValue(ViewTokencodeProperty, value);
        }

        public string CopyFontIcon
        {
            get => (string)GetValue(CopyFontIconProperty);
            set => SetValue(CopyFontIconProperty, value);
        }

        public string EditFontIcon
        {
            get => (string)GetValue(EditFontIconProperty);
            set => SetValue(EditFontIconProperty, value);
        }

        public string DoneFontIcon
        {
            get => (string)GetValue(DoneFontIconProperty);
            set => SetValue(DoneFontIconProperty, value);
        }

        public string DeleteFontIcon
        {
            get => (string)GetValue(DeleteFontIconProperty);
            set => SetValue(DeleteFontIconProperty, value);
        }

        public string NextTokenCodeFontIcon
        {
            get => (string)GetValue(NextTokenCodeFontIconProperty);
            set => SetValue(NextTokenCodeFontIconProperty, value);
        }

        public string TokenInfoFontIcon
        {
            get => (string)GetValue(TokenInfoFontIconProperty);
            set => SetValue(TokenInfoFontIconProperty, value);
        }

        public Visibility IsTokencodeUnlock
        {
            get => (Visibility)GetValue(IsTokencodeUnlockProperty);
            set => SetValue(IsTokencodeUnlockProperty, value);
        }

        public Visibility IsTokencodeLock
        {
            get => (Visibility)GetValue(IsTokencodeLockProperty);
            set => SetValue(IsTokencodeLockProperty, value);
        }

        public string SecurIDPushNotificationText
        {
            get => (string)GetValue(SecurIDPushNotificationTextProperty);
            set => SetValue(SecurIDPushNotificationTextProperty, value);
        }

        public Visibility SecurIDPushNotificationSignLabelVisibility
        {
            get => (Visibility)GetValue(SecurIDPushNotificationSignLabelVisibilityProperty);
            set => SetValue(SecurIDPushNotificationSignLabelVisibilityProperty, value);
        }

        public string SecurIDFedRampTextLabel
        {
            get => (string)GetValue(SecurIDFedRampTextLabelProperty);
            set => SetValue(SecurIDFedRampTextLabelProperty, value);
        }

        public Visibility SecurIDFedRampTextLabelVisibility
        {
            get => (Visibility)GetValue(SecurIDFedRampTextLabelVisibilityProperty);
            set => SetValue(SecurIDFedRampTextLabelVisibilityProperty, value);
        }

        public string SecurIDFedRampCodeLabel
        {
            get => (string)GetValue(SecurIDFedRampCodeLabelProperty);
            set => SetValue(SecurIDFedRampCodeLabelProperty, value);
        }

        public Visibility SecurIDFedRampCodeLabelVisibility
        {
            get => (Visibility)GetValue(SecurIDFedRampCodeLabelVisibilityProperty);
            set => SetValue(SecurIDFedRampCodeLabelVisibilityProperty, value);
        }

        public string SecurIDFedRampConfirmCodesList
        {
            get => (string)GetValue(SecurIDFedRampConfirmCodesListProperty);
            set => SetValue(SecurIDFedRampConfirmCodesListProperty, value);
        }

        public Visibility SecurIDFedRampConfirmCodesListVisibility
        {
            get => (Visibility)GetValue(SecurIDFedRampConfirmCodesListVisibilityProperty);
            set => SetValue(SecurIDFedRampConfirmCodesListVisibilityProperty, value);
        }

        public string SecurIDFedRampInputCode
        {
            get => (string)GetValue(SecurIDFedRampInputCodeProperty);
            set => SetValue(SecurIDFedRampInputCodeProperty, value);
        }

        /// <summary>
        /// Returns 4 until a binder sets another value, with no range check on either side.
        /// </summary>
        public int SecurIDFedRampInputCodeLength
        {
            get => (int)GetValue(SecurIDFedRampInputCodeLengthProperty);
            set => SetValue(SecurIDFedRampInputCodeLengthProperty, value);
        }

        public Visibility SecurIDFedRampInputCodeVisibility
        {
            get => (Visibility)GetValue(SecurIDFedRampInputCodeVisibilityProperty);
            set => SetValue(SecurIDFedRampInputCodeVisibilityProperty, value);
        }

        public string SecurIDPushNotificationDeviceLabel
        {
            get => (string)GetValue(SecurIDPushNotificationDeviceLabelProperty);
            set => SetValue(SecurIDPushNotificationDeviceLabelProperty, value);
        }

        public Visibility SecurIDPushNotificationDeviceLabelVisibility
        {
            get => (Visibility)GetValue(SecurIDPushNotificationDeviceLabelVisibilityProperty);
            set => SetValue(SecurIDPushNotificationDeviceLabelVisibilityProperty, value);
        }

        public string SecurIDPushNotificationDateLabel
        {
            get => (string)GetValue(SecurIDPushNotificationDateLabelProperty);
            set => SetValue(SecurIDPushNotificationDateLabelProperty, value);
        }

        public Visibility SecurIDPushNotificationDateLabelVisibility
        {
            get => (Visibility)GetValue(SecurIDPushNotificationDateLabelVisibilityProperty);
            set => SetValue(SecurIDPushNotificationDateLabelVisibilityProperty, value);
        }

        public Visibility SecurIDPushNotificationDenyButtonVisibility
        {
            get => (Visibility)GetValue(SecurIDPushNotificationDenyButtonVisibilityProperty);
            set => SetValue(SecurIDPushNotificationDenyButtonVisibilityProperty, value);
        }

        public IMvxCommand PushNotificationDeny
        {
            get => (IMvxCommand)GetValue(PushNotificationDenyProperty);
            set => SetValue(PushNotificationDenyProperty, value);
        }

        public IMvxCommand PushNotificationApprove
        {
            get => (IMvxCommand)GetValue(PushNotificationApproveProperty);
            set => SetValue(PushNotificationApproveProperty, value);
        }

        public IMvxCommand PushNotificationUseBiometric
        {
            get => (IMvxCommand)GetValue(PushNotificationUseBiometricProperty);
            set => SetValue(PushNotificationUseBiometricProperty, value);
        }

        public Visibility SecurIDPushNotificationApproveButtonVisibility
        {
            get => (Visibility)GetValue(SecurIDPushNotificationApproveButtonVisibilityProperty);
            set => SetValue(SecurIDPushNotificationApproveButtonVisibilityProperty, value);
        }

        public Visibility SecurIDPushNotificationUseBiometricButtonVisibility
        {
            get => (Visibility)GetValue(SecurIDPushNotificationUseBiometricButtonVisibilityProperty);
            set => SetValue(SecurIDPushNotificationUseBiometricButtonVisibilityProperty, value);
        }

        public Visibility IsEmailIDVisible
        {
            get => (Visibility)GetValue(IsEmailIDVisibleProperty);
            set => SetValue(IsEmailIDVisibleProperty, value);
        }

        public Visibility IsEditViewForFriendlyNameVisible
        {
            get => (Visibility)GetValue(IsEditViewForFriendlyNameVisibleProperty);
            set => SetValue(IsEditViewForFriendlyNameVisibleProperty, value);
        }

        public Visibility IsNonEditViewForFriendlyNameVisible
        {
            get => (Visibility)GetValue(IsNonEditViewForFriendlyNameVisibleProperty);
            set => SetValue(IsNonEditViewForFriendlyNameVisibleProperty, value);
        }

        public Visibility IsInfoPopUpVisible
        {
            get => (Visibility)GetValue(IsInfoPopUpVisibleProperty);
            set => SetValue(IsInfoPopUpVisibleProperty, value);
        }

        public Visibility IsStInfoPopUpVisible
        {
            get => (Visibility)GetValue(IsStInfoPopUpVisibleProperty);
            set => SetValue(IsStInfoPopUpVisibleProperty, value);
        }

        public IMvxCommand LoadStInfoBtnCommand
        {
            get => (IMvxCommand)GetValue(LoadStInfoBtnCommandProperty);
            set => SetValue(LoadStInfoBtnCommandProperty, value);
        }

        public IMvxCommand StNextTokenCodeCommand
        {
            get => (IMvxCommand)GetValue(StNextTokenCodeCommandProperty);
            set => SetValue(StNextTokenCodeCommandProperty, value);
        }

        public Visibility ReEnterPinVisible
        {
            get => (Visibility)GetValue(ReEnterPinVisibleProperty);
            set => SetValue(ReEnterPinVisibleProperty, value);
        }

        public IMvxCommand StReEnterPinCommand
        {
            get => (IMvxCommand)GetValue(StReEnterPinCommandProperty);
            set => SetValue(StReEnterPinCommandProperty, value);
        }

        public string StReEnterPinBtnContent
        {
            get => (string)GetValue(StReEnterPinBtnContentProperty);
            set => SetValue(StReEnterPinBtnContentProperty, value);
        }

        /// <summary>
        /// Returns true by default. Setting false only stores the flag, and any enabling or
        /// disabling effect comes from what the template binds to it.
        /// </summary>
        public bool StIsNextTokenCodeEnabled
        {
            get => (bool)GetValue(StIsNextTokenCodeEnabledProperty);
            set => SetValue(StIsNextTokenCodeEnabledProperty, value);
        }

        public string StNextTokenCodeToolTipText
        {
            get => (string)GetValue(StNextTokenCodeToolTipTextProperty);
            set => SetValue(StNextTokenCodeToolTipTextProperty, value);
        }

        public Visibility SecurIDAuthTokenInfoButtonVisibility
        {
            get => (Visibility)GetValue(SecurIDAuthTokenInfoButtonVisibilityProperty);
            set => SetValue(SecurIDAuthTokenInfoButtonVisibilityProperty, value);
        }

        public Visibility IsManagePinVisible
        {
            get => (Visibility)GetValue(IsManagePinVisibleProperty);
            set => SetValue(IsManagePinVisibleProperty, value);
        }
        #endregion

        #region SoftwareToken Properties

        public string SoftwareTokenFriendlyName
        {
            get => (string)GetValue(SoftwareTokenFriendlyNameProperty);
            set => SetValue(SoftwareTokenFriendlyNameProperty, value);
        }

        public Visibility IsEditViewForSoftwareTokenFriendlyNameVisible
        {
            get => (Visibility)GetValue(IsEditViewForSoftwareTokenFriendlyNameVisibleProperty);
            set => SetValue(IsEditViewForSoftwareTokenFriendlyNameVisibleProperty, value);
        }

        public Visibility IsNonEditViewForSoftwareTokenFriendlyNameVisible
        {
            get => (Visibility)GetValue(IsNonEditViewForSoftwareTokenFriendlyNameVisibleProperty);
            set => SetValue(IsNonEditViewForSoftwareTokenFriendlyNameVisibleProperty, value);
        }

        /// <summary>
        /// Independent of IsReadOnly, so toggling edit mode in one section leaves the other
        /// section's read-only state unchanged.
        /// </summary>
        public bool IsSTReadOnly
        {
            get => (bool)GetValue(IsSTReadOnlyProperty);
            set => SetValue(IsSTReadOnlyProperty, value);
        }

        public Visibility SoftwareTokenFriendlyNameButtonVisibility
        {
            get => (Visibility)GetValue(SoftwareTokenFriendlyNameButtonVisibilityProperty);
            set => SetValue(SoftwareTokenFriendlyNameButtonVisibilityProperty, value);
        }

        public IMvxCommand EditSoftwareTokenFriendlyNameButtonClicked
        {
            get => (IMvxCommand)GetValue(EditSoftwareTokenFriendlyNameButtonClickedProperty);
            set => SetValue(EditSoftwareTokenFriendlyNameButtonClickedProperty, value);
        }

        public Visibility STDoneEditButtonClickedVisibility
        {
            get => (Visibility)GetValue(STDoneEditButtonClickedVisibilityProperty);
            set => SetValue(STDoneEditButtonClickedVisibilityProperty, value);
        }

        public IMvxCommand STDoneButtonClickedCommand
        {
            get => (IMvxCommand)GetValue(STDoneButtonClickedCommandProperty);
            set => SetValue(STDoneButtonClickedCommandProperty, value);
        }

        public Visibility STDeleteButtonVisibility
        {
            get => (Visibility)GetValue(STDeleteButtonVisibilityProperty);
            set => SetValue(STDeleteButtonVisibilityProperty, value);
        }

        public IMvxCommand STDeleteButtonClicked
        {
            get => (IMvxCommand)GetValue(STDeleteButtonClickedProperty);
            set => SetValue(STDeleteButtonClickedProperty, value);
        }

        public Visibility IsDialogServiceWithActionVisible
        {
            get => (Visibility)GetValue(IsDialogServiceWithActionVisibleProperty);
            set => SetValue(IsDialogServiceWithActionVisibleProperty, value);
        }
        
        public string StTokencodeType
        {
            get => (string)GetValue(StTokencodeTypeProperty);
            set => SetValue(StTokencodeTypeProperty, value);
        }

        public Visibility StIsTokencodeTypeVisible
        {
            get => (Visibility)GetValue(StIsTokencodeTypeVisibleProperty);
            set => SetValue(StIsTokencodeTypeVisibleProperty, value);
        }

        public Visibility IsSTPinLock
        {
            get => (Visibility)GetValue(IsSTPinLockProperty);
            set => SetValue(IsSTPinLockProperty, value);
        }

        public Visibility StShowWaterMark
        {
            get => (Visibility)GetValue(StShowWaterMarkProperty);
            set => SetValue(StShowWaterMarkProperty, value);
        }

        public IMvxCommand StSubmitButtonCommand
        {
            get => (IMvxCommand)GetValue(StSubmitButtonCommandProperty);
            set => SetValue(StSubmitButtonCommandProperty, value);
        }

        public Visibility IsStPinUnlock
        {
            get => (Visibility)GetValue(IsStPinUnlockProperty);
            set => SetValue(IsStPinUnlockProperty, value);
        }

        public IMvxCommand StTokenCodeCopyCommand
        {
            get => (IMvxCommand)GetValue(StTokenCodeCopyCommandProperty);
            set => SetValue(StTokenCodeCopyCommandProperty, value);
        }

        public string StTokencode
        {
            get => (string)GetValue(StTokencodeProperty);
            set => SetValue(StTokencodeProperty, value);
        }

        public string StCopyDisplayText
        {
            get => (string)GetValue(StCopyDisplayTextProperty);
            set => SetValue(StCopyDisplayTextProperty, value);
        }

        public Visibility IsPwdProtectedViewForPinless
        {
            get => (Visibility)GetValue(IsPwdProtectedViewForPinlessProperty);
            set => SetValue(IsPwdProtectedViewForPinlessProperty, value);
        }

        public IMvxCommand ViewStTokencodeCommand
        {
            get => (IMvxCommand)GetValue(ViewStTokencodeCommandProperty);
            set => SetValue(ViewStTokencodeCommandProperty, value);
        }

        public string ViewStTokencodeBtnContent
        {
            get => (string)GetValue(ViewStTokencodeBtnContentProperty);
            set => SetValue(ViewStTokencodeBtnContentProperty, value);
        }

        public string CloseButtonIcon
        {
            get => (string)GetValue(CloseButtonIconProperty);
            set => SetValue(CloseButtonIconProperty, value);
        }

        public Visibility IsTokenExpiryNotificationVisible
        {
            get => (Visibility)GetValue(IsTokenExpiryNotificationVisibleProperty);
            set => SetValue(IsTokenExpiryNotificationVisibleProperty, value);
        }

        public Visibility IsTokenRenewalURLVisible
        {
            get => (Visibility)GetValue(IsTokenRenewalURLVisibleProperty);
            set => SetValue(IsTokenRenewalURLVisibleProperty, value);
        }

        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Runs after every static DependencyProperty field has been initialized, since static
        /// field initializers execute before a static constructor body.
        /// </summary>
        static MfaAuthenticator()
        {
            // Sets the default style key to this type, so WPF's theme-style lookup searches for a
            // style keyed by MfaAuthenticator instead of inheriting the one for UserControl.
            // Without it, a theme template defined for this control would not be applied
            // automatically.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MfaAuthenticator), new FrameworkPropertyMetadata(typeof(MfaAuthenticator)));
        }

        /// <summary>
        /// Public parameterless constructor so XAML can instantiate the control. Its empty body
        /// leaves every property at its registered default until bindings or setters change it.
        /// </summary>
        public MfaAuthenticator()
        {
        }
        #endregion
    }
}
