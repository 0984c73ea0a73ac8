/*
 * Bindable storage model for app-wide settings: EULA acceptance and version, device details, the
 * analytics choice, the push channel and its expiry, a toast id counter, a protected PIN hash with
 * a bad-PIN count, the app version as text and the locale. Each setter uses Prism's SetProperty,
 * so PropertyChanged fires only when a value actually changes and bound views refresh only then.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Prism.Mvvm;

namespace Thor.Storage.Models
{
    public class UserSettingsModel : BindableBase
    {
        private int _userSettingsModelId;
        public int UserSettingsModelId { get { return _userSettingsModelId; } set { SetProperty(ref _userSettingsModelId, value); } }

        private bool _eulaAccepted;
        public bool EulaAccepted { get { return _eulaAccepted; } set { SetProperty(ref _eulaAccepted, value); } }

        private int _eulaVerson;
        public int EulaVersion { get { return _eulaVerson; } set { SetProperty(ref _eulaVerson, value); } }

        private string _deviceName;
        public string DeviceName { get { return _deviceName; } set { SetProperty(ref _deviceName, value); } }

        private string _deviceOsType;
        public string DeviceOsType { get { return _deviceOsType; } set { SetProperty(ref _deviceOsType, value); } }

        /// <summary>
        /// Nullable, so the default is null rather than false, and the three states stay distinct.
        /// </summary>
        private bool? _analyticsOptedOut;
        public bool? AnalyticsOptedOut { get { return _analyticsOptedOut; } set { SetProperty(ref _analyticsOptedOut, value); } }

        private string _pushNotificationChannelUri;
        public string PushNotificationChannelUri { get { return _pushNotificationChannelUri; } set { SetProperty(ref _pushNotificationChannelUri, value); } }

        private DateTimeOffset _pushNotificationChannelUriExpirationTime;
        /// <summary>
        /// Defaults to default(DateTimeOffset), its minimum value, until one is assigned.
        /// </summary>
        public DateTimeOffset PushNotificationChannelUriExpirationTime { get { return _pushNotificationChannelUriExpirationTime; } set { SetProperty(ref _pushNotificationChannelUriExpirationTime, value); } }

        private uint _nextToastNotificationId;
        /// <summary>
        /// Unsigned, so it never holds a negative value; it defaults to 0.
        /// </summary>
        public uint NextToastNotificationId { get { return _nextToastNotificationId; } set { SetProperty(ref _nextToastNotificationId, value); } }

        private byte[] _protectedPinHash;
        /// <summary>
        /// SetProperty compares arrays by reference, so changing bytes inside the same array raises
        /// no change; assign a new array to notify.
        /// </summary>
        public byte[] ProtectedPinHash { get { return _protectedPinHash; } set { SetProperty(ref _protectedPinHash, value); } }
        private int _badPinCount;
        public int BadPinCount { get { return _badPinCount; } set { SetProperty(ref _badPinCount, value); } }

        private string _serializedAppVersion;
        /// <summary>
        /// Kept as a plain string rather than a structured version.
        /// </summary>
        public string SerializedAppVersion { get { return _serializedAppVersion; } set { SetProperty(ref _serializedAppVersion, value); } }

        private string _deviceLocale;
        public string DeviceLocale { get { return _deviceLocale; } set { SetProperty(ref _deviceLocale, value); } }
    }
}
