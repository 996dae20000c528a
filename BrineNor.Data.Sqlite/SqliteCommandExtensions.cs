using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using BrineNor.Data.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace BrineNor.Data.Sqlite
{
    /// <summary>
    /// Provides extension methods for the SqliteCommand class to facilitate asynchronous operations and efficient data retrieval.
    /// </summary>
    internal static class SqliteCommandExtensions
    {
        /// <summary>
        /// Executes the SQL command and yields the results by applying a factory method to each row in the resulting DbDataReader.
        /// </summary>
        public static async IAsyncEnumerable<T> ExecuteAsyncEnumerable<T>(this SqliteCommand command, System.Func<System.Data.Common.DbDataReader, T> factory, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // The reader is declared outside the try because C# does not allow yield return inside
            // a try block that has a catch clause. Only opening and stepping the reader are
            // wrapped, so exceptions from the factory pass through unchanged.
            SqliteDataReader reader;

            try
            {
                reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException ex)
            {
                throw new DatabaseException(DatabaseError.Other, "An error occurred while reading documents.", ex);
            }

            // The reader is disposed when enumeration finishes, stops early or throws, but only
            // once the consumer disposes the enumerator, as await foreach does.
            await using (reader.ConfigureAwait(false))
            {
                while (true)
                {
                    bool hasRow;

                    try
                    {
                        hasRow = await reader.ReadAsync(cancellationToken).ConfigureAwait(false);
                    }
                    catch (SqliteException ex)
                    {
                        throw new DatabaseException(DatabaseError.Other, "An error occurred while reading documents.", ex);
                    }

                    if (!hasRow)
                        break;

                    // The factory gets the live reader on the current row and must copy what it
                    // needs before the next row is read.
                    yield return factory(reader);
                }
            }
        }

        /// <summary>
        /// Executes a SqliteCommand asynchronously using a provided factory function to generate the result.
        /// </summary>
        /// <typeparam name="T">The type of result to generate from the SqliteDataReader.</typeparam>
        /// <param name="command">The SqliteCommand to execute.</param>
        /// <param name="factory">A function to generate the result from the SqliteDataReader.</param>
        /// <param name="cancellationToken">A CancellationToken to cancel the operation.</param>
        /// <returns>A Task containing the generated result.</returns>
        public static async Task<T> ExecuteSingleAsync<T>(this SqliteCommand command, System.Func<System.Data.Common.DbDataReader, T> factory, CancellationToken cancellationToken = default)
        {
            SqliteDataReader reader;

            try
            {
                reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException ex)
            {
                throw new DatabaseException(DatabaseError.Other, "An error occurred while reading documents.", ex);
            }

            await using (reader.ConfigureAwait(false))
            {
                try
                {
                    // Only the first row is used and any others are ignored. With no rows the
                    // result is default(T), which is null for reference types.
                    return await reader.ReadAsync(cancellationToken).ConfigureAwait(false) ?
                        factory(reader) : 
                        default(T);
                }
                catch (SqliteException ex)
                {
                    throw new DatabaseException(DatabaseError.Other, "An error occurred while reading documents.", ex);
                }
            }
        }
    }
}
