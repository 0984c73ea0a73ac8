// Stand-in for the Fido2Net package (a wrapper of the native libfido2, not served here): only the
// members PrivoDor calls. A security key is a device: this stand-in finds no device, so the device
// list is empty and opening a path fails the way libfido2 does for a path it cannot open.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Fido2Net
{
    /// <summary>
    /// CTAP status codes (positive numbers); PrivoDor only casts error codes to it.
    /// </summary>
    public enum CtapStatus
    {
    }

    /// <summary>
    /// libfido2 status codes (FIDO_ERR_*); negative numbers.
    /// </summary>
    public enum FidoStatus
    {
        InvalidArgument = -7,
        Internal = -9
    }

    /// <summary>
    /// CTAPHID capability flags of a device; PrivoDor only casts them to a byte.
    /// </summary>
    [Flags]
    public enum FidoCapabilities : byte
    {
    }

    public class CtapException : Exception
    {
        public CtapStatus Code { get; }

        public CtapException(CtapStatus code) : base(code.ToString())
        {
            Code = code;
        }
    }

    public class FidoException : Exception
    {
        public FidoStatus Code { get; }

        public FidoException(FidoStatus code) : base(code.ToString())
        {
            Code = code;
        }
    }

    public class FidoDeviceInfo
    {
        public string Path { get; internal set; }
        public short Product { get; internal set; }
        public short Vendor { get; internal set; }
        public string Manufacturer { get; internal set; }
        public string ProductString { get; internal set; }
    }

    /// <summary>
    /// The FIDO devices present, at most capacity of them. No device is present here.
    /// </summary>
    public class FidoDeviceInfoList : IEnumerable<FidoDeviceInfo>, IDisposable
    {
        private readonly List<FidoDeviceInfo> _devices;

        public FidoDeviceInfoList(int capacity)
        {
            _devices = new List<FidoDeviceInfo>(capacity);
        }

        public IEnumerator<FidoDeviceInfo> GetEnumerator() => _devices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            _devices.Clear();
        }
    }

    public class FidoCborInfo : IDisposable
    {
        public string[] Versions { get; } = Array.Empty<string>();
        public string[] Extensions { get; } = Array.Empty<string>();
        public Guid AaGuid { get; }
        public ReadOnlySpan<byte> PinProtocols => ReadOnlySpan<byte>.Empty;

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One FIDO device. Open fails, because no device is present; every other member needs an
    /// open device and fails as libfido2 does on a device that is not open.
    /// </summary>
    public class FidoDevice : IDisposable
    {
        public bool IsFido2 => NotOpen<bool>();
        public bool SupportsPin => NotOpen<bool>();
        public Version Version => NotOpen<Version>();
        public FidoCapabilities Flags => NotOpen<FidoCapabilities>();
        public int RetryCount => NotOpen<int>();

        public void Open(string path)
        {
            if (path == null)
            {
                throw new FidoException(FidoStatus.InvalidArgument);
            }
            // libfido2 reports a path it cannot open as an internal error.
            throw new FidoException(FidoStatus.Internal);
        }

        public FidoCborInfo GetCborInfo() => NotOpen<FidoCborInfo>();

        public void SetPin(string oldPin, string pin) => NotOpen<bool>();

        public void Reset() => NotOpen<bool>();

        public void Dispose()
        {
        }

        private static T NotOpen<T>() => throw new FidoException(FidoStatus.InvalidArgument);
    }
}
