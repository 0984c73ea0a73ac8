/*
 * Holds the bindable state of one software-token authenticator card: its token code, copy action,
 * PIN lock, device-password prompt, expiry notice and renewal link. Most setters raise
 * OnPropertyChanged so bound views refresh. UpdateStTokencode and RefreshStTokencode read the PIN
 * from StEnterPIN and take the password-protection token from SingletonAmOtpAuthPwdToken when
 * protection is on. They then ask OtpAuthMethod for the current or next code and split its digits
 * into spaced groups for StTokencode. After PIN entry, a one-second DispatcherTimer counts down
 * 240 ticks and then clears the PIN, relocking tokens whose pin type is 33. Other methods fill the
 * delete dialog, open the renewal URL, publish the expiry popup message and fill in hardware key
 * details.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using EVREREN.SecurID;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using PrivoDor.Core.Events;
using MvvmCross.Plugin.Messenger;

#nullable disable
namespace PrivoDor.Core.Models
{
    public partial class MfaAuthenticatorModel : INotifyPropertyChanged, IDisposable
    {
        public bool IsStPinUnlock
        {
            get => _isStPinUnlock;
            set
            {
                _isStPinUnlock = value;
                OnPropertyChanged(nameof(IsStPinUnlock));
            }
        }

        /// <summary>
        /// Bound as a one-shot trigger: the copy command sets it true and then false straight away,
        /// so the view gets two change notifications and can start its animation on the rising
        /// edge.
        /// </summary>
        public bool IsCopyAnimation
        {
            get=>isCopyAnimation;
            set
            {
                isCopyAnimation = value;
                OnPropertyChanged(nameof(IsCopyAnimation));
            }
        }
        #region Copy Command
        /// <summary>
        /// The command is built on the first read unless the setter has already stored one, so
        /// every later read returns the same instance.
        /// </summary>
        public IMvxCommand StTokenCodeCopyCommand
        {
            get
            {
                _stTokenCodeCopyCommand ??= new MvxCommand(() =>
                                                           {
                                                               try
                                                               {
                                                                   // StTokencode holds the digits with grouping spaces
                                                                   // added by the refresh methods, so it goes through
                                                                   // RemoveWhiteSpace before it is copied. If
                                                                   // Clipboard.SetText throws, the empty catch skips
                                                                   // the animation and the copy silently does nothing.
                                                                   Clipboard.SetText(RemoveWhiteSpace(StTokencode));
                                                                   IsCopyAnimation = true;
                                                                   IsCopyAnimation = false;
                                                               }
                                                               catch (Exception)
                                                               {
                                                                   
                                                               }
                                                              
                                                           });
                return _stTokenCodeCopyCommand;
            }
            set
            {
                _stTokenCodeCopyCommand = value;
                OnPropertyChanged(nameof(StTokenCodeCopyCommand));
            }
        }
        #endregion

        public string StTokencode
        {
            get => _stTokencode;
            set
            {
                _stTokencode = value;
                OnPropertyChanged(nameof(StTokencode));
            }
        }

        public string StCopyDisplayText
        {
            get => _stCopyDisplayText;
            set
            {
                _stCopyDisplayText = value;
                OnPropertyChanged(nameof(StCopyDisplayText));
            }
        }

        /// <summary>
        /// Auto-property with no change notification, so a binding reads it only once unless
        /// something else tells the view to refresh.
        /// </summary>
        public bool IsOtpAuthPasswordProtected { get; set; }

        public bool IsEnterDevicePasswordDialogVisible
        {
            get => _isEnterDevicePasswordDialogVisible;
            set
            {
                _isEnterDevicePasswordDialogVisible = value;
                OnPropertyChanged(nameof(IsEnterDevicePasswordDialogVisible));
            }
        }

        public bool IsPwdProtectedViewForPinless
        {
            get => _isPwdProtectedViewForPinless;
            set
            {
                _isPwdProtectedViewForPinless = value;
                OnPropertyChanged(nameof(IsPwdProtectedViewForPinless));
            }
        }

        public IMvxCommand ViewStTokencodeCommand
        {
            get => _viewStTokencodeCommand;
            set
            {
                _viewStTokencodeCommand = value;
                OnPropertyChanged(nameof(ViewStTokencodeCommand));
            }
        }

        public string ViewStTokencodeBtnContent
        {
            get => _viewStTokencodeBtnContent;
            set
            {
                _viewStTokencodeBtnContent = value;
                OnPropertyChanged(nameof(ViewStTokencodeBtnContent));
            }
        }

        /// <summary>
        /// Like the next property, this is a plain auto-property that raises no PropertyChanged.
        /// </summary>
        public bool IsPinlessType { get; set; }
        public bool IsFobStyleType { get; set; }

        public string CloseIcon
        {
            get => _closeIcon;
            set
            {
                _closeIcon = value;
                OnPropertyChanged(nameof(CloseIcon));
            }
        }

        public string WarningMessageIcon
        {
            get => _warningMessageIcon;
            set
            {
                _warningMessageIcon = value;
                OnPropertyChanged(nameof(WarningMessageIcon));
            }
        }

        public bool IsTokenExpiryNotificationVisible
        {
            get => _isTokenExpiryNotificationVisible;
            set
            {
                _isTokenExpiryNotificationVisible = value;
                OnPropertyChanged(nameof(IsTokenExpiryNotificationVisible));
            }
        }

        public bool IsTokenRenewalURLVisible
        {
            get => _isTokenRenewalURLVisible;
            set
            {
                _isTokenRenewalURLVisible = value;
                OnPropertyChanged(nameof(IsTokenRenewalURLVisible));
            }
        }

        public string TokenExpiryMessageText
        {
            get => _tokenExpiryMessageText;
            set
            {
                _tokenExpiryMessageText = value;
                OnPropertyChanged(nameof(TokenExpiryMessageText));
            }
        }

        public string TokenExpiredInfo
        {
            get => _tokenExpiredInfo;
            set
            {
                _tokenExpiredInfo = value;
                OnPropertyChanged(nameof(TokenExpiredInfo));
            }
        }

        public string TokenExpiredOrTag
        {
            get => _tokenExpiredOrTag;
            set
            {
                _tokenExpiredOrTag = value;
                OnPropertyChanged(nameof(TokenExpiredOrTag));
            }
        }

        public IMvxCommand RenewalURLCommand
        {
            get => _renewalURLCommand;
            set
            {
                _renewalURLCommand = value;
                OnPropertyChanged(nameof(RenewalURLCommand));
            }
        }

        /// <summary>
        /// Opens the renewal page in the default browser. The address comes from
        /// SingletonGPOSettingData, not from the RenewalURL property of this class. It must parse
        /// as an absolute http or https URI, or the method logs an error and returns.
        /// </summary>
        private void OnRenewalURLClick(IMvxCommand obj)
        {
            using var loggerContext = new PrivoDorLogContext(_logger, GetType(), nameof(OnRenewalURLClick));
            try
            {
                // This local shadows the RenewalURL property. It stays empty if reading the
                // setting throws, so the check in the catch block then fails and returns.
                string RenewalURL = string.Empty;
                try
                {
                    RenewalURL = SingletonGPOSettingData.Instance.RenewalURL;
                    if (!Uri.TryCreate(RenewalURL, UriKind.Absolute, out Uri url) || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps))
                    {
                        loggerContext.LogError("URL is invalid.Returning.");
                        return;
                    }
                    // On .NET Core, Process.Start with a plain string does not use the shell, so
                    // starting a URL this way throws. The catch block then retries with
                    // UseShellExecute set to true.
                    var tempProcess = Process.Start(RenewalURL);
                }
                catch
                {
                    if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                    {
                        // The check runs again because the exception may have come from reading
                        // the setting, before the first check ever ran.
                        if (!Uri.TryCreate(RenewalURL, UriKind.Absolute, out Uri url) || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps))
                        {
                            loggerContext.LogError("Caught.URL is invalid.Returning.");
                            return;
                        }
                        var tempProcess = Process.Start(new ProcessStartInfo(RenewalURL) { UseShellExecute = true });
                    }
                    else
                    {
                        // On platforms other than Windows the exception is rethrown, and the outer
                        // empty catch drops it, so the click does nothing and nothing is logged.
                        throw;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public bool TokenNotificationExpirationVisible
        {
            get => _tokenNotificationExpirationVisible;
            set
            {
                _tokenNotificationExpirationVisible = value;
                OnPropertyChanged(nameof(TokenNotificationExpirationVisible));
            }
        }

        public string TokenExpirationInformation
        {
            get => _tokenExpirationInformation;
            set
            {
                _tokenExpirationInformation = value;
                OnPropertyChanged(nameof(TokenExpirationInformation));
            }
        }

        public string TokenExpirationDescription
        {
            get => _tokenExpirationDescription;
            set
            {
                _tokenExpirationDescription = value;
                OnPropertyChanged(nameof(TokenExpirationDescription));
            }
        }

        public string RenewalURL
        {
            get => _renewalURL;
            set
            {
                _renewalURL = value;
                OnPropertyChanged(nameof(RenewalURL));
            }
        }

        public bool IsExpiryViewDetailsDialogVisible
        {
            get => _isExpiryViewDetailsDialogVisible;
            set
            {
                _isExpiryViewDetailsDialogVisible = value;
                OnPropertyChanged(nameof(IsExpiryViewDetailsDialogVisible));
            }
        }

        public Thickness MarginForExpiryViewDetailsDialog
        {
            get => _marginForExpiryViewDetailsDialog;
            set
            {
                _marginForExpiryViewDetailsDialog = value;
                OnPropertyChanged(nameof(MarginForExpiryViewDetailsDialog));
            }
        }

        public string TokenBeingExpiredNotifImage
        {
            get => _tokenBeingExpiredNotifImage;
            set
            {
                _tokenBeingExpiredNotifImage = value;
                OnPropertyChanged(nameof(TokenBeingExpiredNotifImage));
            }
        }

        public string TokenExpirationViewDetailsBtnContent
        {
            get => _tokenExpirationViewDetailsBtnContent;
            set
            {
                _tokenExpirationViewDetailsBtnContent = value;
                OnPropertyChanged(nameof(TokenExpirationViewDetailsBtnContent));
            }
        }

        public IMvxCommand TokenExpiryViewDetailsBtnCommand
        {
            get => _tokenExpiryViewDetailsBtnCommand;
            set
            {
                _tokenExpiryViewDetailsBtnCommand = value;
                OnPropertyChanged(nameof(TokenExpiryViewDetailsBtnCommand));
            }
        }

        /// <summary>
        /// Written by ShowExpiryViewDetailsDialog just before it publishes its message. It raises
        /// no notification, so readers must pull it after the message arrives.
        /// </summary>
        public double ExpiryViewDetailsDialogVerticalOffset { get; set; }

        /// <summary>
        /// Plain auto-property with no change notification.
        /// </summary>
        public int DaysLeftForExpiration { get; set; }

        #region Methods

        /// <summary>
        /// Method Associated with the Dialog Service Delete Button
        /// Updates the ViewModel Object Properties with the Needed Values.
        /// </summary>
        public void UpdateDeleteDialog()
        {
            // Hides the info popup before showing the action dialog, so the two are not visible
            // together. The content text has STFriendlyName put into its format placeholder.
            IsStInfoPopUpVisible = false;
            IsDialogServiceWithActionVisible = true;
            DialogTitle = Resources.Mfa_Auth_Delete_Dialog_Header;
            DialogContent = string.Format(Resources.Mfa_Auth_Delete_Dialog_Content, STFriendlyName);
            DialogBtnText = Resources.Delete_Btn_Text;
            DialogCancelBtnText = Resources.Cancel_Btn_Text;
        }

        /// <summary>
        /// Caches OtpAuthMethod.TokenMetadata in tokenMetadata. When OtpAuthMethod is null the
        /// cache stays null.
        /// </summary>
        private void GetTokenMetadata()
        {
            if (OtpAuthMethod != null)
            {
                tokenMetadata = OtpAuthMethod.TokenMetadata;
            }
        }

        /// <summary>
        /// Fills the cache on first use. OtpAuthMethod must be set before the first call, because
        /// otherwise tokenMetadata stays null and reading OtpInterval throws.
        /// </summary>
        public int GetOtpInterval()
        {
            if (tokenMetadata == null)
            {
                GetTokenMetadata();
            }
            return tokenMetadata.OtpInterval;
        }

        public void UpdateIntervalForTimer()
        {
            // Only an interval of exactly 30 selects the thirty-second timer. Any other value,
            // such as 60, clears the flag.
            if (GetOtpInterval() == 30)
            {
                SetThirtySecondTimer = true;
            }
            else SetThirtySecondTimer = false;
        }

        /// <summary>
        /// Returns the Otp it fetched, or null if any step throws. When OtpAuthMethod is null,
        /// reading TokenMetadata below throws, so the result is null and StTokencode is left
        /// unchanged.
        /// </summary>
        public Otp UpdateStTokencode()
        {
            try
            {
                string pin = null;

                if (StEnterPIN != null)
                {
                    pin = StringUtils.SecureStringToString(StEnterPIN);
                }

                Otp otp = null;
                OtpAuthPasswordProtectionToken token = null;

                if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected)
                {
                    token = SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken;
                }

                if (OtpAuthMethod != null)
                {
                    // A next-code request passes no PIN; only the current code uses the entered
                    // PIN.
                    if (_IsShowingNextTokenCode)
                    {
                        otp = OtpAuthMethod.GetNextOtp(null, token);
                    }
                    else
                    {
                        otp = OtpAuthMethod.GetOtp(pin, null, token);
                    }
                }

                string displayed = string.Empty;
                if (otp != null)
                {
                    displayed = otp.OtpValue;
                }
                // Reads the metadata straight from OtpAuthMethod instead of the cache, so this
                // method works before GetTokenMetadata has run. Every full match gets a space
                // appended, so "12345678" becomes "1234 5678 ", with a trailing space.
                if (OtpAuthMethod.TokenMetadata.OtpDigits == 8)
                {
                    StTokencode = Regex.Replace(displayed, @".{4}", "$0 ");
                }
                else
                {
                    // Digit counts other than 8 are split in threes: "123456" becomes "123 456 "
                    // and "1234567" becomes "123 456 7".
                    StTokencode = Regex.Replace(displayed, @".{3}", "$0 ");
                }

                return otp;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Timer-driven version of UpdateStTokencode that does nothing while the card is hidden. It
        /// formats with the cached tokenMetadata, so if the cache is still null the exception is
        /// swallowed and the old code stays on screen.
        /// </summary>
        void RefreshStTokencode()
        {
            if (!IsVisibleToUser)
                return;

            string pin = null;
            Otp otp = null;
            string displayed = string.Empty;
            try
            {
                if (StEnterPIN != null)
                {
                    pin = StringUtils.SecureStringToString(StEnterPIN);
                }
                OtpAuthPasswordProtectionToken token = null;

                if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected)
                {
                    token = SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken;
                }

                if (OtpAuthMethod != null)
                {
                    if (_IsShowingNextTokenCode)
                    {
                        otp = OtpAuthMethod.GetNextOtp(null, token);
                    }
                    else
                    {
                        otp = OtpAuthMethod.GetOtp(pin, null, token);
                    }
                }

                if (otp != null)
                {
                    displayed = otp.OtpValue;
                }
                if (tokenMetadata.OtpDigits == 8)
                {
                    displayed = Regex.Replace(displayed, @".{4}", "$0 ");
                }
                else
                {
                    displayed = Regex.Replace(displayed, @".{3}", "$0 ");
                }

                // The formatted text is built in a local and assigned once, so bindings see a
                // single change per refresh.
                StTokencode = displayed;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Drops the local references to the PIN text, the formatted code and the Otp
                // whether or not the refresh succeeded.
                pin = String.Empty;
                pin = null;

                displayed = string.Empty;
                displayed = null;

                otp = null;
            }
        }

        /// <summary>
        /// Any running timer is stopped first so two timers never tick together. 240 ticks of one
        /// second each gives a four-minute window before the PIN is cleared.
        /// </summary>
        private void StartStTimerForPinPad()
        {
            StopStTimer();
            _stTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _stTimer.Tick += StTimer_Tick;
            _stTimerCount = 240;
            _stTimer.Start();
        }

        private void StTimer_Tick(object sender, EventArgs e)
        {
            // Counts down once per second on the dispatcher thread. At zero the timer stops and
            // the PIN is always cleared, while the lock state changes only for tokens whose pin
            // type is 33.
            _stTimerCount--;
            if (_stTimerCount <= 0)
            {
                StopStTimer();
                if (OtpAuthMethod != null && OtpAuthMethod.TokenMetadata.TokenPinType == 33)
                {
                    IsStPinUnlock = false;
                    // The chained assignment hides the re-enter PIN prompt and leaves next-code
                    // mode in one step, so the next refresh shows the current code again.
                    IsReEnterPinVisible = _IsShowingNextTokenCode = false;
                    IsSTPinLock = true;
                }
                ClearStPin();
            }
        }

        /// <summary>
        /// Safe to call when no timer exists. The field is set to null so StartStTimerForPinPad can
        /// create a new one.
        /// </summary>
        private void StopStTimer()
        {
            if (_stTimer != null)
            {
                _stTimer.Stop();
                _stTimer = null;
            }
        }
        private void ClearStPin()
        {
            // Stores an empty SecureString rather than null, so the null checks in the refresh
            // methods still pass and an empty PIN string goes to GetOtp.
            StEnterPIN = StringUtils.StringToSecureString(string.Empty);
        }

        private bool CheckIfPasswordProtected()
        {
            // Reads the singleton each time, so the answer follows any change made elsewhere.
            return SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected;
        }

        private void ShowDevicePwdPromptForPinless()
        {
            // Prompts only while protection is on and no password token has been obtained yet.
            // Once a token is stored, pinless codes are fetched without asking again.
            if (SingletonAmOtpAuthPwdToken.Instance.IsOtpAuthPwdProtected && SingletonAmOtpAuthPwdToken.Instance.OtpAuthPwdToken == null)
                PromptAndRecievePwdFromUser(DevicePasswordConfigState.ViewOtpForPinless);
        }

        /// <summary>
        /// Tricks the FriendlyName textbox into being in focus
        /// by temporarily turning the related DependancyProperty on.
        /// </summary>
        public void BringStFriendlyNameTextBoxToFocus()
        {
            IsStFriendlyNameTextBoxInFocus = true;
            IsStFriendlyNameTextBoxInFocus = false;
        }

        private void ShowExpiryViewDetailsDialog(object obj)
        {
            using var loggerContext = new PrivoDorLogContext(_logger, GetType(), nameof(ShowExpiryViewDetailsDialog));
            // A non-ListViewItem argument turns into null here and goes to
            // CalculateAbsoluteVerticalOffSet as it is.
            ListViewItem lvItem = obj as ListViewItem;
            double offSet = CalculateAbsoluteVerticalOffSet(lvItem);
            // A zero offset stays zero, and any other offset is moved down 60 units: 240 becomes
            // 300.
            ExpiryViewDetailsDialogVerticalOffset = (offSet == 0) ? 0 : offSet + 60;
            // The offset is set before publishing so a subscriber that reads
            // ExpiryViewDetailsDialogVerticalOffset while handling the message sees the new value.
            var message = new AuthenticatorInfoMessage(this, AuthenticatorPopUpType.ExpiryViewDetailsOfSoftToken);
            _messenger.Publish(message);
        }
        #endregion

        /// <summary>
        /// Switches the card to hardware-key info: the MFA and software-token views are hidden. The
        /// FIDO view is shown and the DS100 lock is hidden only while SingletonIsHardwareAccessable
        /// reports access.
        /// </summary>
        public void UpdateHardwareGetInfoView(HardwareTypes hardwareType)
        {
            IsMfaAuthenticatorVisible = false;
            IsSoftwareTokenVisible = false;
            IsFidoAuthenticatorVisible = SingletonIsHardwareAccessable.Instance.IsHardwareAccessable;
            Ds100AuthenticatorModel.DS100DeviceLockedText = Resources.GetInfoBtnText;
            Ds100AuthenticatorModel.IsDS100DeviceLockVisible = !SingletonIsHardwareAccessable.Instance.IsHardwareAccessable;
            switch (hardwareType)
            {
                case HardwareTypes.DS100:
                    IsDS100Token = true;
                    IsNonDS100Token = false;
                    // The chained assignment gives the FIDO and DS100 models the same image path.
                    FidoAuthenticatorModel.FidoImagePath = Ds100AuthenticatorModel.DS100ImagePath = @"\images\DS100 White.png";
                    FidoAuthenticatorModel.FidoDS100ImageAutomationName = "DS100";
                    FidoAuthenticatorModel.HardwareKeyName = Ds100AuthenticatorModel.DS100Name = "DS100";
                    AuthenticatorCounter = DS100Authenticator.UniqueId;
                    break;
                // FIDO and YubiKey differ only in the display and automation names. Both use the
                // same icon and FidoKeyAuthenticator.UniqueId. Any other HardwareTypes value
                // matches no case and leaves the type flags, names and counter as they were.
                case HardwareTypes.FIDO:
                    IsDS100Token = false;
                    IsNonDS100Token = true;
                    FidoAuthenticatorModel.FidoImagePath = Ds100AuthenticatorModel.DS100ImagePath = @"\images\FIDO Security Key Icon.png";
                    FidoAuthenticatorModel.HardwareKeyName = Ds100AuthenticatorModel.DS100Name = "FIDO Security Key";
                    FidoAuthenticatorModel.FidoDS100ImageAutomationName = "FIDO Security Key";
                    AuthenticatorCounter = FidoKeyAuthenticator.UniqueId;
                    break;
                case HardwareTypes.YubiKey:
                    IsDS100Token = false;
                    IsNonDS100Token = true;
                    FidoAuthenticatorModel.FidoImagePath = Ds100AuthenticatorModel.DS100ImagePath = @"\images\FIDO Security Key Icon.png";
                    FidoAuthenticatorModel.HardwareKeyName = Ds100AuthenticatorModel.DS100Name = "YubiKey";
                    FidoAuthenticatorModel.FidoDS100ImageAutomationName = "YubiKey";
                    AuthenticatorCounter = FidoKeyAuthenticator.UniqueId;
                    break;
            }
        }
    }
}
