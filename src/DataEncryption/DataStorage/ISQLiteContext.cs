/*
 * Exposes a SQLite connection, a command on it and the lock handle guarding their use; disposable.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Data.Common;

namespace Torritix.Remediation.DBKeyManagement.DataEncryption.DataStorage
{
    internal interface ISQLiteContext : IDisposable
    {
        SqliteConnection Connection { get; }
        SqliteCommand Command { get; }
        ILockContext ContextLock { get; }
    }
}
