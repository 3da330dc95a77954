/*
 * Holds the settings of a security context: its context, encryption and hardware types, plus an
 * optional key entropy kept in a ProtectedByteArray. The entropy is handed over once at
 * construction and decrypted only when KeyEntropy is read. Dispose, or the finalizer if Dispose is
 * skipped, releases the protected copy.
 */
using System.Security.Cryptography;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.DBKeyManagement.Interfaces;

namespace Torritix.Remediation.DBKeyManagement.DataModels
{
    [Serializable]
    public class SecurityContext : ISecurityContext, IDisposable
    {
        private readonly ProtectedByteArray ProtectedEntropy;

        private bool disposedValue;

        public SecurityContext(SecurityContextType contextType, EncryptionType encryptionType, HardwareSecurityType hardwareType, byte[] keyEntropy = null)
        {
            ContextType = contextType;
            EncryptionType = encryptionType;
            HardwareSecurityType = hardwareType;
            // Without entropy the protected field stays null and KeyEntropy returns null.
            if (keyEntropy != null)
            {
                ProtectedEntropy = new ProtectedByteArray(keyEntropy, null, DataProtectionScope.LocalMachine);
            }
        }

        public SecurityContextType ContextType { get; private set; }
        public EncryptionType EncryptionType { get; private set; }
        public HardwareSecurityType HardwareSecurityType { get; private set; }
        /// <summary>
        /// Each read decrypts again and wraps the bytes in a new PinnedArray, so every call yields
        /// a separate array.
        /// </summary>
        public PinnedArray<byte> KeyEntropy => ProtectedEntropy != null ? new PinnedArray<byte>(ProtectedEntropy.ToDecryptedBytes()) : null;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // free unmanaged resources (unmanaged objects)
                ProtectedEntropy?.Dispose();
                // The flag makes repeated Dispose calls no-ops, so the protected entropy is
                // disposed once.
                disposedValue = true;
            }
        }

        ~SecurityContext()
        {
             // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
             Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
