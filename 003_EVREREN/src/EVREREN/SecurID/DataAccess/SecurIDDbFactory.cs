/*
 * Supplies the database object used by data access code. It fixes the database file path once per
 * process, then opens, initializes and caches the database on first request. Before returning the
 * database it makes sure a client info record exists.
 */
namespace EVREREN.SecurID.DataAccess
{
    using System;
    using System.Globalization;
    using System.IO;
    using Windows.Storage;
    using CloudServices;
    using global::EVREREN.SecurID.Logging;
    using global::EVREREN.SecurID.Utils;
    using Newtonsoft.Json;
    

    /// <summary>
    /// Provides database objects (singletons).
    /// </summary>
    internal class SecurIDDbFactory : LoggableObject, ISecurIDDbFactory
    {
        #region Properties

        /// <summary>
        /// Instance field, so the cache is shared only by calls on this factory object; another
        /// factory opens its own SecurIDDb over the same path.
        /// </summary>
        private ISecurIDDb _securIDDb;        // Backing store for SecurIDDb instance.
        private static string _dbPath;


        /// <summary>
        /// Resolved on first read and kept for the process because the backing field is static;
        /// packaged store runs use the app's local data folder, and other runs use the working
        /// directory that is current at that first read.
        /// </summary>
        internal static string DBPath
        {
            get
            {
                if (_dbPath == null)
                {
                    if (DesktopBridgeHelper.IsRunningAsStoreApp())
                    {
                        _dbPath = Path.Combine(ApplicationData.Current.LocalFolder.Path, "IxbeTra.sqlite");
                    }
                    else
                    {
                        _dbPath = Path.Combine(Directory.GetCurrentDirectory(), "IxbeTra.sqlite");
                    }
                }

                return _dbPath;
            }
        }

        #endregion Properties


        #region Constructor

        /// <summary>
        /// Constructor for an object that provides retrieval for database objects (ex. singleton's through a call to
        /// GetSecurIDDBInstance()).
        /// </summary>
        /// <param name="loggerFactory">Factory for the application to provide logging</param>
        public SecurIDDbFactory(ILoggerFactory loggerFactory) : base(loggerFactory) { }

        #endregion Constructor


        #region Public Methods

        /// <summary>
        /// Returns the singleton instance of the SecurIDDb object.
        /// </summary>
        /// <returns>SecurIDDb singleton instance.</returns>
        public ISecurIDDb GetSecurIDDbInstance()
        {
            using (var ctx = new LogContext(Logger, typeof(SecurIDDbFactory), nameof(GetSecurIDDbInstance)))
            {
                if (_securIDDb == null)
                {
                    // The field is set only after Initialize returns, so if Initialize throws it
                    // stays null and the next call retries.
                    var securIDDb = new SecurIDDb(DBPath);
                    securIDDb.Initialize();

                    _securIDDb = securIDDb;
                }

                // Checked on every call, not just the first, so a client info record missing from
                // the database is rebuilt on the next request.
                var clientInfoModel = _securIDDb.GetClientInfo();
                if (clientInfoModel == null)
                {
                    var systemInfo = new SystemInfo();

                    Windows.ApplicationModel.PackageVersion packageVersion = new Windows.ApplicationModel.PackageVersion();

                    try
                    {
                        // Package identity can be unavailable when the process is not packaged;
                        // the error is logged and the default PackageVersion is kept, so the
                        // recorded app version becomes 0.0.0.
                        packageVersion = Windows.ApplicationModel.Package.Current.Id.Version;
                    }
                    catch (Exception ex)
                    {
                        ctx.LogError($"Exception was caught: {ex}");
                    }
                    var appVersion = new global::EVREREN.SecurID.Version(packageVersion.Major, packageVersion.Minor, packageVersion.Build);
                    var sdkVersion = MfaSecurID.Version;

                    clientInfoModel = new DataAccess.Models.ClientInfoModel
                    {
                        DeviceName = systemInfo.DeviceName,
                        DeviceOsType = systemInfo.OperatingSystemType,
                        DeviceLocale = CultureInfo.CurrentCulture.Name,
                        SerializedAppVersion = JsonConvert.SerializeObject(appVersion),
                        SerializedSdkVersion = JsonConvert.SerializeObject(sdkVersion)
                    };

                    _securIDDb.SetClientInfo(clientInfoModel);
                }

                return _securIDDb;
            }
        }

        #endregion Public Methods
    }
}
