/*
 * A token fixed to AES and time mode that refuses Compute with InvalidSecurIDTokenException until
 * both a seed and a DateTime have been set.
 */
using System;
using EVREREN.SecurID.IxbeTra.exception;

namespace EVREREN.SecurID.IxbeTra.tcgen
{
    internal class SecurIDToken : EVRERENToken
    {
        private bool _isSeedSet;
        private bool _isTimeSet;

        private bool IsValid => _isSeedSet && _isTimeSet;

        internal override DateTime DateTime
        {
            get { return base.DateTime; }
            set
            {
                base.DateTime = value;
                _isTimeSet = true;
            }
        }

        internal SecurIDToken()
        {
            Algorithm = ALG_AES;
            Mode = MODE_TIME;
        }

        public override void Dispose()
        {
            // Clearing both flags makes a disposed token refuse Compute until a new seed and time
            // are set.
            _isSeedSet = false;
            _isTimeSet = false;

            base.Dispose();
        }

        internal override string Compute(int offset)
        {
            if (!IsValid)
            {
                throw new InvalidSecurIDTokenException();
            }

            return base.Compute(offset);
        }

        internal override void SetSeed(byte[] seed)
        {
            base.SetSeed(seed);
            _isSeedSet = true;
        }
    }
}
