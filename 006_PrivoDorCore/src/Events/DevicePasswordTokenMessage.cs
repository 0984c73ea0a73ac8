using EVREREN.SecurID;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;
using System.Security;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Carries the token of the device password just entered, so the operation that waited for it can go on.
    /// </summary>
    public class DevicePasswordTokenMessage : MvxMessage
    {
        public DevicePasswordTokenMessage(object sender, OtpAuthPasswordProtectionToken otpAuthPasswordProtectionToken, SecureString uniqueIdOfToken, DevicePasswordConfigState devicePasswordConfigState, List<string> sdtidFileNames, bool isDstMigration = false, bool isUserSidBasedCtkipImport = false, string ctkipUrl = null) : base(sender)
        {
            OtpAuthPasswordProtectionToken = otpAuthPasswordProtectionToken;
            UniqueIdOfToken = uniqueIdOfToken;
            DevicePasswordConfigState = devicePasswordConfigState;
            SdtidFileNames = sdtidFileNames;
            IsDstMigration = isDstMigration;
            IsUserSidBasedCtkipImport = isUserSidBasedCtkipImport;
            CtkipURL = ctkipUrl;
        }

        public OtpAuthPasswordProtectionToken OtpAuthPasswordProtectionToken { get; private set; }
        public SecureString UniqueIdOfToken { get; private set; }
        public DevicePasswordConfigState DevicePasswordConfigState { get; private set; }
        public List<string> SdtidFileNames { get; private set; }
        public bool IsDstMigration { get; private set; }
        public bool IsUserSidBasedCtkipImport { get; private set; }
        public string CtkipURL { get; private set; }
    }
}
