/*
 * Hardware security options for a context; the sole member is None.
 */
namespace Torritix.Remediation.DBKeyManagement.Interfaces
{
    public enum HardwareSecurityType
    {
        None
    }
}
