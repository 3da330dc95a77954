/*
 * Wraps an optional shared lock object in a Monitor-based handle. Lock enters the monitor at most
 * once per instance and Dispose exits it, so a using block brackets the guarded work.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Data.Common;

namespace Torritix.Remediation.DBKeyManagement.DataEncryption.DataStorage
{
    internal class LockContext : ILockContext
    {
        private readonly object DbLock;
        private bool _isLocked = false;
        private bool _disposed = false;

        public LockContext(object dbLock)
        {
            DbLock = dbLock;
        }

        public void Lock()
        {
            // A null lock object makes both Lock and Dispose do nothing.
            if (DbLock == null)
                return;

            if (_isLocked)
                return;

            // Monitor is reentrant and bound to a thread, so Dispose must run on the thread that
            // called Lock or Monitor.Exit throws.
            System.Threading.Monitor.Enter(DbLock);
            _isLocked = true;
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
                    // Release the lock
                    if (DbLock != null && _isLocked)
                    {
                        System.Threading.Monitor.Exit(DbLock);
                    }
                }
                _disposed = true;
            }
        }
    }
}
