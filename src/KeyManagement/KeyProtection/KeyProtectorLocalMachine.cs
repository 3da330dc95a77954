/*
 * Wraps and unwraps key material with DPAPI at machine scope, optionally mixing in entropy given
 * at construction. The entropy is kept DPAPI-protected and decrypted only for the length of each
 * call, inside a PinnedArray that is disposed afterwards. ProtectKey turns the plaintext inside a
 * ProtectedByteArray into a blob for storage, and UnprotectKey reverses this, returning the
 * plaintext re-protected in a new ProtectedByteArray. The same entropy must be present for both
 * directions, or DPAPI cannot unprotect the blob.
 */
using Torritix.Remediation.DBKeyManagement.DataModels;
using System;
using System.Security.Cryptography;
using Helper = Torritix.Client.Framework.Helper;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection
{
    /// <summary>
    /// This (as with other implementers of IKeyProtector) wraps an implementation
    /// of a key protection mechanism.  @see <see cref="IKeyProtector"/>.
    /// </summary>
    internal class KeyProtectorLocalMachine : IKeyProtector, IDisposable
    {
        #region Public Constructors

        /// <summary>
        /// This is a key protector for protecting data with Local Machine scope.
        /// </summary>
        /// <param name="optionalEntropy"></param>
        public KeyProtectorLocalMachine(byte[] optionalEntropy)
        {
            // If entropy is provided, protect it
            if (optionalEntropy != null)
            {
                // With null entropy the field stays null, and both calls pass null entropy to
                // DPAPI.
                ProtectedEntropy = new ProtectedByteArray(optionalEntropy, null, DataProtectionScope.LocalMachine);
            }
        }

        #endregion Public Constructors

        public KeyProtectionType Protection { get => KeyProtectionType.LocalMachine; }


        #region Public Methods

        public byte[] ProtectKey(ProtectedByteArray unprotectedKey)
        {
            using (Helper.PinnedArray<byte> unencryptedKey = unprotectedKey.ToDecryptedBytes())
            {
                using (Helper.PinnedArray<byte> entropy = ProtectedEntropy?.ToDecryptedBytes())
                {
                    // Machine scope lets any process on the same machine unprotect the result,
                    // given the same entropy.
                    return ProtectedData.Protect(unencryptedKey.Data, entropy?.Data, DataProtectionScope.LocalMachine);
                }
            }
        }

        public ProtectedByteArray UnprotectKey(byte[] protectedKey)
        {
            using (Helper.PinnedArray<byte> entropy = ProtectedEntropy?.ToDecryptedBytes())
            {
                // The caller owns the returned array and is responsible for disposing it.
                return new ProtectedByteArray(ProtectedData.Unprotect(protectedKey, entropy?.Data, DataProtectionScope.LocalMachine));
            }
        }

        #endregion Public Methods

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only this protector's protected copy of the entropy is cleared; the array passed
                // to the constructor is left as it was.
                ProtectedEntropy?.Dispose();

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support

        #region Private Fields

        private readonly ProtectedByteArray ProtectedEntropy;
        private bool disposedValue;

        #endregion Private Fields
    }
}
