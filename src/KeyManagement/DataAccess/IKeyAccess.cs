/*
 * Internal store of serialized keys by string ID, with save, load, delete and presence check;
 * disposable.
 */
namespace Torritix.Remediation.DBKeyManagement.KeyManagement.DataAccess
{
    internal interface IKeyAccess : IDisposable
    {
        bool Save(string keyId, string serializedKey);
        string Load(string keyId);
        void Delete(string keyId);
        bool IsKeyPresent(string keyId);
    }
}
