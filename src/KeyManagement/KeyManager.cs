using System;
using System.Collections.Generic;
using Torritix.Remediation.DBKeyManagement.Cryptography;
using Torritix.Remediation.DBKeyManagement.DataModels;
using Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection;
using Torritix.Remediation.DBKeyManagement.DataModels.Exceptions;
using Torritix.Remediation.DBKeyManagement.Interfaces;
using Torritix.Remediation.DBKeyManagement.KeyManagement.KeyStorage;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement
{
    /// <summary>
    /// This is a method for managing key protection and key storage. This can be configured
    /// to utilize different key protection strategies or key storage options.
    /// </summary>
    public class KeyManager : IKeyManager, IDisposable
    {
        #region Public Constructors

        /// <summary>
        /// This is an instance of the key management class.
        /// </summary>
        /// <param name="keyStorage"></param>
        /// <param name="cryptoProvider"></param>
        /// <param name="keyProtFactory"></param>
        /// <param name="keySize"></param>
        public KeyManager(IKeyStorage keyStorage,
            ICryptoProvider cryptoProvider,
            IKeyProtectorFactory keyProtFactory,
            int keySize)
        {
            KeyStorage = keyStorage ?? throw new ArgumentNullException(nameof(keyStorage));
            CryptoProvider = cryptoProvider ?? throw new ArgumentNullException(nameof(cryptoProvider));
            KeyProtFactory = keyProtFactory ?? throw new ArgumentNullException(nameof(keyProtFactory));
            KeySize = keySize;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// This checks to see if a key by a certain ID({keyId}) is present.
        /// </summary>
        /// <param name="keyId">An ID to locate the key.</param>
        /// <returns>True if the key is present, otherwise false</returns>
        public bool KeyExists(string keyId)
        {
            return KeyStorage.KeyExists(keyId);
        }

        /// <summary>
        /// This method will take in a security context and a key ID. Using this information it
        /// will create the key, protect it, and store it in a specific key storage. The key will
        /// then be returned as an interface to the Key.
        /// </summary>
        /// <param name="context">Security context</param>
        /// <param name="KeyId">An ID to identify the key to be created.</param>
        /// <returns>An interface to the created key</returns>
        public IKey CreateKey(ISecurityContext context, string KeyId)
        {
            // Create the key
            var key = Key.CreateKey(keyId: KeyId, type: context.EncryptionType, cryptoProvider: CryptoProvider, keyLengthInBytes: KeySize);

            // Protect the key
            List<IKeyProtector> protectors;
            // Factory failures, including an unknown context type, are wrapped as
            // KeyCreationException.
            try
            {
                // This could be multiple protectors in the future
                protectors = KeyProtFactory.GetAllKeyProtectors(context);
            }
            catch (Exception ex)
            {
                throw new KeyCreationException(KeyId, ex);
            }

            // Protect the key and store it
            if (protectors != null && protectors.Count > 0)
            {
                // This could be multiple protectors in the future. Get the first one and quit.
                foreach (IKeyProtector protector in protectors)
                {
                    byte[] protectedKey = protector.ProtectKey(key.RawKey);
                    key.UpdateKeyData(protectedKey, protector.Protection);
                    break;
                }

                // Ensure the unused protectors are cleaned up
                protectors.ForEach(p => p.Dispose());
            }

            // Ensure the key protector provided a valid protection
            if (key.ProtectionType == KeyProtectionType.None)
            {
                throw new KeyCreationException(KeyId);
            }

            // Save the key
            try
            {
                // Storage refuses an id that already exists, so a duplicate id fails here as
                // KeySaveException.
                KeyStorage.SaveKey(key.KeyId, key.ToString());
            }
            catch (Exception ex)
            {
                throw new KeySaveException(key.KeyId, ex);
            }

            // Ensure the key was actually saved
            if (KeyExists(key.KeyId) == false)
            {
                throw new KeySaveException(key.KeyId);
            }

            return key;
        }

        /// <summary>
        /// This is a method to load a key from a key storage. THis method requires a
        /// security context and a key ID, Using this information it will try to load a
        /// key from a key storage and and deprotect the key using a key protection
        /// mechanism that's specified in the security context. An interface to the key will
        /// then be returned.
        /// </summary>
        /// <param name="keyId">An ID to identify the key to be created.</param>
        /// <param name="context">Security context</param>
        /// <returns>An interface to the loaded key</returns>
        public IKey LoadKey(string keyId, ISecurityContext context)
        {
            // Existence is checked first so a missing id gives KeyNotFoundException instead of a
            // wrapped load error.
            if (KeyExists(keyId) == false)
            {
                throw new DataModels.Exceptions.KeyNotFoundException(keyId);
            }

            // Get the protection information for the key
            Key key;
            try
            {
                // Load the key
                key = Key.LoadKey(this.KeyStorage.LoadKey(keyId), CryptoProvider);
                // Guards against the store returning a record whose embedded id differs from the
                // row id.
                if (key.KeyId != keyId) throw new Exception("Mismatched key Ids when loading. This should not happen in production!");
            }
            catch (Exception ex)
            {
                throw new KeyLoadException(keyId, ex);
            }

            // Get the key protector
            IKeyProtector protector = KeyProtFactory.GetKeyProtector(key.ProtectionType, context);

            // unprotect the key
            try
            {
                // Unprotect failures and hash mismatches are both reported as KeyLoadException.
                ProtectedByteArray unprotectedKey = protector.UnprotectKey(key.ProtectedKey);
                key.UpdateKeyData(unprotectedKey);
            }
            catch (Exception ex)
            {
                throw new KeyLoadException(keyId, ex);
            }
            finally
            {
                protector.Dispose();
            }

            return key;
        }

        /// <summary>
        /// This method will delete the key with the given Id from the key storage.
        /// </summary>
        /// <param name="keyId"></param>
        public void DeleteKey(string keyId)
        {
            KeyStorage.DeleteKey(keyId);
        }

        #endregion Public Methods

        #region IDisposable Support

        /// <summary>
        /// Holds no unmanaged state itself; storage and factory are not disposed here and remain
        /// owned by the caller.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
        }

        #endregion IDisposable Support

        #region Public Dispose

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion Public Dispose

        #region Private Fields / Properties

        private readonly IKeyStorage KeyStorage;
        private readonly ICryptoProvider CryptoProvider;
        private readonly IKeyProtectorFactory KeyProtFactory;
        private readonly int KeySize;
        private bool _disposedValue = false; // To detect redundant calls

        #endregion Private Fields / Properties
    }
}
