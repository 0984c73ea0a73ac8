/*
 * Holds the bindable state for two password dialogs: one asks for a file-protected password and
 * the other asks for a device password during a migration. Each public property setter stores its
 * value and raises PropertyChanged with that property's name, so a bound view refreshes. The two
 * SecureString setters also rerun the watermark and submit-button logic, so typing a password
 * drives whether the watermark, the error text and the submit button are shown or enabled. The
 * constructor fills the labels from localized resources and creates the lost-focus command, and
 * the finalizer detaches listeners and drops the commands and migration strings.
 */
using MvvmCross.Commands;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using System;
using System.ComponentModel;
using System.Security;
using PrivoDor.BusinessLogic;

namespace PrivoDor.Core.Models
{
	/// <summary>
	/// Implements INotifyPropertyChanged directly, and every notification passes through
	/// OnPropertyChanged.
	/// </summary>
	public class PasswordManagementModel : INotifyPropertyChanged
	{
		/// <summary>
		/// The file-password string fields start as empty strings, while most migration-dialog
		/// strings start as null until LoadAllStringsAtStart fills them.
		/// </summary>
		private bool _isEnterFileProtectedPasswordDialogVisible;
		private string _enterFileProtectedPasswordHeading = string.Empty;
		private string _enterFileProtectedPasswordInstruction = string.Empty;
		private string _enterFileProtectedPasswordInstruction2 = string.Empty;
		private string _enterFileProtectedPasswordInstruction3 = string.Empty;
		private string _enterFileProtectedPasswordErrorMessage = string.Empty;
		private string _enterFileProtectedPasswordLabel = string.Empty;
		private string _enterFileProtectedPasswordTag = string.Empty;
		private bool _enterFileProtectedPasswordShowErrorMessage;
		private bool _enterFileProtectedPasswordShowWaterMark;
		private bool _migrationDesktopTokenShowWaterMark;
		private bool _isMigrationDesktopTokenPasswordDialogVisible;
		private string _cancelButtonName = string.Empty;
		private string _migrationDesktopTokenPasswordHeading;
		private string _migrationDesktopTokenInstruction;
		private string _migrationDesktopTokenFromLabel;
		private string _migrationDesktopTokenToLabel;
		private string _migrationDesktopTokenFromValue;
		private string _migrationDesktopTokenToValue;
		private string _submitPasswordButtonName;
		private string _migrationDesktopTokenPasswordLabel;
		private string _migrationDesktopTokenPasswordTag = string.Empty;
		/// <summary>
		/// Both secure passwords are turned into plain strings only inside the validation helpers,
		/// and only to test whether they are empty. A null file password is treated as empty.
		/// </summary>
		private SecureString _enterFileProtectedPassword;
		private SecureString _desktopPassword;
		private bool _isEnterFileProtectedPasswordErrorOccured;
		private bool _isMigrationDesktopPasswordErrorToolTipEnabled;
		/// <summary>
		/// Backing field for SubmitButtonName. Because it is public, writing it directly skips the
		/// PropertyChanged notification that the property setter raises.
		/// </summary>
		public string _submitButtonName = string.Empty;
		private bool _isEnterFileProtectedPasswordSubmitBtnEnabled;
		private bool _isMigrationDesktopTokenPasswordSubmitBtnEnabled;
		/// <summary>
		/// Public backing fields for two commands. Assigning them directly, rather than through
		/// their properties, raises no notification.
		/// </summary>
		public IMvxCommand _enterFileProtectedPasswordLostFocusCommand;
		public IMvxCommand _cancelFileProtectedPasswordButtonCommand;
		private IMvxCommand _enterFileProtectedPasswordSubmitButtonCommand;
		private IMvxCommand _cancelMigrationDesktopTokenButtonCommand;
		private IMvxCommand _migrationDesktopTokenPasswordSubmitButtonCommand;
		private IMvxCommand _enterPressedDuringDesktopPasswordSubmitCommand;
		private bool _isEntireFileProtectedPasswordErrorToolTipEnabled;
		private string _isEntireFileProtectedPasswordErrorToolTipText = string.Empty;
		private string _migrationDesktopTokenPasswordErrorMessage = string.Empty;
		private bool _isMigrationDesktopTokenSpinnerVisible;

