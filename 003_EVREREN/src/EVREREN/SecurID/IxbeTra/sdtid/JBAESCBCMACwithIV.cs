using System;
using EVREREN.SecurID.IxbeTra.exception;
using EVREREN.SecurID.Cryptography;

namespace EVREREN.SecurID.IxbeTra.sdtid
{
    internal class JBAESCBCMACwithIV : IDisposable
    {
        public const int AES_BLOCKBYTES = 16;
        private PinnedByteArray _abPreviousBlock;
        private PinnedByteArray _abBlock;
        private PinnedByteArray _abCryptoBlock;
        private int _iBytesLeft;
        private Aes _cryptoAesEcb;
        private bool _initialized = false;
        private PinnedByteArray _key = null;

        internal JBAESCBCMACwithIV()
        {
            int size = AES_BLOCKBYTES;

            _abPreviousBlock = new PinnedByteArray(new byte[size]);
            _abBlock = new PinnedByteArray(new byte[size]);
            _abCryptoBlock = new PinnedByteArray(new byte[size]);
        }

        public void Dispose()
        {
            this._abPreviousBlock?.Dispose();
            this._abPreviousBlock = null;

            this._abBlock?.Dispose();
            this._abBlock = null;

            this._abCryptoBlock?.Dispose();
            this._abCryptoBlock = null;

            this._key?.Dispose();
            this._key = null;
        }

        public void Init(PinnedByteArray key, PinnedByteArray iv)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (iv == null)
            {
                throw new ArgumentNullException("iv");
            }

            int ivlength = AES_BLOCKBYTES;
            if ((key.Value.Length != ivlength) || (iv.Value.Length != ivlength))
            {
                throw new IxbeTra.exception.InvalidParameterException();
            }

            _iBytesLeft = 0;

            Buffer.BlockCopy(iv.Value, 0, _abPreviousBlock.Value, 0, ivlength);
            _key = new PinnedByteArray(new byte[key.Value.Length]);
            Buffer.BlockCopy(key.Value, 0, _key.Value, 0, key.Value.Length);
            _cryptoAesEcb = new Aes(Aes.CipherMode.ECB);
            _initialized = true;
        }

        public void Update(PinnedByteArray abData, int iNumBytes)
        {
            if (abData == null)
            {
                throw new IxbeTra.exception.InvalidParameterException();
            }

            if ((!_initialized) | (iNumBytes < 0))
            {
                throw new IxbeTra.exception.CryptoException();
            }

            int dataoffset = 0;
            int remaining = iNumBytes + _iBytesLeft;
            int ABblocksize = AES_BLOCKBYTES;
            while (remaining > ABblocksize)
            {
                int bytestocopy = ABblocksize -_iBytesLeft;
                int charpos = _iBytesLeft;
                Memcpy(this._abBlock.Value, charpos, abData.Value, dataoffset, bytestocopy);
                XORBytes(this._abBlock.Value, this._abPreviousBlock.Value, ABblocksize);
                _abCryptoBlock?.Dispose();
                _abCryptoBlock = this._cryptoAesEcb.EncryptBlock(this._key, null, this._abBlock);
                Buffer.BlockCopy(this._abCryptoBlock.Value, 0, this._abBlock.Value, 0, ABblocksize);

                dataoffset += bytestocopy;
                _iBytesLeft = 0;

                remaining -= bytestocopy;
                Buffer.BlockCopy(this._abBlock.Value, 0, this._abPreviousBlock.Value, 0, ABblocksize);
            }
            if (remaining > 0)
            {
                Memcpy(this._abBlock.Value, 0, abData.Value, dataoffset, remaining);
                _iBytesLeft = remaining;
            }
        }

        public PinnedByteArray DoFinalize()
        {
            if (!_initialized)
            {
                throw new IxbeTra.exception.CryptoException();
            }
            
            int ABblocksize = AES_BLOCKBYTES;
            if (_iBytesLeft > 0)
            {
                for (int idx = this._iBytesLeft; idx < ABblocksize; idx++)
                {
                    this._abBlock.Value[idx] = (byte)0x00;
                }
                XORBytes(this._abBlock.Value, this._abPreviousBlock.Value, ABblocksize);
                _abCryptoBlock?.Dispose();
                _abCryptoBlock = this._cryptoAesEcb.EncryptBlock(this._key, null, this._abBlock);
                Buffer.BlockCopy(this._abCryptoBlock.Value, 0, this._abBlock.Value, 0, ABblocksize);
            }

            return this._abBlock;
        }

        public void Reset()
        {
            for (int idx = AES_BLOCKBYTES - 1; idx >= 0; idx--)
            {
                this._abPreviousBlock.Value[idx] = (byte)0x00;
                this._abBlock.Value[idx] = (byte)0x00;
                this._abCryptoBlock.Value[idx] = (byte)0x00;
            }
            this._iBytesLeft = 0;
        }

        private void XORBytes(byte[] dest, byte[] src, int len)
        {
            for (int idx = 0; idx < len; idx++)
            {
                dest[idx] ^= (byte)(src[idx] & 0xFF);
            }
        }

        private void Memcpy(byte[] dest, int destOffset, 
            byte[] src, int srcOffset, int len)
        {
            int destLen = dest.Length;
            int srcLen = src.Length;
            int maxDestLen = destLen - destOffset;
            int maxSrcLen = srcLen - srcOffset;
            int len2cpy = maxDestLen;

            if (len2cpy > maxSrcLen) len2cpy = maxSrcLen;
            if (len2cpy > len) len2cpy = len;
            if (len > maxSrcLen)
            {
                int lenToClear = len;
                if (lenToClear > maxDestLen) lenToClear = maxDestLen;
                for (int idx = 0; idx < lenToClear; idx++)
                {
                    dest[idx + destOffset] = 0x00;
                }
            }
            for (int idx = 0; idx < len2cpy; idx++)
            {
                dest[idx + destOffset] = src[idx + srcOffset];
            }
        }
    }
}
