using Torritix.Remediation.DBKeyManagement.KeyManagement.DataAccess;
using Torritix.Remediation.DBKeyManagement.DataModels.Exceptions;
using System.IO;
using System;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement.KeyStorage
{
    /// <summary>
    /// This class is responsible for storing the key in a sqlite database.
    /// </summary>
    public class DbKeyStorage : IKeyStorage, IDisposable
    {
        private IKeyAccess _keyAccess;
        private readonly string KeyDirectory;
        private bool _disposedValue = false;

        #region Public Properties

        /// <summary>
        /// Label identifying this storage.
        /// </summary>
        public string StorageType { get => nameof(DbKeyStorage); }

        #endregion Public Properties

        #region Constructors

        public DbKeyStorage(string keyDirectory)
        {
            KeyDirectory = keyDirectory;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Initialize Database Key Storage container in the existing key directory.
        /// </summary>
        public void Initialize()
        {
            // Validate storage path exists
            if (KeyDirectory == null || string.IsNullOrEmpty(KeyDirectory)) throw new NullReferenceException("_KeyDirectory is null or empty");

            DirectoryInfo dirInfo = new DirectoryInfo(KeyDirectory);
            if (!dirInfo.Exists)
            {
                // The directory is never created here; it must already exist.
                throw new DirectoryNotFoundException(@"Directory " + dirInfo.FullName + " provided for DB data storage does not exist.");
            }

            _keyAccess = new KeyAccess(dirInfo.FullName);
        }

        /// <summary>
        /// Deletes the key with the given Id, from the database
        /// </summary>
        /// <param name="keyId"></param>
        public void DeleteKey(string keyId)
        {
            if (string.IsNullOrWhiteSpace(keyId))
            {
                throw new ArgumentNullException(nameof(keyId));
            }

            // Checks first so a missing id gives KeyNotFoundException rather than the no-rows
            // error from the delete.
            if (KeyExists(keyId) == false)
            {
                throw new KeyNotFoundException(keyId);
            }

            try
            {
                _keyAccess.Delete(keyId);
            }
            catch (Exception ex)
            {
                // Delete failures are reported as KeyLoadException.
                throw new KeyLoadException(keyId, ex);
            }
        }

        /// <summary>
        /// This checks to see if a given key is there in the current DB storage.
        /// </summary>
        /// <param name="keyId">Key ID of the Key</param>
        /// <returns>Boolean value indicating the presence of a key</returns>
        public bool KeyExists(string keyId)
        {
            // Blank or whitespace ids are rejected here, so every public method taking an id
            // rejects them too.
            if (string.IsNullOrWhiteSpace(keyId))
            {
                throw new ArgumentNullException(nameof(keyId));
            }

            // If a KeyAccess does not exist the storage object has not been initialized
            if (_keyAccess == null)
            {
                throw new SecureStorageNotInitializedException();
            }

            return _keyAccess.IsKeyPresent(keyId);
        }

        /// <summary>
        /// This method load a particular key from a data base and returns it.
        /// </summary>
        /// <param name="keyId">Key ID of the Key that we want loaded.</param>
        /// <returns>Serialized key corresponding to the Key ID</returns>
        public string LoadKey(string keyId)
        {
            if (string.IsNullOrWhiteSpace(keyId))
            {
                throw new ArgumentNullException(nameof(keyId));
            }

            if (KeyExists(keyId) == false)
            {
                throw new KeyNotFoundException(keyId);
            }

            try
            {
                return _keyAccess.Load(keyId);
            }
            catch (Exception ex)
            {
                throw new KeyLoadException(keyId, ex);
            }
        }

        /// <summary>
        /// This method will add a new key to the DB.
        /// </summary>
        /// <param name="keyId">Key ID of the Key that we want to store.</param>
        /// <param name="serializedKey">The serialized data related to the key.</param>
        /// <returns>True if the key was saved</returns>
        public bool SaveKey(string keyId, string serializedKey)
        {
            if (string.IsNullOrWhiteSpace(keyId))
            {
                throw new ArgumentNullException(nameof(keyId));
            }

            if (string.IsNullOrWhiteSpace(serializedKey))
            {
                throw new ArgumentNullException(nameof(serializedKey));
            }

            // Cannot re-save a key
            if (KeyExists(keyId))
            {
                throw new KeyAlreadyExistsException(keyId);
            }

            try
            {
                // May return false if the insert affected no row; callers must check the result.
                return _keyAccess.Save(keyId, serializedKey);
            }
            catch (Exception ex)
            {
                throw new KeySaveException(keyId, ex);
            }
        }

        #endregion Public Methods

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Dispose of the key access driver
                    if (_keyAccess != null)
                        _keyAccess.Dispose();
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Public method to dispose the class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion IDisposable Support
    }
}
