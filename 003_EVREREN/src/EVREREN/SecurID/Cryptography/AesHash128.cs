/*
 * Computes a 16-byte digest by chaining single-block AES encryptions, where each input block is
 * used as the key to encrypt the running value, and the result is XORed back into that value. Hash
 * pads the input with its bit length and hashes it once. It then appends that first digest and
 * hashes the whole again. InternalHash does the chaining for both passes.
 */
using System;
using System.Linq;

namespace EVREREN.SecurID.Cryptography;

internal class AesHash128
{
    private const int DIGEST_LENGTH_BYTES = 16;

    private readonly Aes _aes;

    public AesHash128()
    {
        _aes = new Aes(Aes.CipherMode.CBC);
    }

    public PinnedByteArray Hash(byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }
        if (data.Length == 0)
        {
            throw new ArgumentException("Argument cannot be empty", nameof(data));
        }

        // The bit count is written big-endian into the last bytes of a 16-byte block; for 20 bytes
        // of data, dBits is 160 and only counter[15] is set, to 0xA0.
        int dBits = data.Length * 8;
        byte[] counter = new byte[DIGEST_LENGTH_BYTES];

        int pos = (DIGEST_LENGTH_BYTES - 1);
        for (; dBits > 0; dBits >>= 8)
        {
            counter[pos--] = (byte)(dBits & 0xFF);
        }

        int remainingBytes = data.Length;

        int bytesToPad;
        int remTemp = remainingBytes % DIGEST_LENGTH_BYTES;
        int numWholeBlocks = (remainingBytes - remTemp) / DIGEST_LENGTH_BYTES;

        // Every branch yields an even number of 16-byte blocks, enough for the data, zero fill and
        // a final block holding the length: 20 bytes (one whole block, 4 left over) gives 64, 16
        // bytes gives 32, 32 bytes gives 64.
        if (remTemp > 0)
        {
            if (numWholeBlocks % 2 == 1)
            {
                bytesToPad = (numWholeBlocks * DIGEST_LENGTH_BYTES) + (DIGEST_LENGTH_BYTES) + (DIGEST_LENGTH_BYTES) + (DIGEST_LENGTH_BYTES);
            }
            else
            {
                bytesToPad = (numWholeBlocks * DIGEST_LENGTH_BYTES) + (DIGEST_LENGTH_BYTES) + (DIGEST_LENGTH_BYTES);
            }
        }
        else
        {
            if (numWholeBlocks % 2 == 1)
            {
                bytesToPad = (numWholeBlocks * DIGEST_LENGTH_BYTES) + (DIGEST_LENGTH_BYTES);
            }
            else
            {
                bytesToPad = (numWholeBlocks * DIGEST_LENGTH_BYTES) + (DIGEST_LENGTH_BYTES) + (DIGEST_LENGTH_BYTES);
            }
        }

        using var full = new PinnedByteArray(new byte[bytesToPad]);
        Buffer.BlockCopy(data, 0, full.Value, 0, remainingBytes);
        remainingBytes = bytesToPad;
        Buffer.BlockCopy(counter, 0, full.Value, remainingBytes - DIGEST_LENGTH_BYTES, DIGEST_LENGTH_BYTES);

        // The second pass hashes the padded input followed by the first digest; the intermediate
        // digest is zeroed on disposal, while the caller owns and must dispose the returned one.
        using var i = InternalHash(full);
        using var full2 = new PinnedByteArray(new byte[remainingBytes + DIGEST_LENGTH_BYTES]);
        Buffer.BlockCopy(full.Value, 0, full2.Value, 0, remainingBytes);
        Buffer.BlockCopy(i.Value, 0, full2.Value, remainingBytes, DIGEST_LENGTH_BYTES);
        return InternalHash(full2);
    }

    private PinnedByteArray InternalHash(PinnedByteArray dataToHash)
    {
        // The running value starts as all 0xFF bytes, and each 16-byte block b replaces it with t
        // XOR AES_b(t); the input length must be a multiple of 16, which Hash always provides.
        var t = new PinnedByteArray(Enumerable.Repeat((byte)0xff, DIGEST_LENGTH_BYTES).ToArray());

        try
        {
            for (int i = 0; i < dataToHash.Value.Length;)
            {
                using var b = new PinnedByteArray(new byte[DIGEST_LENGTH_BYTES]);
                Buffer.BlockCopy(dataToHash.Value, i, b.Value, 0, DIGEST_LENGTH_BYTES);
                // The block is the key and t the plaintext; with a null IV the CBC instance uses a
                // zero IV, so one block encrypts exactly as in ECB.
                using var encryptedData = _aes.EncryptBlock(b, null, t);

                for (int j = 0; j < DIGEST_LENGTH_BYTES; j++)
                {
                    t.Value[j] ^= encryptedData.Value[j];
                }
                i += DIGEST_LENGTH_BYTES;
            }

            return t;
        }
        catch (Exception)
        {
            t?.Dispose();
            throw;
        }
    }
}
