/*
 * Kinds of security context; the members are None and Device.
 */
namespace Torritix.Remediation.DBKeyManagement.Interfaces
{
    public enum SecurityContextType
    {
        None,
        Device
    }
}
