using System;
using EVREREN.SecurID.IxbeTra.exception;

namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// An OMAC operator class for generating and validating OMAC values.
/// </summary>
internal class OMAC : IDisposable
{
    private readonly Aes _aes;
    private PinnedByteArray _secretKey;

    private readonly int _blockSize;
    private PinnedByteArray _padding;
    private PinnedByteArray _tag;
    private int _t;

    private readonly int _mask;

    private int _state; // 0 = during Update, 1 = after Finish, -1 = uninitialized

    /// <summary>
    /// Initialize the OMAC with an AES key.
    /// </summary>
    /// <param name="aes">The AES instance.</param>
    /// <param name="secretKey">The AES key.</param>
    public OMAC(Aes aes, PinnedByteArray secretKey)
    {
        _aes = aes;
        // Ideally this would be set by the implementation of Aes
        _t = _blockSize = Aes.BlockSizeBytes;
        // The mask 0x87 is for 16-byte blocks and 0x1B for 8-byte blocks. These are the reduction
        // constants for doubling in GF(2^n).
        if (_blockSize is not 16 and not 8)
        {
            throw new CryptoException();
        }

        // The key is copied, so disposing this object wipes only its own copy and never the
        // caller's buffer.
        _secretKey = new PinnedByteArray(secretKey);
        _mask = _blockSize is 16 ? 0x87 : 0x1B;

        _padding = new PinnedByteArray(new byte[_blockSize]);
        _tag = new PinnedByteArray(new byte[_blockSize]);
        _state = -1;
    }

    public void Dispose()
    {
        _secretKey?.Dispose();
        _secretKey = null;
        _padding?.Dispose();
        _padding = null;
        _tag?.Dispose();
        _tag = null;
    }

    /// <summary>
    /// Initialize the OMAC process for a new hash value. Resets the amount of data input to zero bytes.
    /// </summary>
    public void Init()
    {
        SetArray(_padding.Value, 0x00);
        // The first subkey is AES(key, 0) doubled: a one-bit left shift, XORed with the mask when
        // the top bit carries out.
        var paddingTmp = _aes.EncryptBlock(_secretKey, null, _padding);
        _padding.Dispose();
        _padding = paddingTmp;
        int oneStart = _padding.Value[0] & 0x80;
        for (int i = 0; i < _blockSize - 1; i++)
        {
            _padding.Value[i] = (byte)((_padding.Value[i] << 1) | ((_padding.Value[i + 1] & 0xFF) >> 7));
        }
        _padding.Value[_blockSize - 1] = (byte)((_padding.Value[_blockSize - 1] << 1) ^ (oneStart != 0 ? _mask : 0x00));

        SetArray(_tag.Value, 0x00);
        _t = _blockSize;
        _state = 0; // during Update
    }

    /// <summary>
    /// Update the input
    /// </summary>
    /// <param name="messageChunk">Message bytes</param>
    public void Update(byte[] messageChunk)
    {
        if (_state != 0)
        {
            // finish has been called !?!
            throw new CryptoException();
        }

        // _t counts the free bytes left in the current tag block. The block is encrypted only when
        // more input arrives beyond it, so the last block, even if full, waits for Finish.
        int tagStart = _blockSize - _t;
        int chunkStart = 0;
        int chunkLen = messageChunk.Length;

        while (chunkLen > _t)
        {
            for (int i = 0; i < _t; i++)
            {
                _tag.Value[tagStart + i] ^= messageChunk[chunkStart + i];
            }
            var tmp = _aes.EncryptBlock(_secretKey, null, _tag);
            _tag.Dispose();
            _tag = tmp;
            chunkLen -= _t;
            chunkStart += _t;
            _t = _blockSize;
            tagStart = 0;
        }

        for (int i = 0; i < chunkLen; i++)
        {
            _tag.Value[tagStart + i] ^= messageChunk[chunkStart + i];
        }

        _t -= chunkLen;
    }

    /// <summary>
    /// Terminates and generates a 16 byte tag. Resets the amount of data input to zero bytes.
    /// </summary>
    public void Finish()
    {
        if (_state != 0)
        {
            throw new CryptoException();
        }

        // For a partial last block, the subkey is doubled a second time and a 0x80 marker byte is
        // appended. A full last block uses the first subkey unchanged.
        if (_t > 0)
        {
            int oneStart = _padding.Value[0] & 0x80;
            for (int i = 0; i < _blockSize - 1; i++)
            {
                _padding.Value[i] = (byte)((_padding.Value[i] << 1) | ((_padding.Value[i + 1] & 0xFF) >> 7));
            }

            _padding.Value[_blockSize - 1] = (byte)((_padding.Value[_blockSize - 1] << 1) ^ (oneStart != 0 ? _mask : 0x00));
            _tag.Value[_blockSize - _t] ^= (byte)0x80;
            _t = 0;
        }

        for (int i = 0; i < _blockSize; i++)
        {
            _tag.Value[i] ^= _padding.Value[i];
        }

        var tmp = _aes.EncryptBlock(_secretKey, null, _tag);
        _tag.Dispose();
        _tag = tmp;
        _state = 1;
    }

    /// <summary>
    /// Terminates and generates a 16 byte tag.
    /// </summary>
    /// <returns>The 16 byte big-endian tag.</returns>
    public PinnedByteArray GetTag()
    {
        // GetTag finishes the MAC implicitly if needed. Before Init has been called, it throws.
        if (_state == 0)
        {
            Finish();
        }
        else if (_state != 1)
        {
            throw new CryptoException();
        }

        // The caller receives a copy of the tag and owns its disposal.
        return new PinnedByteArray(_tag);
    }

    private void SetArray(byte[] arr, byte val)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = val;
        }
    }
}
