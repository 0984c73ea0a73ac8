/*
 * Backs a dialog that tells the user to start a helper with administrator privileges, holding its
 * visibility flags, text pieces, button captions, a link and the commands a view binds to. Each
 * property setter stores its value and raises PropertyChanged with the property's name, without an
 * equality check. The constructor hides the dialog and instructions, loads captions from
 * Lang.Resources, and sets the link and the copy icon and text. Parts A and B, the okay caption,
 * IsStandardUserElevation and all three commands keep their defaults until outside code assigns
 * them.
 */
using System;
using System.ComponentModel;
using MvvmCross.Commands;

namespace PrivoDor.Core.Models
{
    public class ElevatedPrevilegesModel : INotifyPropertyChanged, IDisposable
    {
        #region Private variables
        private bool _instructUserToLaunchHelperWithAdminPrevilegesDialogVisible;
        private bool _isAdminCredentialsInstructionVisible;
        private string _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA;
        private string _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartB;
        private string _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD;
        private string _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE;
        private string _instructUserToLaunchHelperWithAdminPrevilegesBtnText;
        private string _instructUserToLaunchHelperWithAdminPrevilegesCancelBtnText;
        private bool _isStandardUserElevation;
        private string _securIDURL;

        /// <summary>
        /// Public fields behind the three command properties; writing one directly skips its setter
        /// and so raises no PropertyChanged.
        /// </summary>
        public IMvxCommand _instructUserToLaunchHelperWithAdminPrevilegesDialogOkayCommand;
        public IMvxCommand _instructUserToLaunchHelperWithAdminPrevilegesDialogCancelCommand;
        public IMvxCommand _securIDURLCommand;
        #endregion

        #region Public variables
        public bool InstructUserToLaunchHelperWithAdminPrevilegesDialogVisible { get => _instructUserToLaunchHelperWithAdminPrevilegesDialogVisible; set { _instructUserToLaunchHelperWithAdminPrevilegesDialogVisible = value; OnPropertyChanged("InstructUserToLaunchHelperWithAdminPrevilegesDialogVisible"); } }
        public bool IsAdminCredentialsInstructionVisible { get => _isAdminCredentialsInstructionVisible; set { _isAdminCredentialsInstructionVisible = value; OnPropertyChanged("IsAdminCredentialsInstructionVisible"); } }
        public string InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA { get => _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA; set { _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA = value; OnPropertyChanged("InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartA"); } }
        public string InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartB { get => _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartB; set { _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartB = value; OnPropertyChanged("InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartB"); } }
        public string InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD { get => _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD; set { _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD = value; OnPropertyChanged("InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD"); } }
        public string InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE { get => _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE; set { _instructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE = value; OnPropertyChanged("InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE"); } }
        public string InstructUserToLaunchHelperWithAdminPrevilegesBtnText { get => _instructUserToLaunchHelperWithAdminPrevilegesBtnText; set { _instructUserToLaunchHelperWithAdminPrevilegesBtnText = value; OnPropertyChanged("InstructUserToLaunchHelperWithAdminPrevilegesBtnText"); } }
        public string InstructUserToLaunchHelperWithAdminPrevilegesHeading { get => _instructUserToLaunchHelperWithAdminPrevilegesHeading; set { _instructUserToLaunchHelperWithAdminPrevilegesHeading = value; OnPropertyChanged("InstructUserToLaunchHelperWithAdminPrevilegesHeading"); } }
        public string InstructUserToLaunchHelperWithAdminPrevilegesCancelBtnText { get => _instructUserToLaunchHelperWithAdminPrevilegesCancelBtnText; set { _instructUserToLaunchHelperWithAdminPrevilegesCancelBtnText = value; OnPropertyChanged("InstructUserToLaunchHelperWithAdminPrevilegesCancelBtnText"); } }
        public bool IsStandardUserElevation { get => _isStandardUserElevation; set { _isStandardUserElevation = value; OnPropertyChanged("IsStandardUserElevation"); } }
        public string SecurIDURL { get => _securIDURL; set { _securIDURL = value; OnPropertyChanged("SecurIDURL"); } }

