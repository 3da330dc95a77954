/*
 * Runs KeyManager end to end over a real DbKeyStorage in a temporary directory. xUnit builds a new
 * class instance for each test, so each test gets an empty directory and a freshly initialized
 * store. Dispose closes the storage before removing the directory, so the database file is
 * released first.
 */
using System.Text;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.DBKeyManagement.Cryptography;
using Torritix.Remediation.DBKeyManagement.DataModels;
using Torritix.Remediation.DBKeyManagement.DataModels.Exceptions;
using Torritix.Remediation.DBKeyManagement.Interfaces;
using Torritix.Remediation.DBKeyManagement.KeyManagement;
using Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection;
using Torritix.Remediation.DBKeyManagement.KeyManagement.KeyStorage;
using Xunit;

namespace Torritix.Remediation.DBKeyManagement.Tests
{
    public class KeyManagerTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the directory exists by the time
        /// the storage is built on its path.
        /// </summary>
        private readonly TempDirectory Directory = new TempDirectory();
        private readonly DbKeyStorage Storage;
        private readonly KeyManager Manager;

        public KeyManagerTests()
        {
            Storage = new DbKeyStorage(Directory.Path);
            Storage.Initialize();
            // The 32 passed here is the length CreatedKeyLoadsBackByteForByte expects for the
            // created key's bytes.
            Manager = new KeyManager(Storage, new BouncyCastleCryptoProvider(), new KeyProtectorFactory(), 32);
        }

        public void Dispose()
        {
            Storage.Dispose();
            Directory.Dispose();
        }

        /// <summary>
        /// Only the context type and entropy vary between tests. Different strings give different
        /// UTF-8 entropy, and that is what makes a load under another context fail.
        /// </summary>
        private static SecurityContext Context(SecurityContextType type, string entropy)
        {
            return new SecurityContext(type, EncryptionType.Aes256, HardwareSecurityType.None, Encoding.UTF8.GetBytes(entropy));
        }

        [Fact]
        public void CreatedKeyLoadsBackByteForByte()
        {
            using (SecurityContext context = Context(SecurityContextType.Device, "entropy"))
            using (IKey created = Manager.CreateKey(context, "key1"))
            using (IKey loaded = Manager.LoadKey("key1", context))
            using (PinnedArray<byte> createdBytes = created.Bytes)
            using (PinnedArray<byte> loadedBytes = loaded.Bytes)
            {
                Assert.Equal(32, createdBytes.Data.Length);
                // The loaded key must match the created key byte for byte, which shows storing and
                // then unprotecting the key loses nothing.
                Assert.Equal(createdBytes.Data, loadedBytes.Data);
                Assert.Equal("key1", loaded.KeyId);
            }
        }

        [Fact]
        public void CreateKeyRejectsUnknownContextAndStoredId()
        {
            using (SecurityContext none = Context(SecurityContextType.None, "entropy"))
            using (SecurityContext context = Context(SecurityContextType.Device, "entropy"))
            {
                // A context of type None fails at creation with KeyCreationException. The same id
                // is still free on the next line, which creates it successfully.
                Assert.Throws<KeyCreationException>(() => Manager.CreateKey(none, "key1"));
                Manager.CreateKey(context, "key1").Dispose();
                // A second create with a stored id fails with KeySaveException from the manager,
                // whereas the storage itself reports KeyAlreadyExistsException for the same case.
                Assert.Throws<KeySaveException>(() => Manager.CreateKey(context, "key1"));
            }
        }

        [Fact]
        public void LoadKeyRejectsOtherEntropyAndUnknownId()
        {
            using (SecurityContext context = Context(SecurityContextType.Device, "entropy"))
            using (SecurityContext other = Context(SecurityContextType.Device, "other entropy"))
            {
                Manager.CreateKey(context, "key1").Dispose();
                // Same type but different entropy: the stored key cannot be unprotected, and the
                // manager reports this as KeyLoadException rather than returning wrong bytes.
                Assert.Throws<KeyLoadException>(() => Manager.LoadKey("key1", other));
                // The exception type is qualified so the library's KeyNotFoundException is used
                // and not the framework type of the same name.
                Assert.Throws<DataModels.Exceptions.KeyNotFoundException>(() => Manager.LoadKey("key2", context));
            }
        }

        [Fact]
        public void DeletedKeyNoLongerExists()
        {
            using (SecurityContext context = Context(SecurityContextType.Device, "entropy"))
            {
                Manager.CreateKey(context, "key1").Dispose();
                Assert.True(Manager.KeyExists("key1"));
                Manager.DeleteKey("key1");
                Assert.False(Manager.KeyExists("key1"));
            }
        }
    }
}