		/// <summary>
		/// A plain auto-property with no PropertyChanged notification, so a bound view will not see
		/// later changes to it.
		/// </summary>
		public bool IsCtfImport { get; set; }

        public PasswordManagementModel()
		{
			// These setters run before anyone can subscribe to PropertyChanged, so they raise
			// events that nobody hears. The watermark starts shown because no password has been
			// entered yet.
			EnterFileProtectedPasswordHeading = Resources.EnterFileProtectedPasswordHeading;
			EnterFileProtectedPasswordTag = Resources.EnterDevicePasswordTag;
			EnterFileProtectedPasswordShowWaterMark = true;
			SubmitButtonName = Resources.OK_Btn_Text;
			CancelButtonName = Resources.Cancel_Btn_Text;
			EnterFileProtectedPasswordLabel = Resources.EnterFileProtectedPasswordLabel;
			// Neither loader reads state that the other sets, so their order does not matter.
			LoadAllCommandsAtStart();
			LoadAllStringsAtStart();
		}

		/// <summary>
		/// Handlers are detached first, so the setters below raise no PropertyChanged while the
		/// object is being finalized.
		/// </summary>
		~PasswordManagementModel()
		{
			PropertyChanged = null;
			RemoveRefToAllCommands();
			RemoveRefToAllStrings();
		}

		//This function will get called when user enters wrong password in "PasswordManagementHUD" and "Retry" so it has to use the OLD string object we have else string will get refreshed and hud will go away.
		private void ValidatePassword()
		{
			// Works only from emptiness. With text, it hides the watermark and clears the error
			// flag, message and message visibility. With no text, it shows the watermark and
			// clears only the error flag, leaving any existing error message and its visibility as
			// they were.
			string enteredPassword = string.Empty;
			if (_enterFileProtectedPassword != null)
			{
				enteredPassword = StringUtils.SecureStringToString(_enterFileProtectedPassword);
			}

			if (!string.IsNullOrEmpty(enteredPassword))
			{
				EnterFileProtectedPasswordShowWaterMark = false;
				IsEnterFileProtectedPasswordErrorOccured = false;
				EnterFileProtectedPasswordErrorMessage = string.Empty;
				EnterFileProtectedPasswordShowErrorMessage = false;
			}
			else
			{
				EnterFileProtectedPasswordShowWaterMark = true;
				IsEnterFileProtectedPasswordErrorOccured = false;
			}
		}

		//This function will get called in the GotFocus, LostFocus, KeyUp and TextChanged events of 
		//'Enter File Protected Password' TextBox control.
		private void ShowOrHideFileProtectedPassswordWaterMark()
		{
			//Get file protected password value
			string enteredPassword = string.Empty;
			if (_enterFileProtectedPassword != null)
			{
				enteredPassword = StringUtils.SecureStringToString(_enterFileProtectedPassword);
			}
			// The tooltip flag and its text are cleared on every call, whatever the password
			// holds, so any edit hides an earlier tooltip error.
			IsEntireFileProtectedPasswordErrorToolTipEnabled = false;
			IsEntireFileProtectedPasswordErrorToolTipText = string.Empty;
			//Show or hide the watermark
			if (!string.IsNullOrEmpty(enteredPassword))
			{
				EnterFileProtectedPasswordShowWaterMark = false;
				EnterFileProtectedPasswordShowErrorMessage = false;
				EnterFileProtectedPasswordErrorMessage = string.Empty;
			}
			else
			{
				// On an empty password, ValidatePassword sets the watermark to true again and
				// clears the error flag. The error message and its visibility are not reset on
				// this path.
				EnterFileProtectedPasswordShowWaterMark = true;
				ValidatePassword();
			}
			enteredPassword = string.Empty;
		}

