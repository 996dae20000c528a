using System;
using System.Security;

namespace BrineNor.Services
{
    /// <summary>
    /// Holds the bytes of a <see cref="SecureString"/>, as <see cref="SecureStringExtensions.GetBytes"/> gives them, and clears them on dispose.
    /// </summary>
    public sealed class SecureStringBytes : IDisposable
    {
        private readonly byte[] bytes;

        public SecureStringBytes(SecureString secureString)
        {
            bytes = secureString.GetBytes();
        }

        public byte[] GetBytes()
        {
            return bytes;
        }

        public void Dispose()
        {
            Array.Clear(bytes);
        }
    }
}
