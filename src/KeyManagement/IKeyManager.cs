using Torritix.Remediation.DBKeyManagement.Interfaces;

namespace Torritix.Remediation.DBKeyManagement.KeyManagement
{
    /// <summary>
    /// It manages key stored in a key database
    /// </summary>
    public interface IKeyManager : IDisposable
    {
        /// <summary>
        /// Determines if a particular key exists in the stored db
        /// </summary>
        /// <param name="keyId">Name of a key to be find</param>
        /// <returns>true: if key exists already, false: if key doesnt exists</returns>
        bool KeyExists(string keyId);

        /// <summary>
        /// Create a key with the name in the user Keydb file
        /// </summary>
        /// <param name="KeyId">name of the key to be creatd</param>
        /// <returns></returns>
        IKey CreateKey(ISecurityContext context, string KeyId);

        /// <summary>
        /// Loads a key with matching name from the user's Keydb file. Should throw an exception if failed
        /// </summary>
        /// <param name="keyId">Name of a key for which the key needs to be found</param>
        /// <returns> IKey object</returns>
        IKey LoadKey(string keyId, ISecurityContext context);

        /// <summary>
        /// Delete a key permanently from the user's Keydb
        /// </summary>
        /// <param name="keyId"> Name of the key to be deleted</param>
        void DeleteKey(string keyId);

    }
}