		//This function will get called in the GotFocus, LostFocus, KeyUp and TextChanged events 
		//of 'Enter File Protected Password' TextBox control. Do not call validation code here. 
		//This method will enable and disable the Submit button in the page
		private void SetFileProtectedPasswordSubmitButtonEnabled()
		{
			//Get file protected password
			string enteredPassword = string.Empty;
			if (_enterFileProtectedPassword != null)
			{
				enteredPassword = StringUtils.SecureStringToString(_enterFileProtectedPassword);
			}

			//Enable or diable submit button
			if (!string.IsNullOrEmpty(enteredPassword) || !string.IsNullOrEmpty(enteredPassword))
			{
				IsEnterFileProtectedPasswordSubmitBtnEnabled = true;
			}
			else
			{

				// When the box is emptied, the error flag and the message visibility are cleared,
				// but the message text stays in EnterFileProtectedPasswordErrorMessage.
				IsEnterFileProtectedPasswordSubmitBtnEnabled = false;
				IsEnterFileProtectedPasswordErrorOccured = false;
				EnterFileProtectedPasswordShowErrorMessage = false;
			}
			enteredPassword = string.Empty;
		}

		private void CloseDialog()
		{
			// Only hides the file-password dialog. The entered password and the error state are
			// kept.
			IsEnterFileProtectedPasswordDialogVisible = false;
		}

		private void SetMigrationDesktopPasswordSubmitButtonEnabled()
		{
			//Get desktop password
			string migratedDesktopPassword = StringUtils.SecureStringToString(DesktopPassword);
			// Submit needs a non-empty password and no active tooltip error. When this runs from
			// the DesktopPassword setter, the tooltip flag has just been cleared, so the result
			// depends only on emptiness. Example: typing "a" gives tooltip false and submit true.
			IsMigrationDesktopTokenPasswordSubmitBtnEnabled = !string.IsNullOrEmpty(migratedDesktopPassword)
				&& !IsMigrationDesktopPasswordErrorToolTipEnabled;
		}

		private void ShowOrHideMigrationDesktopPasswordWaterMark()
		{
			// The tooltip flag is cleared before the password is read. If reading it throws, the
			// watermark is hidden and the exception goes no further.
			try
			{
				IsMigrationDesktopPasswordErrorToolTipEnabled = false;
				if (!string.IsNullOrEmpty(StringUtils.SecureStringToString(DesktopPassword)))
				{
					MigrationDesktopTokenShowWaterMark = false;
				}
				else
				{
					MigrationDesktopTokenShowWaterMark = true;
				}
			}
			catch (Exception)
			{
				MigrationDesktopTokenShowWaterMark = false;
			}
		}
	  

		/// <summary>
		/// Raised by OnPropertyChanged. The finalizer sets it to null before it clears the
		/// remaining properties.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#region Public properties
		/// <summary>
		/// Every setter below assigns and notifies even when the new value equals the old one, so
		/// assigning the same value twice raises two events.
		/// </summary>
		public bool IsEnterFileProtectedPasswordDialogVisible
		{
			get { return _isEnterFileProtectedPasswordDialogVisible; }
			set
			{
				_isEnterFileProtectedPasswordDialogVisible = value;
				OnPropertyChanged(nameof(IsEnterFileProtectedPasswordDialogVisible));
			}
		}

