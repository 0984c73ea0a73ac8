/*
 * Extension methods that copy a string into a read-only SecureString and back out into an ordinary
 * managed string.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PrivoDor.Core.Utilities
{
    public static class StringUtils
    {
        public static SecureString StringToSecureString(this string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }

            SecureString ss = new SecureString();

            foreach (var c in str)
            {
                ss.AppendChar(c);
            }

            // Sealing the copy makes any later AppendChar or other change throw.
            ss.MakeReadOnly();

            return ss;
        }

        public static String SecureStringToString(this SecureString secureString)
        {
            if (secureString == null)
            {
                throw new ArgumentNullException("secureString");
            }

            IntPtr ptr = IntPtr.Zero;

            try
            {
                // The text is copied into unmanaged memory first; the finally block zeroes and
                // frees that buffer, while the returned managed string keeps its own copy.
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
