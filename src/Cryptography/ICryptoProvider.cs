/*
 * Contract for random byte generation and SHA-256 hashing of byte arrays.
 */
namespace Torritix.Remediation.DBKeyManagement.Cryptography
{
    public interface ICryptoProvider
    {
        byte[] GenerateRandomBytes(int numBytes);
        byte[] Sha256Hash(byte[] input);
    }
}