		public bool EnterFileProtectedPasswordShowErrorMessage
		{
			get { return _enterFileProtectedPasswordShowErrorMessage; }
			set
			{
				_enterFileProtectedPasswordShowErrorMessage = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordShowErrorMessage));
			}
		}
		public bool EnterFileProtectedPasswordShowWaterMark
		{
			get { return _enterFileProtectedPasswordShowWaterMark; }
			set
			{
				_enterFileProtectedPasswordShowWaterMark = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordShowWaterMark));
			}
		}
		public bool MigrationDesktopTokenShowWaterMark
		{
			get { return _migrationDesktopTokenShowWaterMark; }
			set
			{
				_migrationDesktopTokenShowWaterMark = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenShowWaterMark));
			}
		}
		public bool IsMigrationDesktopTokenPasswordDialogVisible
		{
			get { return _isMigrationDesktopTokenPasswordDialogVisible; }
			set
			{
				_isMigrationDesktopTokenPasswordDialogVisible = value;
				OnPropertyChanged(nameof(IsMigrationDesktopTokenPasswordDialogVisible));
			}
		}

		public string EnterFileProtectedPasswordHeading
		{
			get { return _enterFileProtectedPasswordHeading; }
			set
			{
				_enterFileProtectedPasswordHeading = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordHeading));
			}
		}
		public string MigrationDesktopTokenPasswordHeading
		{
			get { return _migrationDesktopTokenPasswordHeading; }
			set
			{
				_migrationDesktopTokenPasswordHeading = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenPasswordHeading));
			}
		}
		public string EnterFileProtectedPasswordInstruction
		{
			get { return _enterFileProtectedPasswordInstruction; }
			set
			{
				_enterFileProtectedPasswordInstruction = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordInstruction));
			}
		}
		public string EnterFileProtectedPasswordInstruction2
		{
			get { return _enterFileProtectedPasswordInstruction2; }
			set
			{
				_enterFileProtectedPasswordInstruction2 = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordInstruction2));
			}
		}
		public string EnterFileProtectedPasswordInstruction3
		{
			get { return _enterFileProtectedPasswordInstruction3; }
			set
			{
				_enterFileProtectedPasswordInstruction3 = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordInstruction3));
			}
		}
		public string MigrationDesktopTokenInstruction
		{
			get { return _migrationDesktopTokenInstruction; }
			set
			{
				_migrationDesktopTokenInstruction = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenInstruction));
			}
		}
		public string MigrationDesktopTokenFromLabel
		{
			get { return _migrationDesktopTokenFromLabel; }
			set
			{
				_migrationDesktopTokenFromLabel = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenFromLabel));
			}
		}
		public string MigrationDesktopTokenToLabel
		{
			get { return _migrationDesktopTokenToLabel; }
			set
			{
				_migrationDesktopTokenToLabel = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenToLabel));
			}
		}
		public string MigrationDesktopTokenFromValue
		{
			get { return _migrationDesktopTokenFromValue; }
			set
			{
				_migrationDesktopTokenFromValue = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenFromValue));
			}
		}
		public string MigrationDesktopTokenToValue
		{
			get { return _migrationDesktopTokenToValue; }
			set
			{
				_migrationDesktopTokenToValue = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenToValue));
			}
		}
		public string SubmitPasswordButtonName
		{
			get { return _submitPasswordButtonName; }
			set
			{
				_submitPasswordButtonName = value;
				OnPropertyChanged(nameof(SubmitPasswordButtonName));
			}
		}
		public string EnterFileProtectedPasswordErrorMessage
		{
			get { return _enterFileProtectedPasswordErrorMessage; }
			set
			{
				_enterFileProtectedPasswordErrorMessage = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordErrorMessage));
			}
		}
		public string EnterFileProtectedPasswordLabel
		{
			get { return _enterFileProtectedPasswordLabel; }
			set
			{
				_enterFileProtectedPasswordLabel = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordLabel));
			}
		}
		public string MigrationDesktopTokenPasswordLabel
		{
			get { return _migrationDesktopTokenPasswordLabel; }
			set
			{
				_migrationDesktopTokenPasswordLabel = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenPasswordLabel));
			}
		}
		/*Warning: Below property is used for two additional purposes. Just code clean up will cause issue.
		 * 1. It is used to trigger some validation code when password changes. Since we are using stringcopy() 
		 * in xaml it will be difficult to update the validation code.
		 * 2. Validation code triggered by below property will update label and button properties which will 
		 * refresh some controls in  UI.
		 * */
		public SecureString EnterFileProtectedPassword
		{
			get { return _enterFileProtectedPassword; }
			set
			{
				// Order matters here. Listeners are notified first, then the watermark logic runs,
				// and it clears the tooltip and may call ValidatePassword. The submit button state
				// is computed last, from the same password.
				_enterFileProtectedPassword = value;
				OnPropertyChanged(nameof(EnterFileProtectedPassword));
				ShowOrHideFileProtectedPassswordWaterMark();
				SetFileProtectedPasswordSubmitButtonEnabled();
			}
		}
		/*Warning: Below property is used for two additional purposes. Just code clean up will cause issue.
		 * 1. It is used to trigger two validation code when password changes. Since we are using stringcopy() 
		 * in xaml it will be difficult to update the validation code.
		 * 2. Validation code triggered by below property will update label and button properties which will 
		 * refresh some controls in  UI.
		 * */
		public SecureString DesktopPassword
		{
			get { return _desktopPassword; }
			set
			{
				// The watermark method clears the tooltip flag before the button method reads it.
				// If the two calls were swapped, a stale tooltip error would keep submit disabled
				// after the user edits the password.
				_desktopPassword = value;
				OnPropertyChanged(nameof(DesktopPassword));
				ShowOrHideMigrationDesktopPasswordWaterMark();
				SetMigrationDesktopPasswordSubmitButtonEnabled();
			}
		}
		public string EnterFileProtectedPasswordTag
		{
			get { return _enterFileProtectedPasswordTag; }
			set
			{
				_enterFileProtectedPasswordTag = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordTag));
			}
		}
		public string MigrationDesktopTokenPasswordTag
		{
			get { return _migrationDesktopTokenPasswordTag; }
			set
			{
				_migrationDesktopTokenPasswordTag = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenPasswordTag));
			}
		}
		public string CancelButtonName
		{
			get { return _cancelButtonName; }
			set
			{
				_cancelButtonName = value;
				OnPropertyChanged(nameof(CancelButtonName));
			}
		}
		public string SubmitButtonName
		{
			get { return _submitButtonName; }
			set
			{
				_submitButtonName = value;
				OnPropertyChanged(nameof(SubmitButtonName));
			}
		}
		/// <summary>
		/// Within this class it is only ever set to false, by ValidatePassword and by emptying the
		/// password box.
		/// </summary>
		public bool IsEnterFileProtectedPasswordErrorOccured
		{
			get { return _isEnterFileProtectedPasswordErrorOccured; }
			set
			{
				_isEnterFileProtectedPasswordErrorOccured = value;
				OnPropertyChanged(nameof(IsEnterFileProtectedPasswordErrorOccured));
			}
		}
		/// <summary>
		/// Read by SetMigrationDesktopPasswordSubmitButtonEnabled. Setting it true does not
		/// recompute the button by itself; the button changes only on the next DesktopPassword
		/// assignment.
		/// </summary>
		public bool IsMigrationDesktopPasswordErrorToolTipEnabled
		{
			get { return _isMigrationDesktopPasswordErrorToolTipEnabled; }
			set
			{
				_isMigrationDesktopPasswordErrorToolTipEnabled = value;
				OnPropertyChanged(nameof(IsMigrationDesktopPasswordErrorToolTipEnabled));
			}
		}
		public bool IsEnterFileProtectedPasswordSubmitBtnEnabled
		{
			get { return _isEnterFileProtectedPasswordSubmitBtnEnabled; }
			set
			{
				_isEnterFileProtectedPasswordSubmitBtnEnabled = value;
				OnPropertyChanged(nameof(IsEnterFileProtectedPasswordSubmitBtnEnabled));
			}
		}
		public bool IsMigrationDesktopTokenPasswordSubmitBtnEnabled
		{
			get { return _isMigrationDesktopTokenPasswordSubmitBtnEnabled; }
			set
			{
				_isMigrationDesktopTokenPasswordSubmitBtnEnabled = value;
				OnPropertyChanged(nameof(IsMigrationDesktopTokenPasswordSubmitBtnEnabled));
			}
		}
		/// <summary>
		/// Set in the constructor to run ValidatePassword, and set to null by the finalizer.
		/// </summary>
		public IMvxCommand EnterFileProtectedPasswordLostFocusCommand
		{
			get { return _enterFileProtectedPasswordLostFocusCommand; }
			set
			{
				_enterFileProtectedPasswordLostFocusCommand = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordLostFocusCommand));
			}
		}
		/// <summary>
		/// This class never creates this command or the other commands below; it only nulls them in
		/// RemoveRefToAllCommands, so callers must assign them.
		/// </summary>
		public IMvxCommand CancelFileProtectedPasswordButtonCommand
		{
			get { return _cancelFileProtectedPasswordButtonCommand; }
			set
			{
				_cancelFileProtectedPasswordButtonCommand = value;
				OnPropertyChanged(nameof(CancelFileProtectedPasswordButtonCommand));
			}
		}
		public IMvxCommand EnterFileProtectedPasswordSubmitButtonCommand
		{
			get { return _enterFileProtectedPasswordSubmitButtonCommand; }
			set
			{
				_enterFileProtectedPasswordSubmitButtonCommand = value;
				OnPropertyChanged(nameof(EnterFileProtectedPasswordSubmitButtonCommand));
			}
		}
		public IMvxCommand CancelMigrationDesktopTokenButtonCommand
		{
			get { return _cancelMigrationDesktopTokenButtonCommand; }
			set
			{
				_cancelMigrationDesktopTokenButtonCommand = value;
				OnPropertyChanged(nameof(CancelMigrationDesktopTokenButtonCommand));
			}
		}
		public IMvxCommand MigrationDesktopTokenPasswordSubmitButtonCommand
		{
			get { return _migrationDesktopTokenPasswordSubmitButtonCommand; }
			set
			{
				_migrationDesktopTokenPasswordSubmitButtonCommand = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenPasswordSubmitButtonCommand));
			}
		}
		public IMvxCommand EnterPressedDuringDesktopPasswordSubmitCommand
		{
			get { return _enterPressedDuringDesktopPasswordSubmitCommand; }
			set
			{
				_enterPressedDuringDesktopPasswordSubmitCommand = value;
				OnPropertyChanged(nameof(EnterPressedDuringDesktopPasswordSubmitCommand));
			}
		}
		/// <summary>
		/// Cleared together with its text on every file-password change by
		/// ShowOrHideFileProtectedPassswordWaterMark.
		/// </summary>
		public bool IsEntireFileProtectedPasswordErrorToolTipEnabled
		{
			get { return _isEntireFileProtectedPasswordErrorToolTipEnabled; }
			set
			{
				_isEntireFileProtectedPasswordErrorToolTipEnabled = value;
				OnPropertyChanged(nameof(IsEntireFileProtectedPasswordErrorToolTipEnabled));
			}
		}
		/// <summary>
		/// Holds tooltip text, not a flag. It is reset to an empty string together with the flag
		/// above.
		/// </summary>
		public string IsEntireFileProtectedPasswordErrorToolTipText
		{
			get { return _isEntireFileProtectedPasswordErrorToolTipText; }
			set
			{
				_isEntireFileProtectedPasswordErrorToolTipText = value;
				OnPropertyChanged(nameof(IsEntireFileProtectedPasswordErrorToolTipText));
			}
		}
		/// <summary>
		/// Not written by this class; it starts as an empty string and is left for callers to set.
		/// </summary>
		public string MigrationDesktopTokenPasswordErrorMessage
		{
			get { return _migrationDesktopTokenPasswordErrorMessage; }
			set
			{
				_migrationDesktopTokenPasswordErrorMessage = value;
				OnPropertyChanged(nameof(MigrationDesktopTokenPasswordErrorMessage));
			}
		}

		/// <summary>
		/// This class never changes it, so it stays false unless a caller sets it.
		/// </summary>
		public bool IsMigrationDesktopTokenSpinnerVisible
		{
			get { return _isMigrationDesktopTokenSpinnerVisible; }
			set
			{
				_isMigrationDesktopTokenSpinnerVisible = value;
				OnPropertyChanged(nameof(IsMigrationDesktopTokenSpinnerVisible));
			}
		}
		#endregion

		#region Private functions

		private void OnPropertyChanged(string propertyName)
		{
			// The null-conditional call makes this a no-op when there are no subscribers, which
			// includes after the finalizer has set the event to null.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region Commands and strings
		public void LoadAllStringsAtStart()
		{
			// Fills only the migration-dialog texts. The file-password texts are set in the
			// constructor instead.
			MigrationDesktopTokenPasswordHeading = Resources.MigrationInProgressHeading;
			MigrationDesktopTokenInstruction = Resources.MigrationDevicePasswordDialogInst;
			// The From label is the resource uppercased with " :" appended, so a resource of
			// "From" becomes "FROM :". The To label gets " :" but keeps its case.
			MigrationDesktopTokenFromLabel = Resources.FromMessageTag.ToUpper() + " :";
			MigrationDesktopTokenToLabel = Resources.MigrationDevicePasswordToLabel + " :";
			// The From value is a fixed literal and is not localized. The To value appends the
			// running product version from the launch-info singleton.
			MigrationDesktopTokenFromValue = "Tokenvale LanveNex Software Token 5.0";
			MigrationDesktopTokenToValue = "Tokenvale Authenticator "
				+ SingletonAppLaunchInfo.Instance.VersionOfTheProduct;
			// The migration dialog uses its own submit caption, separate from SubmitButtonName,
			// which the file-password dialog uses.
			SubmitPasswordButtonName = Resources.Add_Account_Submit_Btn_Content;
			MigrationDesktopTokenPasswordLabel = Resources.MigrationDevicePasswordDialogInst2;
			MigrationDesktopTokenPasswordTag = Resources.MigrationDevicePasswordHintText;
		}

		public void LoadAllCommandsAtStart()
		{
			// Created without a CanExecute predicate, so the command can always execute. Running
			// it applies ValidatePassword to the current file password.
			EnterFileProtectedPasswordLostFocusCommand = new MvxCommand(ValidatePassword);
		}

		public void RemoveRefToAllStrings()
		{
			// Nulls only the migration-dialog strings; the file-password texts and both button
			// names keep their values. If this is called while listeners are still attached, each
			// assignment raises PropertyChanged.
			MigrationDesktopTokenPasswordHeading = null;
			MigrationDesktopTokenInstruction = null;
			MigrationDesktopTokenFromLabel = null;
			MigrationDesktopTokenToLabel = null;
			MigrationDesktopTokenFromValue = null;
			MigrationDesktopTokenToValue = null;
			SubmitPasswordButtonName = null;
			MigrationDesktopTokenPasswordLabel = null;
			MigrationDesktopTokenPasswordTag = null;
		}

		public void RemoveRefToAllCommands()
		{
			// Nulls all six command properties, including the five this class never created, and
			// each assignment passes through its notifying setter.
			EnterFileProtectedPasswordLostFocusCommand = null;
			CancelFileProtectedPasswordButtonCommand = null;
			EnterFileProtectedPasswordSubmitButtonCommand = null;
			CancelMigrationDesktopTokenButtonCommand = null;
			MigrationDesktopTokenPasswordSubmitButtonCommand = null;
			EnterPressedDuringDesktopPasswordSubmitCommand = null;
		}

		#endregion
	}
}
