// Stand-in for the platform's secure string helpers (TypesCommon.Models.Generic), which can't be had.
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace TypesCommon.Models.Generic
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Hands func the UTF-8 bytes of the secure string and clears them afterwards.
        /// </summary>
        public static T Process<T>(this SecureString secureString, Func<byte[], T> func)
        {
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            var chars = new char[secureString.Length];
            byte[] bytes = null;
            try
            {
                Marshal.Copy(pointer, chars, 0, chars.Length);
                bytes = Encoding.UTF8.GetBytes(chars);
                return func(bytes);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                Array.Clear(chars, 0, chars.Length);
                if (bytes != null)
                {
                    Array.Clear(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Makes a read-only SecureString from UTF-8 bytes.
        /// </summary>
        public static SecureString ToSecureString(this byte[] bytes)
        {
            var secureString = new SecureString();
            foreach (var character in Encoding.UTF8.GetChars(bytes))
            {
                secureString.AppendChar(character);
            }

            secureString.MakeReadOnly();
            return secureString;
        }
    }
}
