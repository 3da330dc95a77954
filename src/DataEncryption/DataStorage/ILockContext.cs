/*
 * Disposable lock handle: Lock acquires it, and disposing the handle releases it.
 */
namespace Torritix.Remediation.DBKeyManagement.DataEncryption.DataStorage
{
    internal interface ILockContext : IDisposable
    {
        void Lock();

    }
}
