/*
 * Encryption algorithms a context or key can name; Aes256 is the only member.
 */
namespace Torritix.Remediation.DBKeyManagement.Interfaces
{
    public enum EncryptionType
    {
        Aes256
    }
}
