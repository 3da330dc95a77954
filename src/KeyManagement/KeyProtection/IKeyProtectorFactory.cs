/*
 * Supplies key protectors for a security context, either all of them or the one matching a given
 * KeyProtectionType.
 */
using System.Collections.Generic;
using Torritix.Remediation.DBKeyManagement.Interfaces;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection
{
    public interface IKeyProtectorFactory
    {
        List<IKeyProtector> GetAllKeyProtectors(ISecurityContext context);
        IKeyProtector GetKeyProtector(KeyProtectionType keyProtection, ISecurityContext context);
    }
}
