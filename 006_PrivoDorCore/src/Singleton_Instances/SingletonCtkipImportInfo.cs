namespace PrivoDor.Core.Singleton_Instances
{
    /// <summary>
    /// Remembers whether the CTKIP scheme was added by the app, so the URL without that prefix can
    /// be recovered later.
    /// </summary>
    public sealed class SingletonCtkipImportInfo
    {
        public static SingletonCtkipImportInfo Instance { get; private set; }

        public bool IsSchemaProgrammaticallyAppended { get; set; }

        public bool IsHttpSecureProtocolRequestCompleted { get; set; }

        public string UrlValueWithoutSchemaPrefixed { get; set; } = string.Empty;

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SingletonCtkipImportInfo()
        {
            Instance = new SingletonCtkipImportInfo();
        }

        // Private constructor to prevent instance creation
        private SingletonCtkipImportInfo()
        {
        }
    }
}
