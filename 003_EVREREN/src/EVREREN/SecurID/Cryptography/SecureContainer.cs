namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// Holds a secret (PIN, password, seed or HMAC key) in its own pinned copy, so the caller may
/// dispose the array it was made from. Every read hands out a fresh pinned copy that the reader
/// disposes.
/// </summary>
internal class SecureContainer
{
    private readonly PinnedByteArray _data;

    /// <summary>
    /// Copies the given bytes into the container.
    /// </summary>
    /// <param name="data">the secret to hold</param>
    public SecureContainer(PinnedByteArray data)
    {
        _data = new PinnedByteArray(data);
    }

    /// <summary>
    /// Number of bytes held.
    /// </summary>
    public int Length => _data.Value.Length;

    /// <summary>
    /// Returns a fresh pinned copy of the secret; the caller disposes it.
    /// </summary>
    public PinnedByteArray GetData()
    {
        return new PinnedByteArray(_data);
    }

    /// <summary>
    /// Wipes and unpins the held copy once the container is no longer reachable.
    /// </summary>
    ~SecureContainer()
    {
        _data?.Dispose();
    }
}
