/*
 * Turns a SqliteException into a DatabaseException chosen by its extended error code, keeping the
 * SQLite message and the original as inner exception.
 */
using BrineNor.Data.Abstractions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace BrineNor.Data.Sqlite
{
    internal static class SqliteExceptionExtensions
    {
        public static DatabaseException ToDataStoreException(this SqliteException exception)
        {
            // Primary-key and unique violations share UniqueConstraintFailed; any other code,
            // including other constraint kinds, becomes Other.
            DatabaseError error = exception.SqliteExtendedErrorCode switch
            {
                raw.SQLITE_CONSTRAINT_FOREIGNKEY => DatabaseError.ForeignKeyConstraintFailed,
                raw.SQLITE_CONSTRAINT_PRIMARYKEY or raw.SQLITE_CONSTRAINT_UNIQUE => DatabaseError.UniqueConstraintFailed,

                _ => DatabaseError.Other
            };

            // The mapped exception is thrown here rather than returned, so a call never completes
            // normally.
            throw new DatabaseException(error, exception.Message, exception);
        }
    }
}
