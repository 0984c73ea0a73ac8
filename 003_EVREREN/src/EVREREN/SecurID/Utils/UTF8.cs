using System;
using System.Runtime.InteropServices;

namespace EVREREN.SecurID.Utils
{
    /// <summary>
    /// The disposing part of <see cref="UTF8"/>.
    /// </summary>
    public partial class UTF8
    {
        /// <summary>
        /// Zeroes and frees the UTF8 bytes. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.UTF8Bytes != IntPtr.Zero)
            {
                SecureZeroMemory(this.UTF8Bytes, this.UTF8Length + 1);
                Marshal.FreeHGlobal(this.UTF8Bytes);
                this.UTF8Bytes = IntPtr.Zero;
            }
        }
    }
}