        public IMvxCommand InstructUserToLaunchHelperWithAdminPrevilegesDialogOkayCommand { get => _instructUserToLaunchHelperWithAdminPrevilegesDialogOkayCommand; set { _instructUserToLaunchHelperWithAdminPrevilegesDialogOkayCommand = value; OnPropertyChanged("InstructUserToLaunchHelperWithAdminPrevilegesDialogOkayCommand"); } }
        public IMvxCommand InstructUserToLaunchHelperWithAdminPrevilegesDialogCancelCommand { get => _instructUserToLaunchHelperWithAdminPrevilegesDialogCancelCommand; set { _instructUserToLaunchHelperWithAdminPrevilegesDialogCancelCommand = value; OnPropertyChanged("InstructUserToLaunchHelperWithAdminPrevilegesDialogCancelCommand"); } }
        public IMvxCommand SecurIDURLCommand { get => _securIDURLCommand; set { _securIDURLCommand = value; OnPropertyChanged("SecurIDURLCommand"); } }

        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called by every setter, including those run from the constructor and finalizer; the
        /// null-conditional invoke makes it a no-op when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public ElevatedPrevilegesModel()
        {
            // Set even though bool fields already start false; no handler can be attached yet, so
            // these notifications reach no one.
            InstructUserToLaunchHelperWithAdminPrevilegesDialogVisible = false;
            IsAdminCredentialsInstructionVisible = false;
            // Resource strings are read once and stored, so the captions change only when their
            // properties are assigned again.
            InstructUserToLaunchHelperWithAdminPrevilegesCancelBtnText = Lang.Resources.Cancel_Btn_Text;

            InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD = Lang.Resources.ElevateAdminPermissionWindowsBlockContent3;
            InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE = Lang.Resources.FromMessageTag;
            // A fixed string rather than a resource. SecurIDURLCommand is not created here, so
            // acting on the link depends on outside code assigning that command.
            SecurIDURL = "https://community.vendor.example/fido-management-service-for-microsoft-windows";

            // char.ConvertFromUtf32 turns the code point into a one-character string. The code
            // point lies in the Unicode Private Use Area, so the glyph shown depends on the font
            // the view uses.
            CopyFontIcon = char.ConvertFromUtf32(0xE8C8);
            CopyText = Lang.Resources.DataCopiedInfoMessage;
        }
        /// <summary>
        /// Field initializers run before the constructor body wherever they appear in the class, so
        /// the heading is formatted with "DS100" before the constructor starts. It is assigned to
        /// the field directly, so no PropertyChanged is raised for it.
        /// </summary>
        private string _instructUserToLaunchHelperWithAdminPrevilegesHeading = string.Format(Lang.Resources.ElevateAdminPermissionHeading, "DS100");

        /// <summary>
        /// Runs on the finalizer thread; handlers are detached first, so the setters below notify
        /// no view.
        /// </summary>
        ~ElevatedPrevilegesModel()
        {
            PropertyChanged = null;
            // Clears only the strings the constructor assigned; the heading, parts A and B and the
            // okay caption keep their values.
            InstructUserToLaunchHelperWithAdminPrevilegesCancelBtnText = null;
            InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartD = null;
            InstructUserToLaunchHelperWithAdminPrevilegesDialogTextPartE = null;
            SecurIDURL = null;

            CopyFontIcon = null;
            CopyText = null;
        }

        public void Dispose()
        {
        }
        #region Properties and Commands
        /// <summary>
        /// Start null and receive their values in the constructor, although they are declared after
        /// it.
        /// </summary>
        private string copyFontIcon;
        private string copyText;

        public string CopyFontIcon { get => copyFontIcon; set { copyFontIcon = value; OnPropertyChanged("CopyFontIcon"); } }
        public string CopyText { get => copyText; set { copyText = value; OnPropertyChanged("CopyText"); } }
        #endregion
    }
}
