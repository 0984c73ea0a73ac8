/*
 * Bundles what a dialog needs: visibility flags for plain, headerless and action variants, a
 * message, a title and button text, and a migration result, an import configuration and several
 * status flags. Every member is a plain settable property with no validation, so a receiver must
 * handle any combination, including null strings and a null migration result.
 */
using EVREREN.SecurID.DataAccess.Legacy.DesktopToken;
using PrivoDor.Core.Models;

namespace PrivoDor.Core.Navigation_Parameters
{
	public class DialogNavigateParameter: BaseMfaAuthViewModelParam
	{
		public bool IsDialogVisible { get; set; }
        public bool IsDialogWithNoHeaderVisible { get; set; }

        public string Message { get; set; }
		public bool IsDSTMigrationCompleted { get; set; }
		public bool IsMaximumCredentialsReachedtoMigrateCredentials { get; set; }
		public DesktopSoftwareTokenMigrationResult DesktopSoftwareTokenMigrationResult { get; set; }
		public ImportCredentialsOnLaunchConfigurationsModel ImportCredentialsOnLaunchConfigurationsModel { get; set; }
		public bool IsDialogServiceWithActionVisible { get; set; }
		public string Title { get; set; }
		public string ActionButtonText { get; set; }
		public bool isSoftwareTokenFileBasedImport { get; set; }
		public bool IsMfaApproveTimeout { set; get; }
        public bool IsResetErrorOccurred { set; get; }
        /// <summary>
        /// Set when a credential was just added: the accounts page selects and highlights its card.
        /// </summary>
        public bool SetSelectedItem { get; set; }
    }
}
