namespace PrivoDor.Core.Singleton_Instances
{
    /// <summary>
    /// Shared flag that is set while software credentials are being imported.
    /// </summary>
    public sealed class SingletonSoftwareCredentialsImportIsInProgress
    {
        public static SingletonSoftwareCredentialsImportIsInProgress Instance { get; private set; }

        public bool IsSingletonSoftwareCredentialsImportIsInProgress { get; set; }

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SingletonSoftwareCredentialsImportIsInProgress()
        {
            Instance = new SingletonSoftwareCredentialsImportIsInProgress();
        }

        // Private constructor to prevent instance creation
        private SingletonSoftwareCredentialsImportIsInProgress()
        {
        }
    }
}
