/*
 * Tests the crypto provider, ProtectedByteArray and KeyProtectorFactory directly, with no key
 * storage involved. The fixed KeyBytes is the known plaintext, and each decrypted result is
 * compared against it. Each ProtectedByteArray gets a clone of it, so whatever the wrapper does
 * with its input leaves the shared expected value untouched.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.DBKeyManagement.Cryptography;
using Torritix.Remediation.DBKeyManagement.DataModels;
using Torritix.Remediation.DBKeyManagement.DataModels.Exceptions;
using Torritix.Remediation.DBKeyManagement.Interfaces;
using Torritix.Remediation.DBKeyManagement.KeyManagement.KeyProtection;
using Xunit;

namespace Torritix.Remediation.DBKeyManagement.Tests
{
    public class CryptographyTests
    {
        /// <summary>
        /// Bytes 1 through 32 (0x01 to 0x20), which is the same length as the keys the manager
        /// creates.
        /// </summary>
        private static readonly byte[] KeyBytes = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

        [Fact]
        public void Sha256HashGivesTheStandardDigest()
        {
            byte[] hash = new BouncyCastleCryptoProvider().Sha256Hash(Encoding.ASCII.GetBytes("abc"));

            // The hex string is the well-known SHA-256 digest of "abc", written in uppercase
            // without hyphens to match the output of BitConverter.ToString once its hyphens are
            // removed.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", BitConverter.ToString(hash).Replace("-", ""));
        }

        [Fact]
        public void GenerateRandomBytesGivesFreshBytesOfTheLength()
        {
            var provider = new BouncyCastleCryptoProvider();

            byte[] first = provider.GenerateRandomBytes(32);

            Assert.Equal(32, first.Length);
            // Two independent 32-byte draws match only with a chance of 2 to the power of -256, so
            // any match here means the output is not fresh.
            Assert.NotEqual(first, provider.GenerateRandomBytes(32));
        }

        [Fact]
        public void ProtectedByteArrayGivesBackItsBytesComparesEntropyAndKeepsNoPlaintext()
        {
            // The first two wrappers share both key and entropy, and the third differs only in its
            // entropy byte ({2} instead of {1}). This isolates the effect of entropy on Equals.
            using (var protectedBytes = new ProtectedByteArray((byte[])KeyBytes.Clone(), new byte[] { 1 }, DataProtectionScope.LocalMachine))
            using (var same = new ProtectedByteArray((byte[])KeyBytes.Clone(), new byte[] { 1 }, DataProtectionScope.LocalMachine))
            using (var otherEntropy = new ProtectedByteArray((byte[])KeyBytes.Clone(), new byte[] { 2 }, DataProtectionScope.LocalMachine))
            using (PinnedArray<byte> decrypted = protectedBytes.ToDecryptedBytes())
            {
                Assert.Equal(KeyBytes, decrypted.Data);
                Assert.True(protectedBytes.Equals(same));
                // Equal plaintext with different entropy compares unequal, so Equals takes the
                // entropy into account and does not compare the key alone.
                Assert.False(protectedBytes.Equals(otherEntropy));

                // Serializing must not write out the plaintext.
                var stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, protectedBytes);
                // The hyphenated hex of the key can only appear in the hyphenated hex of the
                // stream if all 32 key bytes occur there consecutively and in order.
                Assert.DoesNotContain(BitConverter.ToString(KeyBytes), BitConverter.ToString(stream.ToArray()));
            }
        }

        [Fact]
        public void FactoryGivesALocalMachineProtectorForADeviceContext()
        {
            var factory = new KeyProtectorFactory();
            using (var context = new SecurityContext(SecurityContextType.Device, EncryptionType.Aes256, HardwareSecurityType.None, new byte[] { 7, 7 }))
            {
                // Assert.Single fails if the device context yields no protector or more than one,
                // and otherwise returns that one protector.
                IKeyProtector protector = Assert.Single(factory.GetAllKeyProtectors(context));
                Assert.Equal(KeyProtectionType.LocalMachine, protector.Protection);

                // The key is protected with one instance and then unprotected with a separately
                // obtained LocalMachine protector for the same context. This shows the protected
                // bytes do not depend on the protector instance.
                byte[] protectedKey = protector.ProtectKey(new ProtectedByteArray((byte[])KeyBytes.Clone()));
                using (IKeyProtector other = factory.GetKeyProtector(KeyProtectionType.LocalMachine, context))
                using (ProtectedByteArray unprotected = other.UnprotectKey(protectedKey))
                using (PinnedArray<byte> decrypted = unprotected.ToDecryptedBytes())
                {
                    Assert.Equal(KeyBytes, decrypted.Data);
                }

                // Asking for protection type None under a device context throws rather than
                // returning a protector that does nothing.
                Assert.Throws<UnknownContextException>(() => factory.GetKeyProtector(KeyProtectionType.None, context));
            }

            // A context of type None, built without entropy, makes even the listing of protectors
            // throw.
            using (var none = new SecurityContext(SecurityContextType.None, EncryptionType.Aes256, HardwareSecurityType.None))
            {
                Assert.Throws<UnknownContextException>(() => factory.GetAllKeyProtectors(none));
            }
        }
    }
}
