using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;
using Torritix.Remediation.DBKeyManagement.DataEncryption.DataStorage;
using Torritix.Remediation.DBKeyManagement.DataModels.Exceptions;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement.DataAccess
{
    /// <summary>
    /// This is the class that will perform all operations on the SqLite Database that holds keys.
    /// </summary>
    internal class KeyAccess : IKeyAccess, IDisposable
    {
        #region Public Constructors

        /// <summary>
        /// This constructor will create a Key Store which is a database. This database consists
        /// of a table that will hold encrypted data. This table will have a key ID which will map
        /// to serialized data of the key required to decrypt data encrypted using this key.
        /// </summary>
        /// <param name="keyStorePath">Path where the Key Store needs to be created.</param>
        public KeyAccess(string keyStorePath)
        {
            if (string.IsNullOrEmpty(keyStorePath))
            {
                throw new ArgumentNullException(nameof(keyStorePath));
            }

            StorageDirectory = keyStorePath;
            KeyFileName = CreateDbFileName(keyStorePath);
            ConnectionString = SQLiteContext.CreateConnectionString(KeyFileName);
            // Runs in the constructor, so a corrupt or unwritable store fails when the KeyAccess
            // is created.
            UpdateDatabase();
        }

        #endregion Public Constructors

        #region Static Helpers

        private static string CreateDbFileName(string storageDirectory)
        {
            return Path.Combine(storageDirectory, "KeyStore." + KeyStorageContainerExtension);
        }

        #endregion Static Helpers

        #region Initialization

        private void UpdateDatabase()
        {
            try
            {
                // An empty file is written first; SQLite treats a zero-length file as an empty
                // database.
                CreateKeyStoreContainer();
                if (!TableExists(KeyTableName))
                {
                    // A newly created table already has the KeyData column and user_version 1, so
                    // the upgrade loop below is skipped.
                    CreateKeyStoreTable();
                }

                using (ISQLiteContext db = GetDbContext())
                {
                    long current = GetUserVersionFromDb(db);
                    // Each case raises current by one; a version with no matching case would never
                    // advance and the loop would not end.
                    if (current < CurrentDbVersion)
                    {
                        while (current < CurrentDbVersion)
                        {
                            switch (current)
                            {
                                case 0:
                                    // Upgrades a table from before KeyData existed; skipped if the
                                    // column is already there.
                                    UpgradeVersionFrom0To1();
                                    ++current;
                                    break;
                            }
                        }
                        SetUserVersionToDb(db, current);
                    }

                    // VACUUM *after* the data update check.
                    db.Command.CommandText = @"VACUUM";
                    db.Command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// One shared connection is opened lazily and reused; each caller gets a context wrapping
        /// it under KeyDbLock, so commands on the store run one at a time.
        /// </summary>
        private ISQLiteContext GetDbContext()
        {
            if (_globalContext == null)
            {
                _globalContext = new SQLiteContext(ConnectionString, null, Open, true);
            }
            return new SQLiteContext(_globalContext, new LockContext(KeyDbLock));
        }

        private static void SetUserVersionToDb(ISQLiteContext context, long revision)
        {
            context.Command.CommandText = $"PRAGMA user_version = {revision}";
            context.Command.ExecuteNonQuery();
        }

        private long GetUserVersionFromDb(ISQLiteContext context)
        {
            context.Command.CommandText = "PRAGMA user_version";
            object value = context.Command.ExecuteScalar();
            if (value == null)
            {
                return 0;
            }
            else
            {
                return (long)value;
            }
        }

        private void UpgradeVersionFrom0To1()
        {
            if (ColumnExistsInTable(_globalContext, KeyTableName, KeyDataCol))
                return;
            // Table and column names are constants, so formatting them into the SQL text takes no
            // outside input.
            string command = $"ALTER TABLE {KeyTableName} ADD COLUMN [{KeyDataCol}] {KeyDataColType}";
            _globalContext.Command.CommandText = command;
            _globalContext.Command.ExecuteNonQuery();
        }

        private static bool ColumnExistsInTable(ISQLiteContext context, string tableName, string columnName)
        {
            // Checks by substring in the table's CREATE statement, so any column whose name
            // contains KeyData would also match.
            context.Command.CommandText = @"SELECT sql FROM sqlite_master where tbl_name= @tableName";
            context.Command.Parameters.AddWithValue("@tableName", tableName);
            object result = context.Command.ExecuteScalar();
            if (result == null)
                return false;
            string sql_val = result.ToString();
            if (string.IsNullOrEmpty(sql_val))
                return false;
            return sql_val.Contains(columnName);
        }

        private static void Open(SqliteConnection connection)
        {
            connection?.Open();
        }

        private void CreateKeyStoreContainer()
        {
            if (!File.Exists(KeyFileName))
            {
                try
                {
                    File.WriteAllBytes(KeyFileName, new byte[0]);
                }
                catch (Exception ex)
                {
                    throw new FailedToCreateStorageContainerException(KeyFileName, ex);
                }
            }
        }

        /// <summary>
        /// This method will check for the presence of a table in the opened database.
        /// </summary>
        /// <param name="tableName">Name of the table that we need to check for in the database.</param>
        /// <returns>True if the table is present, False if the table is not present</returns>
        private bool TableExists(string tableName)
        {
            using (var db = GetDbContext())
            {
                string tableExists = @"SELECT name FROM sqlite_master where type='table' and name= @tableName";
                var command = db.Command;
                command.CommandText = tableExists;
                command.Parameters.AddWithValue("@tableName", tableName);
                object tableExistsObj = command.ExecuteScalar();
                if (tableExistsObj == null)
                {
                    return false;
                }
                else
                {
                    string table = tableExistsObj.ToString();
                    return !string.IsNullOrWhiteSpace(table);
                }
            }
        }

        /// <summary>
        /// This method will create a table in a database. This table will hold the key ID and the
        /// corresponding serialized key data. The table is only created if it does not exist.
        /// </summary>
        private void CreateKeyStoreTable()
        {
            try
            {
                using (var db = GetDbContext())
                {
                    // KeyId is the primary key, so a second insert with the same id fails at the
                    // database as well.
                    string createTable = string.Format(@"CREATE TABLE IF NOT EXISTS {0}({1} varchar(255) PRIMARY KEY, {2} {3})",
                    KeyTableName, KeyIDCol, KeyDataCol, KeyDataColType);
                    var command = db.Command;
                    command.CommandText = createTable;
                    command.ExecuteNonQuery();
                    SetUserVersionToDb(db, CurrentDbVersion);
                }
            }
            catch (Exception ex)
            {
                throw new FailedToCreateStoreException(KeyStorageContainerName, ex);
            }
        }

        #endregion Initialization

        #region External Interface

        /// <summary>
        /// This method will delete a key with the given keyID.
        /// </summary>
        /// <param name="keyId">Key specificf to be deleted from the database</param>
        public void Delete(string keyId)
        {
            using (var db = GetDbContext())
            {
                string deleteQuery = string.Format(@"Delete from {0} where {1}= @keyId", KeyTableName, KeyIDCol);
                var command = db.Command;
                command.CommandText = deleteQuery;
                command.Parameters.AddWithValue("@keyId", keyId);
                int rowsAffected = command.ExecuteNonQuery();
                // Deleting zero rows, such as an id removed between the existence check and this
                // call, is raised as an error.
                if (rowsAffected != 1)
                    throw new SqliteException($"No rows deleted.", 9);
            }
        }

        /// <summary>
        /// This method will load a particular key using the key ID provided.
        /// </summary>
        /// <param name="keyId">Key specificf to be loaded from the database</param>
        /// <returns>Will return a string representing the details about the key stored in
        /// the database corresponding to the KeyID.</returns>
        public string Load(string keyId)
        {
            string key = null;
            using (var db = GetDbContext())
            {
                string keyLoad = string.Format(@"Select {0} from {1} where {2}= @keyId", KeyDataCol, KeyTableName, KeyIDCol);
                var command = db.Command;
                command.CommandText = keyLoad;
                command.Parameters.AddWithValue("@keyId", keyId);
                object keyObj = command.ExecuteScalar();
                // A missing id or a NULL KeyData column gives null.
                if (keyObj != null)
                {
                    key = keyObj.ToString();
                }
            }
            return key;
        }

        /// <summary>
        /// This method will add a specified key to the database.
        /// </summary>
        /// <param name="keyId">Key specificf to be saved in the database.</param>
        /// <param name="serializedKey">Contains all information required to decrypt any information encrypted
        /// using the key specifed using the keyId.</param>
        /// <returns>True if exactly one row was inserted</returns>
        public bool Save(string keyId, string serializedKey)
        {
            using (var db = GetDbContext())
            {
                string saveKey = string.Format(@"Insert into {0} ({1}, {2}) values (@keyId,@keyData)", KeyTableName, KeyIDCol, KeyDataCol);
                var command = db.Command;
                command.CommandText = saveKey;
                command.Parameters.AddWithValue("@keyId", keyId);
                command.Parameters.AddWithValue("@keyData", serializedKey);
                int rowsAffected = command.ExecuteNonQuery();
                if (rowsAffected == 1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// This method will check for the presence of a specified key in the database. If the key is found it
        /// will return true, if its not found it will return false.
        /// </summary>
        /// <param name="keyId">ID of the key that we need to check for in the database</param>
        /// <returns>True if the key is present, False if the key is not present</returns>
        public bool IsKeyPresent(string keyId)
        {
            int count;
            using (var db = GetDbContext())
            {
                string isKeyPresent = string.Format(@"Select count({0}) from {1} where {2}=@keyId", KeyIDCol, KeyTableName, KeyIDCol);
                var command = db.Command;
                command.CommandText = isKeyPresent;
                command.Parameters.AddWithValue("@keyId", keyId);
                // count is 0 or 1 because KeyId is the primary key.
                count = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.CurrentCulture);
            }

            if (count == 1)
                return true;
            else
                return false;
        }

        #endregion External Interface

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (_disposedValue)
                return;
            if (disposing)
            {
                // Ensure the DB connection is closed
                if (_globalContext != null)
                    _globalContext.Dispose();
            }

            _disposedValue = true;
        }

        /// <summary>
        /// This is a public method that will dispose the keyStorePath object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region Private Fields / Properties

        public string StorageDirectory;
        public string KeyFileName;
        public string ConnectionString { get; }

        // Locks
        private readonly object KeyDbLock = new object();

        // Constants
        private const long CurrentDbVersion = 1;
        private const string KeyStorageContainerExtension = "sqlite";
        private const string KeyStorageContainerName = "KeyStore";
        private const string KeyTableName = "KeyStoreDetails";
        private const string KeyIDCol = "KeyId";
        private const string KeyDataCol = "KeyData";
        // KeyData
        private const int MaxKeyLength = 1048576;
        private static readonly string KeyDataColType = @"varchar(" + MaxKeyLength + @")";
        private ISQLiteContext _globalContext;
        private bool _disposedValue = false; // To detect redundant calls

        #endregion Private Fields / Properties
    }
}
