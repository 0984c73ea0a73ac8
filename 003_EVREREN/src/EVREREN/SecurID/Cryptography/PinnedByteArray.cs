using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// Encapsulates a byte array that is pinned to a location in memory so that it cannot be moved.
/// </summary>
internal class PinnedByteArray : IDisposable
{
    private GCHandle? _handle;

    /// <summary>
    /// Byte array value.
    /// </summary>
    public byte[] Value { get; private set; }

    /// <summary>
    /// Constructor for the <see cref="PinnedByteArray"/> class that pins a byte array existing in memory.
    /// </summary>
    /// <param name="byteArray">byte array value</param>
    public PinnedByteArray(byte[] byteArray)
    {
        Value = byteArray ?? throw new ArgumentNullException(nameof(byteArray));
        // Pinning keeps the GC from moving the array and leaving stale copies of the secret
        // elsewhere in memory.
        _handle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
    }

    /// <summary>
    /// Constructor for the <see cref="PinnedByteArray"/> class that copies values from another <see cref="PinnedByteArray"/>
    /// </summary>
    /// <param name="pinnedByteArray">existing PinnedByteArray object</param>
    public PinnedByteArray(PinnedByteArray pinnedByteArray)
    {
        if (pinnedByteArray == null)
        {
            throw new ArgumentNullException(nameof(pinnedByteArray));
        }

        if (pinnedByteArray.Value == null)
        {
            throw new ArgumentException("Value must not be null", nameof(pinnedByteArray));
        }

        Value = new byte[pinnedByteArray.Value.Length];
        _handle = GCHandle.Alloc(Value, GCHandleType.Pinned);
        Array.Copy(pinnedByteArray.Value, Value, Value.Length);
    }

    /// <summary>
    /// Clears the pinned byte array and unpins the underlying byte array.
    /// </summary>
    public void Dispose()
    {
        // Only a still-pinned array is wiped. After Unpin, Dispose does nothing, and the unpinned
        // bytes become the caller's responsibility.
        if (_handle.HasValue)
        {
            CryptographicOperations.ZeroMemory(Value);
            Unpin();
        }
    }

    /// <summary>
    /// Unpins the underlying byte array.
    /// </summary>
    /// <returns>byte array value</returns>
    public byte[] Unpin()
    {
        // A second call returns null, because Value is cleared at the same time as the handle is
        // freed.
        if (!_handle.HasValue)
        {
            return null;
        }
        _handle.Value.Free();
        _handle = null;
        var value = Value;
        Value = null;
        return value;
    }
}
