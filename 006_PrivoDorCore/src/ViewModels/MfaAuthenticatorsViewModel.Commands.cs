using MvvmCross.Commands;
using PrivoDor.Core.Lang;

namespace PrivoDor.Core.ViewModels
{
    public partial class MfaAuthenticatorsViewModel
    {
        #region Max credentials reached during migration dialog
        private IMvxCommand _maxCredentialReachedOkayCommand;

        /// <summary>
        /// OK of the dialog shown when the software-credential limit stops a desktop-token
        /// migration; it closes the dialog through MaxCredentialReachedOkayButton.
        /// </summary>
        public IMvxCommand MaxCredentialReachedOkayCommand =>
            _maxCredentialReachedOkayCommand ??= new MvxCommand(MaxCredentialReachedOkayButton);

        public string MaxCredentialReachedOkayBtnText => Resources.OK_Btn_Text;

        public string MaxCredentialReachedCredentialNameHeader => Resources.CredentialNameHeader;

        public string MaxCredentialReachedCredSerialNumberHeader => Resources.CredSerialNumberHeader;
        #endregion
    }
}
