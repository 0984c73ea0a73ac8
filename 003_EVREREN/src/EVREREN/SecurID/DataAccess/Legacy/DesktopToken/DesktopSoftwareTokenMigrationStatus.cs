namespace EVREREN.SecurID.DataAccess.Legacy.DesktopToken
{
    /// <summary>
    /// Outcome of MigrateDesktopSoftwareTokens. Every name has a value of its own: the migration
    /// returns the documented names; the names after them are tested by the app's views and never
    /// returned.
    /// </summary>
    public enum DesktopSoftwareTokenMigrationStatus
    {
        /// <summary>
        /// Every token found for this user was migrated.
        /// </summary>
        Success,

        /// <summary>
        /// Some tokens were migrated; the others were not, as the software token limit was reached.
        /// </summary>
        MaximumXFAAndSoftwareCredentialsReached,

        /// <summary>
        /// Some tokens were migrated; the others were not, as their seed or metadata was rejected.
        /// </summary>
        SomeTokensNotMigrated,

        /// <summary>
        /// The software token limit was reached before any token could be migrated.
        /// </summary>
        MaximumSoftwareCredentialsReached,

        /// <summary>
        /// The desktop token database could not be found or opened.
        /// </summary>
        DatabaseNotFound,

        /// <summary>
        /// An unexpected error stopped the migration.
        /// </summary>
        GeneralError,

        /// <summary>
        /// The database holds no tokens for this user.
        /// </summary>
        NoTokensFound,

        /// <summary>
        /// The database is password protected and no password was given.
        /// </summary>
        PasswordRequired,

        /// <summary>
        /// The given password does not open the database.
        /// </summary>
        PasswordIncorrect,

        /// <summary>
        /// No token seed could be decrypted.
        /// </summary>
        SeedDecryptionFailed,

        /// <summary>
        /// The user's session secret, which protects the seeds, could not be unprotected.
        /// </summary>
        SessionSecretDecryptionFailed,

        /// <summary>
        /// The database holds no profile for this user.
        /// </summary>
        NoUserProfilesFoundInDatabase,

        /// <summary>
        /// None of the tokens found can be migrated: all are already stored, expired or unsupported.
        /// </summary>
        NoApplicableCredentialsFound,

        SuccessWithSomeCredentialsMigrated,
        MaximumAllowedAmCredentialReached,
        MyFiles_AlreadyMigrated,
        DialogCredentialMaxReached,
        DefaultImportLocationReachedLimit,
        CredentialsMaxReached,
        DatabaseUnavailable,
        NotAccessible,
        ErrorDstDbNotAvailable,
        MigrationError,
        ErrorOccurred,
        ErrorGeneral,
        NoTokensToMigrate,
        ErrorNoHardTokenCredentials,
        NoCredentialsFound,
        IncorrectDatabasePassword,
        ErrorPasswordIncorrect,
        NoValidApplicationsFound,
        UnableToDecryptSeed,
        ErrorHardTokenDecrypt,
        DecryptErrorSeedMigration,
        NoTokenDisplayDataFoundInDatabase,
    }
}
