/*
 * Tests DbKeyStorage on its own, with opaque string records. Query opens a separate SQLite
 * connection to KeyStore.sqlite in the store's directory. It is used to read the schema version
 * and to seed an older table layout before Initialize runs.
 */
using System.IO;
using Microsoft.Data.Sqlite;
using Torritix.Remediation.DBKeyManagement.DataModels.Exceptions;
using Torritix.Remediation.DBKeyManagement.KeyManagement.KeyStorage;
using Xunit;

namespace Torritix.Remediation.DBKeyManagement.Tests
{
    public class KeyStorageTests
    {
        /// <summary>
        /// Returns the first column of the first row, or null when there is none. SQLite integers
        /// come back as long, so the version checks compare with 1L.
        /// </summary>
        private static object Query(string directory, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(directory, "KeyStore.sqlite")))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void RejectsMissingDirectoryAndUseBeforeInitialize()
        {
            // A random name under the temporary path is never created, so Initialize throws
            // DirectoryNotFoundException.
            using (var storage = new DbKeyStorage(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())))
            {
                Assert.Throws<DirectoryNotFoundException>(() => storage.Initialize());
            }

            // The temporary path does exist, so this failure comes from skipping Initialize and
            // not from the directory.
            using (var storage = new DbKeyStorage(Path.GetTempPath()))
            {
                Assert.Throws<SecureStorageNotInitializedException>(() => storage.KeyExists("key1"));
            }
        }

        [Fact]
        public void SavesLoadsAndDeletesRecords()
        {
            using (var directory = new TempDirectory())
            using (var storage = new DbKeyStorage(directory.Path))
            {
                storage.Initialize();
                // A new store is stamped with schema version 1 in user_version.
                Assert.Equal(1L, Query(directory.Path, "PRAGMA user_version"));

                Assert.False(storage.KeyExists("key1"));
                // SaveKey returns true on success, and the record comes back exactly as stored,
                // since the storage does not interpret it.
                Assert.True(storage.SaveKey("key1", "{\"record\":1}"));
                Assert.True(storage.KeyExists("key1"));
                Assert.Equal("{\"record\":1}", storage.LoadKey("key1"));
                storage.DeleteKey("key1");
                Assert.False(storage.KeyExists("key1"));
            }
        }

        [Fact]
        public void RejectsStoredUnknownAndBlankIds()
        {
            using (var directory = new TempDirectory())
            using (var storage = new DbKeyStorage(directory.Path))
            {
                storage.Initialize();
                storage.SaveKey("key1", "record");

                Assert.Throws<KeyAlreadyExistsException>(() => storage.SaveKey("key1", "record"));
                Assert.Throws<KeyNotFoundException>(() => storage.DeleteKey("key2"));
                Assert.Throws<KeyNotFoundException>(() => storage.LoadKey("key2"));
                // An id that is only whitespace is rejected with ArgumentNullException before any
                // database work.
                Assert.Throws<ArgumentNullException>(() => storage.SaveKey(" ", "record"));
            }
        }

        [Fact]
        public void InitializeUpgradesAStoreWithoutKeyData()
        {
            using (var directory = new TempDirectory())
            {
                // This table has only KeyId and user_version stays at SQLite's default of 0, which
                // gives a store in the older layout that holds one row.
                Query(directory.Path, "CREATE TABLE KeyStoreDetails(KeyId varchar(255) PRIMARY KEY); INSERT INTO KeyStoreDetails VALUES ('old')");

                using (var storage = new DbKeyStorage(directory.Path))
                {
                    // Initialize upgrades this store to version 1 and keeps the existing id "old".
                    // New records saved afterwards store and load their data.
                    storage.Initialize();
                    Assert.Equal(1L, Query(directory.Path, "PRAGMA user_version"));
                    Assert.True(storage.KeyExists("old"));
                    Assert.True(storage.SaveKey("key1", "record"));
                    Assert.Equal("record", storage.LoadKey("key1"));
                }
            }
        }
    }
}
