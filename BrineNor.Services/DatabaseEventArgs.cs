/*
 * Carries a database together with the location it belongs to; both are required, and a null for
 * either throws ArgumentNullException.
 */
using System;
using BrineNor.Data.Abstractions;

namespace BrineNor.Services
{
    public class DatabaseEventArgs : EventArgs
    {
        public DatabaseEventArgs(IDatabase database, Uri location)
        {
            Database = database ?? throw new ArgumentNullException(nameof(database));
            Location = location ?? throw new ArgumentNullException(nameof(location));
        }

        public IDatabase Database { get; }

        public Uri Location { get; }
    }
}
