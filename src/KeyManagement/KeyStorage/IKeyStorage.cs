using Torritix.Remediation.DBKeyManagement.DataModels.Exceptions;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement.KeyStorage
{
    /// <summary>
    /// Storage backend for serialized keys addressed by id.
    /// </summary>
    public interface IKeyStorage : IDisposable
    {
        /// <summary>
        /// Names the backend in use.
        /// </summary>
        string StorageType { get; }
        bool KeyExists(string keyId);
        bool SaveKey(string keyId, string serializedKey);
        string LoadKey(string keyId);
        void DeleteKey(string keyId);
        /// <summary>
        /// Initializes the storage provider and performs any setup actions as needed.
        /// Throws <see cref="SecureStorageNotInitializedException"/> if initialization fails.
        /// </summary>
        /// <exception cref="SecureStorageNotInitializedException"></exception>
        void Initialize();
    }
}
