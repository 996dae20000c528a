using BrineNor.Data.Abstractions;
using Microsoft.Data.Sqlite;

namespace BrineNor.Data.Sqlite
{
    internal static class SqliteExceptionExtensions
    {
        public static DatabaseException ToDataStoreException(this SqliteException exception)
        {
            // Matching uses the extended error code. Any code not listed here maps to Other.
            DatabaseError error = exception.SqliteExtendedErrorCode switch
            {
                // Foreign key constraint failed
                787 => DatabaseError.ForeignKeyConstraintFailed,
                // A PRIMARY KEY or UNIQUE constraint failed
                1555 or 2067 => DatabaseError.UniqueConstraintFailed,

                _ => DatabaseError.Other
            };

            throw new DatabaseException(error, exception.Message, exception);
        }
    }
}
