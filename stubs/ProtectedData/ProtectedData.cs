// Stand-in for System.Security.Cryptography.ProtectedData, the Windows Data Protection API (DPAPI): the served package throws
// PlatformNotSupportedException off Windows. Data is sealed with AES-GCM under a random key of the current user's, kept in a
// file that only this user can read; the entropy is bound in as associated data, so other entropy fails to unprotect.
namespace System.Security.Cryptography;

/// <summary>
/// Whose key protects the data.
/// </summary>
public enum DataProtectionScope
{
    CurrentUser
}

/// <summary>
/// Protects data with a key that belongs to the current user.
/// </summary>
public static class ProtectedData
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        var result = new byte[NonceSize + TagSize + userData.Length];
        RandomNumberGenerator.Fill(result.AsSpan(0, NonceSize));
        using var aes = new AesGcm(GetUserKey(), TagSize);
        aes.Encrypt(result.AsSpan(0, NonceSize), userData, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize), optionalEntropy);
        return result;
    }

    /// <exception cref="CryptographicException">The data was not protected by this user with this entropy.</exception>
    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        if (encryptedData.Length < NonceSize + TagSize)
        {
            throw new CryptographicException("The data is not protected data.");
        }

        var result = new byte[encryptedData.Length - NonceSize - TagSize];
        using var aes = new AesGcm(GetUserKey(), TagSize);
        aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize), encryptedData.AsSpan(NonceSize, TagSize), result, optionalEntropy);
        return result;
    }

    private static byte[] GetUserKey()
    {
        var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), ".protected-data");
        var path = Path.Combine(directory, "user.key");
        if (File.Exists(path))
        {
            return File.ReadAllBytes(path);
        }

        Directory.CreateDirectory(directory, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var key = RandomNumberGenerator.GetBytes(32);
        try
        {
            using var stream = new FileStream(path, new FileStreamOptions
            {
                Mode = FileMode.CreateNew,
                Access = FileAccess.Write,
                UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite
            });
            stream.Write(key);
            return key;
        }
        catch (IOException) when (File.Exists(path))
        {
            // Another caller created the key first.
            return File.ReadAllBytes(path);
        }
    }
}
