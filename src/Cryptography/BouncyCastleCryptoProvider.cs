/*
 * Supplies the two crypto primitives of ICryptoProvider: random bytes from the .NET
 * RandomNumberGenerator and SHA-256 digests computed with Bouncy Castle's Sha256Digest.
 */
using Org.BouncyCastle.Crypto.Digests;
using System.Security.Cryptography;

namespace Torritix.Remediation.DBKeyManagement.Cryptography
{
    public class BouncyCastleCryptoProvider : ICryptoProvider
    {
        public BouncyCastleCryptoProvider()
        {
        }

        public byte[] GenerateRandomBytes(int numBytes)
        {
            // numBytes sets the result length, so zero gives an empty array and a negative count
            // throws before any bytes are drawn.
            byte[] output = new byte[numBytes];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(output);
                return output;
            }
        }

        public byte[] Sha256Hash(byte[] input)
        {
            byte[] output = null;
            Sha256Digest sha256Digest = new();

            if (sha256Digest != null)
            {
                // SHA-256 produces 256 bits, so 32 bytes; DoFinal writes them from offset 0.
                output = new byte[256 / 8];
                sha256Digest.BlockUpdate(input, 0, input.Length);
                sha256Digest.DoFinal(output, 0);
            }

            return output;

        }
    }
}
