/*
 * Derives a 256-bit Rijndael key and a 16-byte IV from a password, then encrypts strings to Base64
 * ciphertext and decrypts them back. Between calls the key stays encrypted in place by
 * ProtectedMemory. Encrypt and Decrypt each unprotect it, use it, and reprotect it in a finally
 * block, so it is protected again even when a call throws. Instances built from the same password
 * get the same key and IV, so one can decrypt what another encrypted.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BrineNor.Services
{
    public class HandyEncryptor
    {
        private static readonly byte[] Salt = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };

        private byte[] key;
        private byte[] iv;

        public HandyEncryptor(string password)
        {
            // Rfc2898DeriveBytes continues its output across GetBytes calls, so the key is the
            // first 32 derived bytes and the IV the next 16; swapping the calls would change both.
            var generator = new Rfc2898DeriveBytes(password, Salt);
            key = generator.GetBytes(32);
            iv = generator.GetBytes(16);
            // ProtectedMemory requires a length that is a multiple of 16, which the 32-byte key
            // meets; the IV stays unprotected.
            ProtectedMemory.Protect(key, MemoryProtectionScope.SameProcess);
        }

        public string Encrypt(string value)
        {
            try
            {
                // Must come before crypto.Key is set, or the still-protected bytes would be used
                // as the key.
                ProtectedMemory.Unprotect(key, MemoryProtectionScope.SameProcess);
                using (Rijndael crypto = Rijndael.Create())
                {
                    crypto.Padding = PaddingMode.PKCS7;
                    crypto.Key = key;
                    crypto.IV = iv;
                    using (var memoryStream = new MemoryStream())
                    using (var encryptor = crypto.CreateEncryptor())
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        Byte[] bytes = Encoding.UTF8.GetBytes(value);
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        // Emits the final PKCS7-padded block; e.g. 5 UTF-8 bytes pad to one
                        // 16-byte block, giving 24 Base64 characters.
                        cryptoStream.FlushFinalBlock();
                        return Convert.ToBase64String(memoryStream.ToArray());
                    }
                }
            }
            finally
            {
                ProtectedMemory.Protect(key, MemoryProtectionScope.SameProcess);
            }
        }

        public string Decrypt(string value)
        {
            try
            {
                ProtectedMemory.Unprotect(key, MemoryProtectionScope.SameProcess);
                Byte[] bytes = Convert.FromBase64String(value);
                using (Rijndael crypto = Rijndael.Create())
                {
                    crypto.Padding = PaddingMode.PKCS7;
                    crypto.Key = key;
                    crypto.IV = iv;
                    using (var memoryStream = new MemoryStream(bytes))
                    using (var decryptor = crypto.CreateDecryptor())
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        // Plaintext is never longer than its ciphertext, so this buffer is always
                        // large enough.
                        Byte[] decryptedBytes = new Byte[bytes.Length];
                        // With throwOnEndOfStream false, the call returns the count actually read
                        // when the stream ends early instead of throwing; that count excludes the
                        // stripped padding.
                        int realLength = cryptoStream.ReadAtLeast(decryptedBytes, decryptedBytes.Length, false);
                        return Encoding.UTF8.GetString(decryptedBytes, 0, realLength);
                    }
                }
            }
            finally
            {
                ProtectedMemory.Protect(key, MemoryProtectionScope.SameProcess);
            }
        }
    }
}
