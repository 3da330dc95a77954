/*
 * Converts a key between its in-memory ProtectedByteArray form and stored protected bytes, and
 * reports which KeyProtectionType it applies.
 */
using Torritix.Remediation.DBKeyManagement.DataModels;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection
{
    public interface IKeyProtector : IDisposable
    {
        KeyProtectionType Protection { get; }
        byte[] ProtectKey(ProtectedByteArray unprotectedKey);
        ProtectedByteArray UnprotectKey(byte[] protectedKey);
    }
}
