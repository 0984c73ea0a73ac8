using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace EVREREN.SecurID.Cryptography;

/// <summary>
/// An AES-CTR encryption class.
/// </summary>
internal class AesCtr
{
    /// <summary>
    /// The AES key size in bits.
    /// </summary>
    internal const int KeySize = 128;

    /// <summary>
    /// The AES key size in bytes.
    /// </summary>
    internal const int KeySizeBytes = KeySize / 8;

    /// <summary>
    /// The size of the AES block size in bits.
    /// </summary>
    internal const int BlockSize = 128;

    /// <summary>
    /// The size of the AES block size in bytes.
    /// </summary>
    internal const int BlockSizeBytes = BlockSize / 8;

    /// <summary>
    /// Aes-CTR encryption of specified data using a 128-bit key.
    /// 
    /// The CTR Mode targets working with arbitrary length of data bytes.
    /// To account for that in this implementation, a Queue is used for persisting unused bytes generated
    /// by generating AES single blocks in ECB mode over the byteCounter input.
    /// 
    /// According to the CTR Mode standard the final block generated should be sized 16 bytes so that's
    /// why the Queue is used for keeping track between the single block (16 bytes) and the arbitrary data
    /// sized bytes.
    /// </summary>
    /// 
    /// <param name="keyBytes">128-bit key to use when encrypting the data.</param>
    /// <param name="counterBytes">128-bit data to used as the byte counter.</param>
    /// <param name="dataBytes">Data to be encrypted.</param>
    /// <returns>Encrypted data.</returns>
    public PinnedByteArray Encrypt(PinnedByteArray keyBytes, PinnedByteArray counterBytes, PinnedByteArray dataBytes)
    {
        if (keyBytes == null)
        {
            throw new ArgumentNullException(nameof(keyBytes));
        }
        if (keyBytes.Value.Length != KeySizeBytes)
        {
            throw new ArgumentException($"Argument length must be {KeySizeBytes}", nameof(keyBytes));
        }

        if (counterBytes == null)
        {
            throw new ArgumentNullException(nameof(counterBytes));
        }
        if (counterBytes.Value.Length != BlockSizeBytes)
        {
            throw new ArgumentException($"Argument length must be {BlockSizeBytes}", nameof(counterBytes));
        }

        if (dataBytes == null)
        {
            throw new ArgumentNullException(nameof(dataBytes));
        }

        // The key and counter lengths must each be 16 bytes; the data may be of any length, and
        // one keystream block is produced for every 16 data bytes or part of them.
        using var aes = System.Security.Cryptography.Aes.Create();
        // Need to specify ECB mode in order to get a single block. ECB mode is
        // not secure for anything other than a single block.
        aes.Mode = System.Security.Cryptography.CipherMode.ECB;
        aes.Padding = PaddingMode.None;
        var iv = new byte[KeySizeBytes];
        using (var encryptor = aes.CreateEncryptor(keyBytes.Value, iv))
        {
            // Copy the contents of the counter block before updating.
            // If we update the counter block passed to us, it puts in-process key + iv pairs at
            // risk if the caller reuses the counter block.
            var counterByteArray = (byte[])counterBytes.Value.Clone();
            var unusedBytes = new Queue<byte>();
            var cipherByteArray = new PinnedByteArray(new byte[dataBytes.Value.Length]);
            try
            {
                // Keystream bytes are drawn from the queue one at a time, and a new block is
                // generated only when the queue is empty. For example, 20 data bytes would use two
                // blocks and leave 12 bytes unused.
                for (var i = 0; i < dataBytes.Value.Length; i++)
                {
                    var byteToEncrypt = dataBytes.Value[i];

                    if (unusedBytes.Count == 0)
                    {
                        var tBytes = new byte[BlockSizeBytes];

                        encryptor.TransformBlock(counterByteArray, 0, counterByteArray.Length, tBytes, 0);
                        // The counter is incremented as a 128-bit big-endian number, with the
                        // carry moving leftward. For example, ...00 FF becomes ...01 00. An all-FF
                        // counter wraps to all zeros.
                        for (var j = counterByteArray.Length - 1; j >= 0; j--)
                        {
                            if (++counterByteArray[j] != 0)
                            {
                                break;
                            }
                        }

                        foreach (var t in tBytes)
                        {
                            unusedBytes.Enqueue(t);
                        }
                    }

                    var tByte = unusedBytes.Dequeue();
                    cipherByteArray.Value[i] = (byte)((byte)byteToEncrypt ^ tByte);
                }

                return cipherByteArray;
            }
            catch (Exception)
            {
                cipherByteArray?.Dispose();
                throw;
            }
        }
    }
}
