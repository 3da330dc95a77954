/*
 * Runs a command-line round trip through the key store: it checks for exactly one directory
 * argument, opens the store there and creates a key under a device context with fixed entropy. It
 * then loads the key back, prints its id and both byte strings, deletes it and prints whether it
 * still exists. The exit code is 2 on a wrong argument count and 0 after a full run.
 */
using System.Text;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.DBKeyManagement.Cryptography;
using Torritix.Remediation.DBKeyManagement.DataModels;
using Torritix.Remediation.DBKeyManagement.Interfaces;
using Torritix.Remediation.DBKeyManagement.KeyManagement;
using Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection;
using Torritix.Remediation.DBKeyManagement.KeyManagement.KeyStorage;

namespace Example
{
    /// <summary>
    /// Creates a key in the key store of the given directory, loads it back, prints both and
    /// deletes it.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe DIRECTORY");
                return 2;
            }

            // The directory must already exist, because Initialize throws
            // DirectoryNotFoundException for a missing one.
            using (var storage = new DbKeyStorage(args[0]))
            using (var context = new SecurityContext(SecurityContextType.Device, EncryptionType.Aes256, HardwareSecurityType.None, Encoding.UTF8.GetBytes("example entropy")))
            {
                // Initialize must come before any other storage call, or the store throws
                // SecureStorageNotInitializedException.
                storage.Initialize();
                var manager = new KeyManager(storage, new BouncyCastleCryptoProvider(), new KeyProtectorFactory(), 32);

                // The Guid in "N" format adds 32 hex digits with no hyphens, so each run gets a
                // fresh id and does not collide with a key left in the store.
                string keyId = "example-" + Guid.NewGuid().ToString("N");
                // The usings are disposed in reverse order, so both PinnedArrays are cleared
                // before the keys are disposed, and the printing has to happen inside this block.
                using (IKey created = manager.CreateKey(context, keyId))
                using (IKey loaded = manager.LoadKey(keyId, context))
                using (PinnedArray<byte> createdBytes = created.Bytes)
                using (PinnedArray<byte> loadedBytes = loaded.Bytes)
                {
                    Console.WriteLine(loaded.KeyId);
                    // BitConverter writes hyphen-separated pairs, so removing the hyphens turns
                    // the 32 key bytes into 64 hex characters that can be compared with the next
                    // line.
                    Console.WriteLine(BitConverter.ToString(createdBytes.Data).Replace("-", ""));
                    Console.WriteLine(BitConverter.ToString(loadedBytes.Data).Replace("-", ""));
                }

                manager.DeleteKey(keyId);
                // After a successful DeleteKey this prints False.
                Console.WriteLine(manager.KeyExists(keyId));
            }

            return 0;
        }
    }
}
