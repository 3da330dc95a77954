using System;
using System.Linq;
using System.Security.Cryptography;
using Helper = Torritix.Client.Framework.Helper;

namespace Torritix.Remediation.DBKeyManagement.DataModels
{
    /// <summary>
    /// Holds a protected (encrypted) byte array with additional helpers to convert the byte
    /// array to and from encrypted and decrypted forms.  Decrypted forms are returned as
    /// a pinned memory array that will be cleared when the message is disposed.
    /// </summary>
    [Serializable]
    public class ProtectedByteArray : IDisposable
    {
        #region Public Constructors

        /// <summary>
        /// This creates a protected array that contains an unprotected byte array.
        /// </summary>
        /// <param name="unencryptedData">unencrypted data to be protected</param>
        public ProtectedByteArray(byte[] unencryptedData) : this(unencryptedData, null, DataProtectionScope.LocalMachine)
        {
        }

        /// <summary>
        /// This creates a protected byte array from an unencrypted byte array.
        /// </summary>
        /// <param name="unencryptedData">unencrypted data to be protected</param>
        /// <param name="entropy">entropy for protecting the array</param>
        /// <param name="scope">scope for protection</param>
        public ProtectedByteArray(byte[] unencryptedData, byte[] entropy, DataProtectionScope scope)
        {
            if (unencryptedData == null)
            {
                throw new ArgumentNullException(nameof(unencryptedData));
            }

            _entropy = entropy;
            _scope = scope;

            // Clone the bytes
            _encryptedData = new byte[unencryptedData.Length];
            unsafe
            {
                fixed (byte* inbytes = unencryptedData)
                {
                    // The buffer allocated above is replaced by DPAPI's output; only the encrypted
                    // copy is used for decryption.
                    _encryptedData = ProtectedData.Protect(unencryptedData, entropy, scope);
                }
            }
        }

        #endregion Public Constructors

        #region Equality

        /// <summary>
        /// Generates a hash code from the protection scope, which equal instances share; the
        /// plaintext is not kept to hash.
        ///
        /// We must explicitly override this method when overriding Equals
        /// to avoid warning CS0659.
        /// </summary>
        /// <returns>hash code of the protection scope</returns>
        public override int GetHashCode()
        {
            return _scope.GetHashCode();
        }

        /// <summary>
        /// This method is the equality operator, which compares the decrypted data of
        /// this message with the decrypted data of another message.  entropy is compared
        /// as well.
        /// </summary>
        /// <param name="obj">the object to compare to</param>
        /// <returns>TRUE if the objects are equal, FALSE otherwise</returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            ProtectedByteArray other = obj as ProtectedByteArray;
            if(other == null) return false;

            using (var raw = ToDecryptedBytes())
            using (var otherRaw = other.ToDecryptedBytes())
            {
                // Compares the two pinned copies with PinnedArray.Equals, then requires the same
                // scope and identical entropy.
                if (!raw.Equals(otherRaw) || !this._scope.Equals(other._scope))
                    return false;

                if (this._entropy != null && other._entropy != null)
                {
                    return this._entropy.SequenceEqual(other._entropy);
                }
                else
                {
                    return (this._entropy == null && other._entropy == null);
                }
            }
        }

        #endregion Equality

        #region IDisposable Support

        /// <summary>
        /// This method will return the plaintext of this message.  The decrypted value is
        /// returned as a Pinned Array so that it will be unpinned automatically when
        /// the value goes out of scope.
        /// </summary>
        /// <returns>plaintext value</returns>
        public Helper.PinnedArray<byte> ToDecryptedBytes()
        {
            // Every call decrypts again; the caller must dispose the result to release and clear
            // the plaintext copy.
            try
            {
                byte[] decryptedValue = ProtectedData.Unprotect(_encryptedData, _entropy, _scope);
                return new Helper.PinnedArray<byte>(decryptedValue);
            }
            finally
            {
                // Reprotect it
                ProtectedData.Protect(_encryptedData, null, _scope);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (_encryptedData != null)
                {
                    Array.Clear(_encryptedData, 0, _encryptedData.Length);
                    _encryptedData = null;
                }

                // With null entropy this returns before setting _disposedValue, so a second
                // Dispose clears the already null data again.
                if (_entropy == null)
                    return;

                Array.Clear(_entropy, 0, _entropy.Length);
                _entropy = null;
                _disposedValue = true;
            }
        }

        ~ProtectedByteArray()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support

        #region Private Fields

        // Byte array storing encrypted data.
        private byte[] _encryptedData;

        private byte[] _entropy;

        // Scope for DPAPI protection.
        private DataProtectionScope _scope;

        private bool _disposedValue = false; // To detect redundant calls

        #endregion Private Fields
    }
}
