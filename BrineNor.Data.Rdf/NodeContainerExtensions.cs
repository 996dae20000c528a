/*
 * Adds file persistence to RdfNodeContainer in two formats. The plain format is text read and
 * written by the container itself. The encrypted format is a four-byte signature, a 48-byte salt,
 * then the text gzip-compressed and AES-encrypted with a key and IV derived from the password. The
 * password overloads fall back to the plain ones when the password is null or empty. Plain Load
 * reports an encrypted file as UnauthorizedAccessException, so callers can ask for a password and
 * retry.
 */
namespace BrineNor.Data.Rdf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Security;
    using System.Security.Cryptography;
    using BrineNor.Services;

    /// <summary>
    /// Extensions for <see cref="RdfNodeContainer" />.
    /// </summary>
    public static class NodeContainerExtensions
    {
        /// <summary>
        /// The signature is four bytes long, so the checks compare it as a single Int32, and an
        /// encrypted file is at least 4 + 48 = 52 bytes.
        /// </summary>
        private static readonly byte[] Signature = "HVDB"u8.ToArray();

        /// <summary>
        /// Gets the subjects with the specified predicate-object pair.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="predicate">The predicate.</param>
        /// <param name="obj">The object.</param>
        /// <returns>A collection of subjects.</returns>
        /// <exception cref="System.ArgumentNullException">container</exception>
        public static IEnumerable<Uri> GetSubjectsWithPredicateObject(this RdfNodeContainer container, Uri predicate, object obj)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            // Only container is checked for null; the pair is passed to the container's own
            // overload.
            return container.GetSubjectsWithPredicateObject(new PredicateObjectPair(predicate, obj));
        }

        /// <summary>
        /// Loads nodes from a file.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="fileName">The file name.</param>
        /// <exception cref="System.ArgumentNullException">container
        /// or
        /// fileName</exception>
        public static void Load(this RdfNodeContainer container, string fileName)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));

            // FileShare.Read lets the catch block open a second read-only stream on the same file
            // while this one is still open.
            using (FileStream stream = new(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (StreamReader reader = new(stream))
            {
                // An InvalidDataException may mean the file is in the encrypted format, so its
                // header is checked before rethrowing.
                try
                {
                    container.Read(reader);
                }
                catch (InvalidDataException)
                {
                    // A fresh stream starts at offset zero, since the reader has consumed an
                    // unknown part of the first one.
                    FileStream verifier = new(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                    try
                    {
                        byte[] signature = new byte[Signature.Length];

                        // A short read or different first four bytes falls through to rethrowing
                        // the original InvalidDataException.
                        if (verifier.Read(signature, 0, signature.Length) == signature.Length &&
                            BitConverter.ToInt32(signature, 0) == BitConverter.ToInt32(Signature, 0))
                        {
                            // RdfDataImporter.ImportAsync catches this exception type to prompt
                            // for a password and then calls the password overload.
                            throw new UnauthorizedAccessException("A password is required to open the database.");
                        }
                    }
                    finally
                    {
                        verifier.Dispose();
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Loads nodes from a file.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="password">The encryption password.</param>
        /// <exception cref="System.ArgumentNullException">container
        /// or
        /// fileName</exception>
        public static void Load(this RdfNodeContainer container, string fileName, SecureString? password)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));

            // With no usable password the file is read as plain text, so an encrypted file fails
            // just as it does in Load.
            if (password == null || password.Length == 0)
            {
                Load(container, fileName);
                return;
            }

            using (FileStream fileStream = new(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (fileStream.Length < Signature.Length + 48)
                    throw new InvalidDataException();

                byte[] signature = new byte[Signature.Length];

                if (fileStream.Read(signature, 0, signature.Length) != signature.Length ||
                    BitConverter.ToInt32(signature, 0) != BitConverter.ToInt32(Signature, 0))
                {
                    throw new InvalidDataException();
                }

                // Save draws a new random salt each time and stores it after the signature, so it
                // is read back here.
                byte[] salt = new byte[48];

                if (fileStream.Read(salt, 0, salt.Length) != salt.Length)
                    throw new InvalidDataException();

                // These settings must match Save: PBKDF2 with SHA-1, 10,000 iterations and this
                // salt. The first GetBytes(32) gives the AES key and the next GetBytes(16) the IV,
                // because successive calls return consecutive bytes. The streams undo Save's
                // chain: decrypt, decompress, then read text.
                using (Rfc2898DeriveBytes key = new(password.GetBytes(), salt, 10_000, HashAlgorithmName.SHA1))
                using (AesCryptoServiceProvider aes = new())
                using (ICryptoTransform decryptor = aes.CreateDecryptor(key.GetBytes(32), key.GetBytes(16)))
                using (CryptoStream cryptoStream = new(fileStream, decryptor, CryptoStreamMode.Read))
                using (GZipStream gzipStream = new(cryptoStream, CompressionMode.Decompress))
                using (StreamReader reader = new(gzipStream))
                    container.Read(reader);
            }
        }

        /// <summary>
        /// Saves nodes to a file.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="fileName">The file name.</param>
        /// <exception cref="System.ArgumentNullException">container
        /// or
        /// fileName</exception>
        public static void Save(this RdfNodeContainer container, string fileName)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));

            // FileMode.Create replaces any existing file of that name.
            using (FileStream stream = new(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
            using (StreamWriter writer = new(stream))
                container.Write(writer);
        }

        /// <summary>
        /// Saves nodes to a file.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="password">The encryption password.</param>
        /// <exception cref="System.ArgumentNullException">container
        /// or
        /// fileName</exception>
        public static void Save(this RdfNodeContainer container, string fileName, SecureString? password)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));

            if (password == null || password.Length == 0)
            {
                Save(container, fileName);
                return;
            }

            // A new salt per save gives a different key, IV and ciphertext each time, even for
            // unchanged data.
            byte[] salt = new byte[48];

            using (RNGCryptoServiceProvider rng = new())
                rng.GetBytes(salt);

            using (SecureStringBytes clearBytes = new(password))
            using (Rfc2898DeriveBytes key = new(clearBytes.GetBytes(), salt, 10_000, HashAlgorithmName.SHA1))
            using (AesCryptoServiceProvider aes = new())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key.GetBytes(32), key.GetBytes(16)))
            using (FileStream fileStream = new(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
            using (CryptoStream cryptoStream = new(fileStream, encryptor, CryptoStreamMode.Write))
            using (GZipStream gzipStream = new(cryptoStream, CompressionMode.Compress))
            using (StreamWriter writer = new(gzipStream))
            {
                // Signature and salt go straight to the file stream, outside the compression and
                // encryption chain, so Load can read them in clear. Leaving the block disposes the
                // writer, gzip, crypto and file streams in that order, which flushes the final
                // encrypted block.
                fileStream.Write(Signature, 0, Signature.Length);
                fileStream.Write(salt, 0, salt.Length);
                container.Write(writer);
            }
        }
    }
}
