using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace BrineNor.Services
{
    /// <summary>
    /// Provides extension methods for the <see cref="SecureString"/> class.
    /// </summary>
    public static class SecureStringExtensions
    {
        // A salt for our AES credentials.
        private static readonly byte[] AesSalt = [
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        ];

        /// <summary>
        /// Appends the contents of a managed <see cref="String"/> object to the end of the current <see cref="SecureString"/> object.
        /// </summary>
        /// <param name="secureString"></param>
        /// <param name="value"></param>
        public static void AppendString(this SecureString secureString, string value)
        {
            if (secureString == null)
            {
                throw new ArgumentNullException(nameof(secureString));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            foreach (char c in value)
            {
                secureString.AppendChar(c);
            }
        }

        /// <summary>
        /// Creates AES-compatible Credentials from SecureString.
        /// </summary>
        /// <param name="secureString"></param>
        /// <returns></returns>
        public static byte[] CreateCredentials(this SecureString secureString)
        {
            if (secureString is null)
            {
                throw new ArgumentNullException(nameof(secureString));
            }

            var passwordBytes = GetBytes(secureString);

            // Use PBKDF2 to derive the key deterministically based only on the password (which never changes).
            using (var rfc = new Rfc2898DeriveBytes(passwordBytes, AesSalt, 100_000, HashAlgorithmName.SHA256))
            {
                byte[] key = rfc.GetBytes(32);
                Array.Clear(passwordBytes, 0, passwordBytes.Length);
                return key;
            }
        }

        /// <summary>
        /// Copies the text of the current secure string into a byte array.
        /// </summary>
        /// <param name="secureString"></param>
        /// <returns></returns>
        public static byte[] GetBytes(this SecureString secureString)
        {
            if (secureString is null)
            {
                throw new ArgumentNullException(nameof(secureString));
            }

            IntPtr ptr = IntPtr.Zero;
            int length = secureString.Length * 2;
            var bytes = new byte[length];

            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);

            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                for (int i = 0; i < length; i++)
                {
                    bytes[i] = Marshal.ReadByte(ptr, i);
                }
            }
            finally
            {
                if (handle.IsAllocated)
                {
                    handle.Free();
                }

                if (ptr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }

            return bytes;
        }

        /// <summary>
        /// Compare two secure strings.
        /// </summary>
        /// <param name="secureString"></param>
        /// <param name="other"></param>
        /// <returns>True if the two <see cref="SecureString"/> are equal.</returns>
        public static bool SecureEquals(this SecureString secureString, SecureString? other)
        {
            if (secureString == null)
            {
                return other == null;
            }

            if (other == null || secureString.Length != other.Length)
            {
                return false;
            }

            if (secureString.Length == 0 && other.Length == 0)
            {
                return true;
            }

            IntPtr selfPtr = IntPtr.Zero;
            IntPtr otherPtr = IntPtr.Zero;

            int length = secureString.Length + 1;

            try
            {
                selfPtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                otherPtr = Marshal.SecureStringToGlobalAllocUnicode(other);
                int position = 0;
                int offset = 0;
                while (position < length)
                {
                    short selfValue = Marshal.ReadInt16(selfPtr, offset);
                    short otherValue = Marshal.ReadInt16(otherPtr, offset);

                    if (selfValue != otherValue)
                    {
                        return false;
                    }

                    ++position;
                    offset += 2;
                }

                return true;
            }
            finally
            {
                if (selfPtr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(selfPtr);
                }

                if (otherPtr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(otherPtr);
                }
            }
        }

        /// <summary>
        /// Creates a <see cref="String"/> from a <see cref="SecureString"/>.
        /// </summary>
        public static string? ToPlaintext(this SecureString secureString)
        {
            if (secureString == null)
            {
                return null;
            }

            IntPtr ptr = IntPtr.Zero;

            try
            {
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
