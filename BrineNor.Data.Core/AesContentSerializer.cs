/*
 * Encrypts a JSON object with AES under a key fixed at construction, and reverses the process.
 * Serialize writes a version byte of 1, then the 16-byte IV made for that call, then the encrypted
 * JSON. Deserialize reads the same layout, checks the version and rebuilds the decryptor from the
 * stored IV, so both sides need the same key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using BrineNor.Data.Abstractions;

namespace BrineNor.Data.Core
{
    public sealed class AesContentSerializer : IContentSerializer
    {
        /// <summary>
        /// The key must be a valid AES key size of 16, 24 or 32 bytes. The constructor does not
        /// check this, so a bad length fails only when it is assigned to aes.Key.
        /// </summary>
        private readonly byte[] key;

        public AesContentSerializer(byte[] key)
        {
            this.key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public JsonObject Deserialize(byte[] content)
        {
            using var ms = new MemoryStream(content);
            using var reader = new BinaryReader(ms);

            if (content == null || content.Length == 0)
                throw new InvalidOperationException("Invalid data format.");

            // Read and validate version
            var version = reader.ReadByte();
            // Input is rejected when the version is not 1 or when it is shorter than 17 bytes, the
            // version byte plus the IV.
            if (version != 1 || content.Length < 1 + 16)
                throw new InvalidOperationException("Invalid data format.");

            // Read IV
            var iv = reader.ReadBytes(16);

            // Create AES instance with the extracted IV
            using var aes = Aes.Create();
            aes.Key = key;
            aes.IV = iv;

            using var decryptor = aes.CreateDecryptor();
            // The CryptoStream reads ms from where the reader stopped, which is offset 17, just
            // past the IV.
            using var cryptoStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);

            // A wrong key or damaged ciphertext usually shows up as a CryptographicException on
            // padding or a JsonException on garbled text. Both surface as one
            // InvalidOperationException that keeps the cause.
            try
            {
                return JsonSerializer.Deserialize<JsonObject>(cryptoStream);
            }
            catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is CryptographicException)
            {
                throw new InvalidOperationException("Failed to deserialize JSON.", ex);
            }
        }

        public byte[] Serialize(JsonObject content)
        {
            using var aes = Aes.Create();
            aes.Key = key;

            using var ms = new MemoryStream();
            // leaveOpen keeps ms usable after the writer is disposed, so the ciphertext follows
            // the header in the same stream.
            using (var writer = new BinaryWriter(ms, System.Text.Encoding.UTF8, leaveOpen: true))
            {
                writer.Write((byte)1); // Version
                // Aes.Create makes a fresh random IV, so the same object encrypts to different
                // bytes each time.
                writer.Write(aes.IV); // Store IV
            }

            // Disposing the CryptoStream at the end of this block writes the final padded block.
            // For that reason ToArray must come after the block, and it still works on the closed
            // MemoryStream.
            using (var encryptor = aes.CreateEncryptor())
            using (var cryptoStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
            {
                JsonSerializer.Serialize(cryptoStream, content);
                cryptoStream.Flush();
            }

            return ms.ToArray();
        }
    }
}
