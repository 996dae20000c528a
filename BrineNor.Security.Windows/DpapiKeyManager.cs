using BrineNor.Security.Abstractions;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BrineNor.Security.Windows
{
    /// <summary>
    /// DPAPI-backed key manager that persists data encryption keys (DEKs) to disk.
    /// Keys are protected with Windows DPAPI using the Data Protection API.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Key files are stored at:
    /// <c>%LOCALAPPDATA%\RenteTo\BrineNor\Keys\{SHA-256 hex of keyName}.key</c>
    /// </para>
    /// <para>
    /// Each key file contains a 32-byte (AES-256) DEK encrypted with
    /// <see cref="ProtectedData.Protect(byte[], byte[], DataProtectionScope)"/>
    /// using CurrentUser scope and additional entropy
    /// <c>"BrineNor.KeyManagement:" + keyName</c>.
    /// </para>
    /// <para>
    /// DPAPI keys are automatically tied to the current user's Windows login profile.
    /// On a different machine or user account, files cannot be decrypted.
    /// </para>
    /// </remarks>
    public sealed class DpapiKeyManager : IKeyManager
    {
        private readonly string keyDirectory;

        private const string EntropyPrefix = "BrineNor.KeyManagement:";
        /// <summary>
        /// Keys created here are 32 random bytes.
        /// </summary>
        private const int KeySize = 32; // 256-bit AES DEK

        /// <summary>
        /// Initializes a new instance of the <see cref="DpapiKeyManager"/> class.
        /// Key storage directory defaults to
        /// <c>Environment.GetFolderPath(SpecialFolder.LocalApplicationData) +
        /// "\RenteTo\BrineNor\Keys"</c>. Created on first write.
        /// </summary>
        public DpapiKeyManager()
        {
            keyDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "EVRILIX Logic", "BrineNor", "Keys");
        }

        /// <inheritdoc />
        public async ValueTask<byte[]?> GetOrCreateKeyAsync(string keyName, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            string path = GetPath(keyName);
            if (File.Exists(path))
            {
                var protectedData = await File.ReadAllBytesAsync(path, cancellationToken).ConfigureAwait(false);
                // This throws if the file was sealed for another user or machine, or under a
                // different key name; the error reaches the caller and no new key is generated.
                return ProtectedData.Unprotect(protectedData, GetEntropy(keyName), DataProtectionScope.CurrentUser);
            }

            // A new key is written before it is returned, so a write failure throws and the caller
            // never receives a key that was not stored.
            using var rng = RandomNumberGenerator.Create();
            var key = new byte[KeySize];
            rng.GetBytes(key);
            var encrypted = ProtectedData.Protect(key, GetEntropy(keyName), DataProtectionScope.CurrentUser);
            await WriteAtomicallyAsync(path, encrypted, cancellationToken).ConfigureAwait(false);
            return key;
        }

        /// <inheritdoc />
        public async ValueTask<byte[]?> GetKeyAsync(string keyName, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var path = GetPath(keyName);
            if (File.Exists(path))
            {
                var protectedData = await File.ReadAllBytesAsync(path, cancellationToken).ConfigureAwait(false);
                return ProtectedData.Unprotect(protectedData, GetEntropy(keyName), DataProtectionScope.CurrentUser);
            }
            // A missing file means no key; unlike GetOrCreateKeyAsync, nothing is created.
            return null;
        }

        /// <inheritdoc />
        public async Task SetKeyAsync(string keyName, byte[] key, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var path = GetPath(keyName);
            // Key length is not checked, so any byte array is sealed and stored as given.
            var encrypted = ProtectedData.Protect(key, GetEntropy(keyName), DataProtectionScope.CurrentUser);
            await WriteAtomicallyAsync(path, encrypted, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public ValueTask DeleteAsync(string keyName, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var path = GetPath(keyName);
            // Deleting a name that has no file is a no-op rather than an error.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            return default;
        }

        /// <inheritdoc />
        public ValueTask<bool> ExistsAsync(string keyName, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            return new ValueTask<bool>(File.Exists(GetPath(keyName)));
        }

        private static byte[] GetEntropy(string keyName)
        {
            // The key name is bound into the protection, so a file renamed or copied to another
            // key name's path fails to unprotect rather than yielding the wrong key.
            return Encoding.UTF8.GetBytes(EntropyPrefix + keyName);
        }

        private string GetPath(string keyName)
        {
            // Null, empty and whitespace-only names are rejected before any disk access, and every
            // public method goes through here.
            if (string.IsNullOrWhiteSpace(keyName))
            {
                throw new ArgumentException("Key name is required.", nameof(keyName));
            }
            // Hash the key name so the file name is always safe and cannot escape the key directory
            using var sha = SHA256.Create();
            // The same name always maps to the same file, so lookups need no index. SHA-256 gives
            // 32 bytes, which become 64 uppercase hex characters plus ".key".
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(keyName));
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
            {
                // Invariant culture keeps the file name identical on every locale.
                sb.Append(b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
            }
            var sanitizedName = sb.ToString();
            return Path.Combine(keyDirectory, sanitizedName + ".key");
        }

        private async Task WriteAtomicallyAsync(string path, byte[] data, CancellationToken cancellationToken)
        {
            // The temp name is the final path plus a random 32-hex-digit suffix, so it sits in the
            // same directory and concurrent writers never share a temp file.
            var tempPath = $"{path}.{Guid.NewGuid():N}";
            try
            {
                if (!Directory.Exists(keyDirectory))
                {
                    Directory.CreateDirectory(keyDirectory);
                }
                await File.WriteAllBytesAsync(tempPath, data, cancellationToken).ConfigureAwait(false);
                // File.Move does not overwrite an existing target, so the old file must be removed
                // first.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                // The temp file is complete before it takes the final name, so a reader never sees
                // a half-written key file.
                File.Move(tempPath, path);
            }
            finally
            {
                // This runs on success too; after the move the temp path no longer exists, so only
                // a failed or cancelled write leaves something to remove here.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }
    }
}
