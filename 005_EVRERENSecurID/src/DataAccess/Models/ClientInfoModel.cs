/*
 * Holds one device record of name, OS type and locale, plus app, SDK and migrated-from versions
 * kept as strings.
 */
namespace EVREREN.SecurID.DataAccess.Models
{
    class ClientInfoModel
    {
        public int Id { get; set; }
        public string DeviceName { get; set; }
        public string DeviceOsType { get; set; }
        public string DeviceLocale { get; set; }

        public string SerializedAppVersion { get; set; }
        public string SerializedSdkVersion { get; set; }

        public string SerializedDataMigratedFromVersion { get; set; }
    }
}
