/*
 * A loaded key: its ID, encryption type, protection type, and raw bytes held in a PinnedArray;
 * disposable.
 */
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.DBKeyManagement.Interfaces;
using Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement
{
    public interface IKey : IDisposable
    {
        string KeyId { get; }
        EncryptionType EncryptionType { get; }
        KeyProtectionType ProtectionType { get; }
        PinnedArray<byte> Bytes { get; }
    }
}
