using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Threading;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Services;
using PrivoDor.Storage.DataAccess.DataServices;

namespace PrivoDor.Core.ViewModels
{
    /// <summary>
    /// The import-file checks and the button state of the add-credential page that the other
    /// parts of this class call.
    /// </summary>
    public partial class AddAccountViewModel
    {
        /// <summary>
        /// The UI dispatcher of the page, taken when the page is created.
        /// </summary>
        private readonly Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;

        /// <summary>
        /// The password typed into the file-password dialog.
        /// </summary>
        private SecureString fileProtectedPassword
        {
            get { return PasswordManagementModel?.EnterFileProtectedPassword; }
        }

        /// <summary>
        /// The password of a CTF link, typed into the same dialog.
        /// </summary>
        private SecureString ctfProtectedPassword
        {
            get { return PasswordManagementModel?.EnterFileProtectedPassword; }
        }

        private string _filePathErrorToolTip = string.Empty;
        /// <summary>
        /// Why the chosen import file cannot be imported; empty when it can.
        /// </summary>
        public string FilePathErrorToolTip
        {
            get
            {
                return _filePathErrorToolTip;
            }
            set
            {
                _filePathErrorToolTip = value;

                RaisePropertyChanged(() => FilePathErrorToolTip);
            }
        }

        /// <summary>
        /// An import file must exist and be a .sdtid file. Sets the error flags the submit button
        /// reads and returns the error text, empty for a valid file.
        /// </summary>
        private string CheckForFileValidation(FileInfo fileInfo)
        {
            bool isValid = fileInfo != null && fileInfo.Exists && fileInfo.Extension.Equals(".sdtid");
            IsImportFilePathErrorToolTipEnabled = !isValid;
            IsStMultipleError = !isValid;
            return isValid ? string.Empty : Resources.SoftTokenImportFailedInvalidFileFormat;
        }

        /// <summary>
        /// Shows the chosen file and, as the file picker does, turns off the picker and further
        /// drops until the selection is cleared.
        /// </summary>
        private void UpdateImportFileView(string fileName)
        {
            DisplayFileName = fileName;
            IsChooseFileBtnEnabled = false;
            EnableDragDropFiles = false;
        }

        /// <summary>
        /// The watermark of the link or activation code box shows while the box is empty.
        /// </summary>
        private void UpdateWaterMarkForImportCode()
        {
            ShowUrlOrActivationCodeWatermark = string.IsNullOrEmpty(UrlOrActivationCode);
        }

        /// <summary>
        /// Continue/Confirm is enabled once a link or activation code is entered.
        /// </summary>
        private void CheckIfConfirmOrNextBtnisEnabled()
        {
            IsContinueOrConfirmBtnEnabled = !string.IsNullOrWhiteSpace(UrlOrActivationCode);
        }

        /// <summary>
        /// Reads the stored tile order, on the UI thread where the view models use the settings
        /// store, for the import to add its token to.
        /// </summary>
        private CStorageLocationInfo FillCStorageLocation(Dispatcher uiDispatcher)
        {
            CStorageLocationInfo info = new CStorageLocationInfo();
            System.Action readTileOrder = () =>
            {
                SecurIDAccessClientDb db = new SecurIDAccessClientDb();
                try
                {
                    db.Initialize();
                    info.TileOrder = (db.GetAuthenticatorsList().ListOfAuthenticators ?? string.Empty)
                        .Split(',', System.StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                finally
                {
                    db.Dispose();
                }
            };
            if (uiDispatcher != null)
            {
                uiDispatcher.Invoke(readTileOrder);
            }
            else
            {
                readTileOrder();
            }
            return info;
        }
    }
}
