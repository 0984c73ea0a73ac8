using System;
using System.Collections.Generic;
using EVREREN.SecurID.Hardware;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Represents a base class for all hardware-based authenticators.
    /// </summary>
    public abstract class HwAuthenticator : Authenticator
    {
        private AuthDeviceProperties _authDeviceProperties;

        /// <summary>
        /// Gets the associated <c>IAuthDevice</c> instance.
        /// </summary>
        public IAuthDevice AuthDevice { get; }

        /// <summary>
        /// Gets a value indicating whether the hardware can be accessed.
        /// </summary>
        public bool CanAccessHardware => AuthDevice.CanAccessHardware;

        /// <summary>
        /// Gets a value indicating whether the device is manufactured by Yubico.
        /// </summary>
        public bool IsYubicoDevice => AuthDevice.AuthDeviceInfo.IsYubicoDevice;

        /// <summary>
        /// The value is loaded on first use without a lock. A null result is not cached, so the
        /// device is queried again on each access until it returns a value.
        /// </summary>
        private AuthDeviceProperties AuthDeviceProperties
        {
            get
            {
                if (_authDeviceProperties == null)
                {
                    _authDeviceProperties = AuthDevice.GetAuthDeviceProperties();
                }
                return _authDeviceProperties;
            }
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        internal override int Id => 0;

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        public override string UniqueId => AuthDevice.AuthDeviceInfo.DevicePath;

        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        public override string FriendlyName => AuthDeviceProperties?.ProductName;

        /// <summary>
        /// Gets the HID GUID.
        /// </summary>
        public Guid HidGuid => AuthDeviceProperties?.HidGuid ?? Guid.Empty;

        /// <summary>
        /// Gets a value indicating whether the authenticator is a fake device.
        /// </summary>
        public bool IsFakeDevice => AuthDeviceProperties?.IsFakeDevice ?? false;

        /// <summary>
        /// Gets the HID usage page.
        /// </summary>
        public ushort UsagePage => AuthDeviceProperties?.UsagePage ?? 0;

        /// <summary>
        /// Gets the HID usage identifier.
        /// </summary>
        public ushort UsageId => AuthDeviceProperties?.UsageId ?? 0;

        /// <summary>
        /// Gets the HID product identifier.
        /// </summary>
        public short ProductId => AuthDeviceProperties?.ProductId ?? 0;

        /// <summary>
        /// Gets the HID vendor identifier.
        /// </summary>
        public short VendorId => AuthDeviceProperties?.VendorId ?? 0;

        /// <summary>
        /// Gets the HID product name.
        /// </summary>
        public string ProductName => AuthDeviceProperties?.ProductName;

        /// <summary>
        /// Gets the HID manufacturer.
        /// </summary>
        public string Manufacturer => AuthDeviceProperties?.Manufacturer;

        /// <summary>
        /// Gets the HID product serial number.
        /// </summary>
        public string SerialNumber => AuthDeviceProperties?.SerialNumber;

        /// <summary>
        /// Gets the HID product version.
        /// </summary>
        public string Version => AuthDeviceProperties?.Version;

        /// <summary>
        /// Gets the HwAuthMethods available on the current hardware.
        /// </summary>
        protected List<HwAuthMethod> HwAuthMethods { get; } = new List<HwAuthMethod>();

        internal HwAuthenticator(ILoggerFactory loggerFactory, IAuthDevice authDevice) : base(loggerFactory)
        {
            using var logContext = new LogContext(Logger, GetType());

            // AuthDevice must be set before any member reads CanAccessHardware, which derived
            // constructors check immediately.
            AuthDevice = authDevice ?? throw new ArgumentNullException(nameof(authDevice));
        }

        /// <summary>
        /// Gets all of the authentication methods that are available on the current device.
        /// </summary>
        /// <returns>An array of authentication methods.</returns>
        public override AuthMethod[] GetAuthMethods()
        {
            AuthMethod[] authMethods;
            using (var logContext = new LogContext(Logger, GetType()))
            {
                {
                    authMethods = HwAuthMethods.ToArray();
                }
            }

            return authMethods;
        }
    }
}
