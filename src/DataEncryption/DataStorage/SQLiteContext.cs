/*
 * Pairs a SQLite connection with a lazily created command and a lock handle, and releases them in
 * one Dispose. One constructor borrows the connection of an existing context and takes the lock.
 * The other builds a new connection from a string, takes the lock, and runs a caller-supplied open
 * action through Initialize and Open. Which constructor ran decides whether Dispose closes the
 * connection, so a borrowed connection stays usable by its owner.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Data;
using System.Data.Common;

namespace Torritix.Remediation.DBKeyManagement.DataEncryption.DataStorage
{
    internal class SQLiteContext : ISQLiteContext
    {
        private SqliteCommand _dbCommand;
        private bool _isOpen = false;

        private readonly Action<SqliteConnection> OnOpenAction;

        bool _disposed = false;
        private bool _disposeConnection = true;

        public SQLiteContext(ISQLiteContext context, ILockContext contextLock)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (contextLock == null)
                throw new ArgumentNullException(nameof(contextLock));

            Connection = context.Connection;
            // The borrowed connection belongs to the other context, so Dispose here must leave it
            // alone.
            _disposeConnection = false;
            
            ContextLock = contextLock;
            if (ContextLock != null)
                ContextLock.Lock();
        }

        public SQLiteContext(string connectionString, ILockContext contextLock, Action<SqliteConnection> onOpenAction, bool disposeConnection = true)
        {
            // A null or empty string returns at once, leaving Connection, ContextLock and the open
            // action unset.
            if (string.IsNullOrEmpty(connectionString))
            { return; }
            _disposeConnection = disposeConnection;

            // The lock is taken before the connection exists, so building and opening the
            // connection both happen under it.
            ContextLock = contextLock;
            if (ContextLock != null)
                ContextLock.Lock();
            
            OnOpenAction = onOpenAction;
            SqliteConnection connection = new SqliteConnection(connectionString);
            // The connection is built from the string and handed to Initialize, which runs the
            // open action; if that throws, the connection and lock are released before rethrowing.
            try
            {
                Initialize(connection);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        
        public SqliteConnection Connection { get; protected set; }
        /// <summary>
        /// Created on first read from whatever Connection holds at that moment, and disposed with
        /// the context.
        /// </summary>
        public SqliteCommand Command { get => _dbCommand ?? (_dbCommand = Connection.CreateCommand()); protected set => _dbCommand = value; }
        public int ConnectionThreadId { get; private set; }
        public ILockContext ContextLock { get; protected set; }

        protected void Open()
        {
            if (_isOpen)
                return;

            if (OnOpenAction != null)
            {
                OnOpenAction.Invoke(Connection);
                // Records the thread that ran the open action; it stays 0 when no action was
                // supplied.
                ConnectionThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }
            _isOpen = true;
        }

        protected void Initialize(SqliteConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            Connection = connection;

            // A freshly constructed SqliteConnection is Closed, so when called from the string
            // constructor Open always runs.
            if (Connection.State != ConnectionState.Open)
            {
                Open();
            }
        }

        public static string CreateConnectionString(string dbLocation)
        {
            // ReadWriteCreate makes SQLite create the database file when it is missing instead of
            // failing.
            SqliteConnectionStringBuilder connStrBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = dbLocation,
                Mode = SqliteOpenMode.ReadWriteCreate
            };
            return connStrBuilder.ConnectionString;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose of managed resources
                    if (_dbCommand != null)
                    {
                        _dbCommand.Dispose();
                    }
                    if (_disposeConnection)
                    {
                        if (this.Connection != null)
                            this.Connection.Dispose();
                    }

                    // The lock is released last, after the command and any owned connection are
                    // disposed.
                    ContextLock?.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
