/*
 * Reads and writes rows of the hashes table, each pairing a document GUID with a 64-bit value,
 * through a shared SQLite store. Each public method first awaits the store's initialization, then
 * builds a parameterized command from the store and runs it. The command is disposed
 * asynchronously when the method or enumeration ends. Deletes and inserts return the affected-row
 * count and turn SqliteException into the store's own exception type. The read methods map each
 * row through the HashEntity helper, which reads the two columns by position.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BrineNor.Data.Abstractions.Persistence;
using Microsoft.Data.Sqlite;

namespace BrineNor.Data.Sqlite
{
	/// <summary>
	///   Provides access to the <b>hashes</b> database table.
	/// </summary>
	/// <seealso cref="IHashRepository"/>
	public class HashRepository : IHashRepository
	{
		private readonly SqlitePersistentStore store;

		/// <summary>
		/// Reads column 0 as the document id and column 1 as the value, so every SELECT that uses
		/// this mapper must list [document_id] before [value].
		/// </summary>
		static HashEntity HashEntity(DbDataReader reader)
		{
			return new HashEntity
			{
				DocumentId = reader.GetGuid(0),
				Value = reader.GetInt64(1)
			};
		}

		/// <summary>
		///   Creates a new <see cref="HashRepository"/> instance.
		/// </summary>
		/// <param name="store">The persistent store through which the <b>hashes</b> table can be accessed.</param>
		/// <exception cref="ArgumentNullException"><paramref name="store"/> is <see langword="null"/>.</exception>
		internal HashRepository(SqlitePersistentStore store)
		{
			this.store = store ?? throw new ArgumentNullException(nameof(store));
		}

		/// <inheritdoc/>
		public async Task<int> DeleteAsync(Guid documentId, long value, CancellationToken cancellationToken = default)
		{
			// Runs before the command is built, as in every method here, so no SQL is issued until
			// the store has initialized.
			await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

			var cmd = store.CreateCommand();
			// The await using disposes the command when the method returns, including when
			// execution throws.
			await using var commandDisposable = cmd.ConfigureAwait(false);
			cmd.CommandText = "DELETE FROM [hashes] WHERE [document_id] = @document_id AND [value] = @value;";
			cmd.Parameters.AddWithValue("@document_id", documentId);
			cmd.Parameters.AddWithValue("@value", value);

			try
			{
				// Returns the number of rows removed, which is 0 when no row matches both the id
				// and the value, for example a value never inserted for that document.
				return await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
			}
			catch (SqliteException ex)
			{
				// Only SqliteException is translated; cancellation and other exceptions pass
				// through unchanged.
				throw ex.ToDataStoreException();
			}
		}

		/// <inheritdoc/>
		public async Task<int> DeleteForDocumentAsync(Guid documentId, CancellationToken cancellationToken = default)
		{
			await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

			var cmd = store.CreateCommand();
			await using var commandDisposable = cmd.ConfigureAwait(false);
			cmd.CommandText = "DELETE FROM [hashes] WHERE [document_id] = @document_id;";
			cmd.Parameters.AddWithValue("@document_id", documentId);

			try
			{
				// Counts every hash row removed for the document, and is 0 if it had none.
				return await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
			}
			catch (SqliteException ex)
			{
				throw ex.ToDataStoreException();
			}
		}

		/// <inheritdoc/>
		public async IAsyncEnumerable<HashEntity> GetAllAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			// In an async iterator this first runs on the first MoveNextAsync, not when
			// GetAllAsync is called. EnumeratorCancellation lets a token given to WithCancellation
			// reach here.
			await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

			var cmd = store.CreateCommand();
			// The command stays alive for the whole enumeration and is disposed once the caller
			// finishes or stops iterating.
			await using var commandDisposable = cmd.ConfigureAwait(false);
			cmd.CommandText = "SELECT [document_id], [value] FROM [hashes];";

			await foreach (var item in cmd.ExecuteAsyncEnumerable(HashEntity, cancellationToken).ConfigureAwait(false))
				yield return item;
		}

		/// <inheritdoc/>
		public async Task<HashEntity?> GetAsync(Guid documentId, long value, CancellationToken cancellationToken = default)
		{
			await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

			var cmd = store.CreateCommand();
			await using var commandDisposable = cmd.ConfigureAwait(false);
			cmd.CommandText = "SELECT [document_id], [value] FROM [hashes] WHERE [document_id] = @document_id AND [value] = @value;";
			cmd.Parameters.AddWithValue("@document_id", documentId);
			cmd.Parameters.AddWithValue("@value", value);

			return await cmd.ExecuteSingleAsync(HashEntity, cancellationToken).ConfigureAwait(false);
		}

		/// <inheritdoc/>
		public async IAsyncEnumerable<HashEntity> GetForDocumentAsync(Guid documentId, [EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

			var cmd = store.CreateCommand();
			await using var commandDisposable = cmd.ConfigureAwait(false);
			cmd.CommandText = "SELECT [document_id], [value] FROM [hashes] WHERE [document_id] = @document_id;";
			cmd.Parameters.AddWithValue("@document_id", documentId);

			await foreach (var item in cmd.ExecuteAsyncEnumerable(HashEntity, cancellationToken).ConfigureAwait(false))
				yield return item;
		}

		/// <inheritdoc/>
		public async Task<int> InsertAsync(Guid documentId, long value, CancellationToken cancellationToken = default)
		{
			await store.InitializeAsync(cancellationToken).ConfigureAwait(false);

			var cmd = store.CreateCommand();
			await using var commandDisposable = cmd.ConfigureAwait(false);
			cmd.CommandText = "INSERT INTO [hashes] ([document_id], [value]) VALUES (@document_id, @value);";
			cmd.Parameters.AddWithValue("@document_id", documentId);
			cmd.Parameters.AddWithValue("@value", value);

			try
			{
				// A single-row INSERT reports 1 when it succeeds; any failure raised by SQLite
				// arrives as SqliteException and is converted below.
				return await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
			}
			catch (SqliteException ex)
			{
				throw ex.ToDataStoreException();
			}
		}
	}
}
