/*
 * Read-only view of a security context: its type, encryption, hardware setting and optional key
 * entropy as a pinned byte array; disposable.
 */
using Torritix.Client.Framework.Helper;

namespace Torritix.Remediation.DBKeyManagement.Interfaces
{
    public interface ISecurityContext : IDisposable
    {
        SecurityContextType ContextType { get; }
        EncryptionType EncryptionType { get; }
        HardwareSecurityType HardwareSecurityType { get; }
        PinnedArray<byte> KeyEntropy { get; }
    }
}
