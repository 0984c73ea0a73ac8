namespace EVREREN.SecurID.DataAccess.Legacy.DesktopToken
{
    /// <summary>
    /// Outcome of MigrateDesktopSoftwareTokens. Each outcome has one value; the app's views name
    /// several outcomes differently, so those names are kept as aliases of the same value.
    /// </summary>
    public enum DesktopSoftwareTokenMigrationStatus
    {
        /// <summary>
        /// Every token found for this user was migrated.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Some tokens were migrated and others were not (limit reached, seed or metadata rejected).
        /// </summary>
        SomeTokensNotMigrated = 1,
        SuccessWithSomeCredentialsMigrated = SomeTokensNotMigrated,
        MaximumXFAAndSoftwareCredentialsReached = SomeTokensNotMigrated,
        MaximumAllowedAmCredentialReached = SomeTokensNotMigrated,

        /// <summary>
        /// The software token limit was reached before any token could be migrated.
        /// </summary>
        MaximumSoftwareCredentialsReached = 2,
        MyFiles_AlreadyMigrated = MaximumSoftwareCredentialsReached,
        DialogCredentialMaxReached = MaximumSoftwareCredentialsReached,
        DefaultImportLocationReachedLimit = MaximumSoftwareCredentialsReached,

        /// <summary>
        /// The desktop token database could not be found or opened.
        /// </summary>
        DatabaseNotFound = 3,
        DatabaseUnavailable = DatabaseNotFound,
        NotAccessible = DatabaseNotFound,
        ErrorDstDbNotAvailable = DatabaseNotFound,

        /// <summary>
        /// An unexpected error stopped the migration.
        /// </summary>
        GeneralError = 4,
        MigrationError = GeneralError,
        ErrorOccurred = GeneralError,
        ErrorGeneral = GeneralError,

        /// <summary>
        /// The database holds no tokens for this user.
        /// </summary>
        NoTokensFound = 5,
        NoTokensToMigrate = NoTokensFound,
        ErrorNoHardTokenCredentials = NoTokensFound,
        NoCredentialsFound = NoTokensFound,

        /// <summary>
        /// The database is password protected and no password was given.
        /// </summary>
        PasswordRequired = 6,

        /// <summary>
        /// The given password does not open the database.
        /// </summary>
        PasswordIncorrect = 7,
        IncorrectDatabasePassword = PasswordIncorrect,
        ErrorPasswordIncorrect = PasswordIncorrect,
        NoValidApplicationsFound = PasswordIncorrect,

        /// <summary>
        /// No token seed could be decrypted.
        /// </summary>
        SeedDecryptionFailed = 8,
        UnableToDecryptSeed = SeedDecryptionFailed,
        ErrorHardTokenDecrypt = SeedDecryptionFailed,
        DecryptErrorSeedMigration = SeedDecryptionFailed,

        /// <summary>
        /// The user's session secret, which protects the seeds, could not be unprotected.
        /// </summary>
        SessionSecretDecryptionFailed = 9,

        /// <summary>
        /// The database holds no profile for this user.
        /// </summary>
        NoUserProfilesFoundInDatabase = 10,

        /// <summary>
        /// None of the tokens found can be migrated: all are already stored, expired or unsupported.
        /// </summary>
        NoApplicableCredentialsFound = 11,
        NoTokenDisplayDataFoundInDatabase = NoApplicableCredentialsFound,

        /// <summary>
        /// A name the app uses beside DialogCredentialMaxReached in the same switch, so it cannot
        /// share that value; the migration never returns it.
        /// </summary>
        CredentialsMaxReached = 12,
    }
}
