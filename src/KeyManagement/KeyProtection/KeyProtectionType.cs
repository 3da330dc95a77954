/*
 * Ways a stored key is protected; the values are explicit, with None as 0 and LocalMachine as 2.
 */
namespace Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection
{
    public enum KeyProtectionType
    {
        None = 0,
        LocalMachine = 2,
    }
}
