/*
 * Creates and opens SQLite-backed databases whose content is encrypted with a per-database key
 * held by the key manager. CreateAsync replaces any file at the location, makes a new key, and
 * records its name and metadata in the database configuration; OpenAsync reads that name back and
 * loads the key. SetRecoveryPasswordAsync stores a password-wrapped copy of the key in the
 * configuration. When a database is opened on a device without the key, PasswordRecoveryAsync
 * raises PasswordRequest, unwraps that copy with the supplied password, and saves it to the key
 * manager.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions;
using BrineNor.Data.Core;
using BrineNor.Data.Sqlite;
using BrineNor.Security.Abstractions;

namespace BrineNor.Services
{
    public class SqliteDataSource : IDataSource
    {
        /// <summary>
        /// Holds database keys by name; the name stored in each database's "DatabaseKeyName"
        /// configuration selects its key here.
        /// </summary>
        private readonly IKeyManager _keyManager;

        public SqliteDataSource(IKeyManager keyManager)
        {
            _keyManager = keyManager ?? throw new ArgumentNullException(nameof(keyManager));
        }

        /// <summary>
        /// Raised from PasswordRecoveryAsync; a handler must set Password before returning, because
        /// the value is read right after the event is invoked.
        /// </summary>
        public event EventHandler<PasswordEventArgs>? PasswordRequest;

        public bool CanCreate(Uri location)
        {
            // Any file URI qualifies; the file need not exist, since CreateAsync deletes one that
            // does.
            return location != null && location.IsFile;
        }

        public bool CanOpen(Uri location)
        {
            // Non-file URIs and missing files are rejected before the file is opened.
            if (location == null || !location.IsFile || !File.Exists(location.LocalPath))
            {
                return false;
            }

            using var stream = new FileStream(location.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // Files shorter than the 16-byte header cannot be SQLite databases; an empty file, for
            // example, returns false here.
            if (stream.Length < 16)
            {
                return false;
            }

            Span<byte> header = stackalloc byte[16];
            // A short read also fails; all 16 bytes must match the SQLite header string, including
            // its trailing zero byte.
            return stream.Read(header) == header.Length && header.SequenceEqual("SQLite format 3\0"u8);
        }

        public async Task<IDatabase> CreateAsync(Uri location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // Pooling is turned off so a closed connection does not stay pooled and keep the file
            // in use.
            var connectionStringBuilder = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder
            {
                DataSource = location.LocalPath,
                Pooling = false,
            };

            // Ensure no other file resources are busy.
            if (File.Exists(location.LocalPath))
            {
                try
                {
                    // An existing file is removed so the new database starts empty; a file that
                    // cannot be deleted surfaces as InvalidOperationException wrapping the
                    // IOException.
                    File.Delete(location.LocalPath);
                }
                catch (IOException exception)
                {
                    throw new InvalidOperationException($"Cannot create database at '{location.LocalPath}' because the file already exists and cannot be deleted.", exception);
                }
            }

            // The same serializer instance is passed to the Database and configured afterwards, so
            // setting its DefaultSerializer changes how this database serializes content.
            var serializer = new ContentSerializer();

            // Create the new database instance.
            var database = new Database(new SqlitePersistentStore(connectionStringBuilder.ConnectionString), serializer, false);
            // A new key and the configuration entries are written before the database is returned.
            await InitializeDatabaseConfiguration(database, serializer).ConfigureAwait(false);

            return database;
        }

        public async Task<IDatabase> OpenAsync(Uri location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            var connectionStringBuilder = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder
            {
                DataSource = location.LocalPath,
                Pooling = false,
            };
            var serializer = new ContentSerializer();
            var database = new Database(new SqlitePersistentStore(connectionStringBuilder.ConnectionString), serializer, false);
            // The serializer is switched to AES only when the file records a key name; otherwise
            // it is left as constructed.
            await SetDatabaseEncryptionAsync(database, serializer).ConfigureAwait(false);
            return database;
        }

        public async Task SetRecoveryPasswordAsync(IDatabase database, string password)
        {
            if (database is null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            // The key name written by InitializeDatabaseConfiguration marks an encrypted database;
            // without it there is no key to protect.
            var databaseKeyNameBytes = await database.GetConfigurationAsync("DatabaseKeyName").ConfigureAwait(false);
            if (databaseKeyNameBytes == null)
            {
                throw new InvalidOperationException("Database is not encrypted.");
            }

            var databaseKeyName = System.Text.Encoding.UTF8.GetString(databaseKeyNameBytes);
            var databaseKey = await _keyManager.GetKeyAsync(databaseKeyName).ConfigureAwait(true);

            using var rng = RandomNumberGenerator.Create();

            // --- PASSWORD PROTECTION ---
            var salt = new byte[16];
            // A fresh random salt is drawn on each call, so the same password yields a different
            // wrapping key every time the recovery password is set.
            rng.GetBytes(salt);

            // PBKDF2 with SHA-256 and 600,000 iterations turns the password into a 32-byte AES-256
            // key; PasswordRecoveryAsync must use identical parameters to reproduce it.
            using var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 600_000, HashAlgorithmName.SHA256);
            var derivedKey = pbkdf2.GetBytes(32);

            var nonce = new byte[12];
            // AES-GCM takes a 12-byte nonce; a new random one is made for each encryption.
            rng.GetBytes(nonce);

            // GCM ciphertext is as long as the plaintext, so a 32-byte database key gives 32
            // encrypted bytes plus the separate 16-byte tag.
            var encryptedKey = new byte[databaseKey!.Length];
            var tag = new byte[16];
            using var aesGcm = new AesGcm(derivedKey);
            aesGcm.Encrypt(nonce, databaseKey, encryptedKey, tag);

            // --- STORE IN METADATA ---
            await database.SetConfigurationAsync("PasswordSalt", salt).ConfigureAwait(false);
            // The salt, nonce, encrypted key and tag are all needed to unwrap the key;
            // PasswordRecoveryAsync reads these same four names and fails if any is missing.
            await database.SetConfigurationAsync("PasswordNonce", nonce).ConfigureAwait(false);
            await database.SetConfigurationAsync("PasswordEncryptedKey", encryptedKey).ConfigureAwait(false);
            await database.SetConfigurationAsync("PasswordTag", tag).ConfigureAwait(false);
        }

        /// <summary>
        /// Notifies a password request.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPasswordRequest(PasswordEventArgs e)
        {
            PasswordRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Makes a new database id, derives the key name from it, and lets the key manager create
        /// the key under that name.
        /// </summary>
        private async Task InitializeDatabaseConfiguration(Database database, ContentSerializer contentSerializer)
        {
            // Create the database encryption key using the default key.
            var databaseId = Guid.NewGuid();
            var databaseKeyId = $"BrineNor.DatabaseKey.{databaseId}";
            var databaseKey = await _keyManager.GetOrCreateKeyAsync(databaseKeyId).ConfigureAwait(false);

            // Use the database encryption key to encrypt all documents in the database.
            contentSerializer.DefaultSerializer = new AesContentSerializer(databaseKey);

            // Get the version of the current application.
            // NOTE: The code gives preference to the Entry Assembly before using
            // the Executing Assembly to get the version of the application.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            // A missing assembly version is stored as an empty string, so AppVersion is still
            // written.
            var appVersion = assembly.GetName().Version?.ToString() ?? string.Empty;

            // Configuration values are raw bytes: the id as 16 GUID bytes, names and versions as
            // UTF-8, and SchemaVersion and CreatedAt as 8-byte longs in machine byte order, with
            // CreatedAt in Unix milliseconds.
            await database.SetConfigurationAsync("DatabaseId", databaseId.ToByteArray()).ConfigureAwait(false);
            await database.SetConfigurationAsync("DatabaseKeyName", System.Text.Encoding.UTF8.GetBytes(databaseKeyId)).ConfigureAwait(false);
            await database.SetConfigurationAsync("SchemaVersion", BitConverter.GetBytes(1L)).ConfigureAwait(false);
            await database.SetConfigurationAsync("AppVersion", System.Text.Encoding.UTF8.GetBytes(appVersion)).ConfigureAwait(false);
            await database.SetConfigurationAsync("CreatedAt", BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())).ConfigureAwait(false);
        }

        private async Task<byte[]?> PasswordRecoveryAsync(Database database, string databaseKeyName)
        {
            var passwordSalt = await database.GetConfigurationAsync("PasswordSalt").ConfigureAwait(false);
            var nonce = await database.GetConfigurationAsync("PasswordNonce").ConfigureAwait(false);
            var encryptedKey = await database.GetConfigurationAsync("PasswordEncryptedKey").ConfigureAwait(false);
            var tag = await database.GetConfigurationAsync("PasswordTag").ConfigureAwait(false);

            // A database that never had a recovery password set lacks these entries and fails
            // here.
            if (passwordSalt == null || nonce == null || encryptedKey == null || tag == null)
            {
                throw new InvalidOperationException("Database key not found.");
            }

            var passwordRequestArgs = new PasswordEventArgs();

            // The plain-text password is accessed internally by passing it into the event args.
            OnPasswordRequest(passwordRequestArgs);

            // A handler that leaves Password empty or whitespace ends recovery with an exception.
            if (string.IsNullOrWhiteSpace(passwordRequestArgs.Password))
            {
                throw new InvalidOperationException("A password is required to recover the database.");
            }

            // Uses the stored salt and the same PBKDF2 settings as SetRecoveryPasswordAsync, so
            // the right password reproduces the wrapping key.
            using var pbkdf2 = new Rfc2898DeriveBytes(passwordRequestArgs.Password, passwordSalt, 600_000, HashAlgorithmName.SHA256);
            var derivedKey = pbkdf2.GetBytes(32);

            var databaseKey = new byte[encryptedKey.Length];

            try
            {
                using var aesGcm = new AesGcm(derivedKey);
                // Decrypt checks the tag; a wrong password or altered data throws
                // CryptographicException, rethrown as InvalidOperationException.
                aesGcm.Decrypt(nonce, encryptedKey, tag, databaseKey);
            }
            catch (CryptographicException exception)
            {
                throw new InvalidOperationException("Password recovery failed.", exception);
            }

            // The recovered key is saved under the original name, so later opens on this device
            // find it without asking for the password.
            await _keyManager.SetKeyAsync(databaseKeyName, databaseKey).ConfigureAwait(false);

            return databaseKey;
        }

        private async Task SetDatabaseEncryptionAsync(Database database, ContentSerializer contentSerializer)
        {
            // Check if the database is encrypted.
            var databaseKeyNameBytes = await database.GetConfigurationAsync("DatabaseKeyName").ConfigureAwait(false);
            // A file without a key name is treated as unencrypted and keeps the default
            // serializer.
            if (databaseKeyNameBytes != null)
            {
                var databaseKeyName = System.Text.Encoding.UTF8.GetString(databaseKeyNameBytes);

                // Get the database encryption key.
                var databaseKey = await _keyManager.GetKeyAsync(databaseKeyName).ConfigureAwait(true);
                // A null key means this device does not hold it; recovery either returns the key
                // or throws.
                if (databaseKey == null)
                {
                    // The database encryption key was not found on this device.
                    // Attempt to invoke password recovery.
                    databaseKey = await PasswordRecoveryAsync(database, databaseKeyName).ConfigureAwait(false);
                }

                // Use the database encryption key to decrypt all the documents in the database.
                contentSerializer.DefaultSerializer = new AesContentSerializer(databaseKey!);
            }
        }
    }
}
