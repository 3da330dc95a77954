/*
 * Represents one symmetric key as two parts: serializable metadata (id, encryption type,
 * protection type, wrapped key bytes and a SHA-256 hash of the plaintext) in the nested KeyData,
 * and the plaintext key held in DPAPI-protected memory. CreateKey generates random bytes and
 * records their hash, while LoadKey rebuilds only the metadata from JSON and leaves the plaintext
 * empty until UpdateKeyData(ProtectedByteArray) supplies one whose hash matches. The other
 * UpdateKeyData overload records the wrapped form a protector produced, and ToString writes the
 * metadata as JSON for storage, so the plaintext is never part of the stored text.
 */
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.DBKeyManagement.Cryptography;
using Torritix.Remediation.DBKeyManagement.DataModels;
using Torritix.Remediation.DBKeyManagement.DataModels.Exceptions;
using Torritix.Remediation.DBKeyManagement.Interfaces;
using Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement
{
    internal class Key : IKey, IDisposable
    {
        #region Constructors

        /// <summary>
        /// The length is stored before construction because the private constructor calls
        /// GenerateKey, which reads it; for example, keyLengthInBytes of 32 with type Aes256 yields
        /// 32 random bytes.
        /// </summary>
        public static Key CreateKey(string keyId, EncryptionType type, ICryptoProvider cryptoProvider, int keyLengthInBytes)
        {
            // Aes256Bytes is static per thread, so the value set by this thread's most recent
            // CreateKey call is what GenerateKey reads.
            Aes256Bytes = keyLengthInBytes;
            return new Key(keyId, type, cryptoProvider);
        }

        /// <summary>
        /// The returned key carries metadata only; RawKey and Bytes stay null until UpdateKeyData
        /// is given the unwrapped plaintext.
        /// </summary>
        public static Key LoadKey(string serializedKey, ICryptoProvider cryptoProvider)
        {
            return new Key(serializedKey, cryptoProvider);
        }

        #endregion Constructors

        #region Public Properties

        public string KeyId
        {
            get
            {
                return _keyData.KeyId;
            }
        }

        public EncryptionType EncryptionType
        {
            get
            {
                return _keyData.EncryptionType;
            }
        }

        public KeyProtectionType ProtectionType
        {
            get
            {
                return _keyData.ProtectionType;
            }
        }

        public byte[] ProtectedKey
        {
            get
            {
                return _keyData.ProtectedKey;
            }
        }

        public ProtectedByteArray RawKey
        {
            get
            {
                return _rawKey;
            }
        }

        /// <summary>
        /// Each read decrypts again into a new PinnedArray, which the caller should dispose; it is
        /// null while no raw key has been set.
        /// </summary>
        public PinnedArray<byte> Bytes
        {
            get
            {
                return _rawKey?.ToDecryptedBytes();
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override string ToString()
        {
            return Serialize();
        }

        /// <summary>
        /// The plaintext is accepted only if its SHA-256 hash equals the hash recorded at creation,
        /// so unwrapping with the wrong protector or entropy ends in KeyUnwrapException rather than
        /// a silently different key. The array is kept by reference and later disposed by this key.
        /// </summary>
        public void UpdateKeyData(ProtectedByteArray unprotectedKeyData)
        {
            if (unprotectedKeyData == null)
            {
                throw new ArgumentNullException(nameof(unprotectedKeyData));
            }

            using (PinnedArray<byte> unprotectedRawKey = unprotectedKeyData.ToDecryptedBytes())
            {
                var keyHash = CryptoProvider.Sha256Hash(unprotectedRawKey.Data);
                if (!keyHash.SequenceEqual(_keyData.KeyHash))
                {
                    throw new KeyUnwrapException(_keyData.KeyId);
                }

                _rawKey = unprotectedKeyData;
            }
        }

        /// <summary>
        /// Only the wrapped bytes and protection type change here; the hash and raw key stay as
        /// they are, and Serialize persists these two values.
        /// </summary>
        public void UpdateKeyData(byte[] protectedKeyData, KeyProtectionType keyProtection)
        {
            _keyData.ProtectedKey = protectedKeyData;
            _keyData.ProtectionType = keyProtection;
        }

        #endregion Public Methods

        #region Private Constructors

        private Key(string serializedKey, ICryptoProvider cryptoProvider)
        {
            CryptoProvider = cryptoProvider ?? throw new ArgumentNullException(nameof(cryptoProvider));
            Deserialize(serializedKey);
        }

        /// <summary>
        /// The hash is taken from the freshly generated plaintext and kept in KeyData so that a
        /// later load can check the unwrapped key against it.
        /// </summary>
        private Key(string keyId, EncryptionType type, ICryptoProvider cryptoProvider)
        {
            _keyData.KeyId = keyId ?? throw new ArgumentNullException(nameof(keyId));
            CryptoProvider = cryptoProvider ?? throw new ArgumentNullException(nameof(cryptoProvider));
            _keyData.EncryptionType = type;

            // Generate the key and perform the hash
            _rawKey = new ProtectedByteArray(GenerateKey());
            using (PinnedArray<byte> unprotectedRawKey = _rawKey.ToDecryptedBytes())
            {
                _keyData.KeyHash = CryptoProvider.Sha256Hash(unprotectedRawKey.Data);
            }
        }

        #endregion Private Constructors

        #region Private Methods

        private void Deserialize(string serializedKey)
        {
            // Read data into a Memory stream
            using (MemoryStream keyStream = new MemoryStream(Encoding.UTF8.GetBytes(serializedKey)))
            {
                // Read the keystore object.
                _keyData = (KeyData)_serializer.ReadObject(keyStream);
            }
        }

        private string Serialize()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                _serializer.WriteObject(ms, _keyData);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Only Aes256 is handled; any other type throws, which aborts construction of the key.
        /// </summary>
        private byte[] GenerateKey()
        {
            if (_keyData.EncryptionType == EncryptionType.Aes256)
            {
                return CryptoProvider.GenerateRandomBytes(Aes256Bytes);
            }
            else throw new Exception(_keyData.EncryptionType.ToString() + " is not a known key type. Could not generate key.");
        }

        #endregion Private Methods

        #region IDisposable Support

        /// <summary>
        /// When disposing, the metadata and serializer references are dropped; the raw key's
        /// encrypted buffer is zeroed through its own Dispose in either case.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _keyData = null;
                    _serializer = null;
                }

                // Clear it only if it was initialized.
                _rawKey?.Dispose();
                disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Key()
        {
            Dispose(false);
        }

        #endregion IDisposable Support

        #region Private Fields

        /// <summary>
        /// Only these members go into the JSON, so a stored key holds the wrapped form and a hash
        /// but never the plaintext.
        /// </summary>
        [DataContract]
        internal class KeyData
        {
            [DataMember]
            public string KeyId { get; set; }

            [DataMember]
            public byte[] ProtectedKey { get; set; }

            [DataMember]
            public byte[] KeyHash { get; set; }

            [DataMember]
            public EncryptionType EncryptionType { get; set; }

            [DataMember]
            public KeyProtectionType ProtectionType { get; set; }
        }

        private readonly ICryptoProvider CryptoProvider;
        /// <summary>
        /// One serializer per instance handles both reading and writing KeyData as JSON.
        /// </summary>
        private DataContractJsonSerializer _serializer = new DataContractJsonSerializer(typeof(KeyData));
        private KeyData _keyData = new KeyData();
        private ProtectedByteArray _rawKey = null;
        [ThreadStatic]
        private static int Aes256Bytes;
        private bool disposedValue;

        #endregion Private Fields
    }
}
