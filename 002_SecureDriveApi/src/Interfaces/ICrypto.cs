/*
 * Declares key generation, signing, hashing, key derivation and encryption helpers that work over
 * strings and byte arrays.
 */
namespace SecureDrive.Api.Interfaces
{
    using System.Collections.Generic;
    public interface ICrypto
    {
        List<string> GenerateRSAPair();
        string ExportPEM(string PublicKey);
        byte[] SignChallenge(string PrivateKey, string Challenge);
        string HashString(string textToHash);
        string MD5Bytes(byte[] file, string encoding);
        /// <summary>
        /// The initialization vector is optional and defaults to null, as it does for Decrypt and
        /// EncryptString.
        /// </summary>
        byte[] Encrypt(byte[] data, byte[] key, byte[] InitializationVector = null);
        byte[] Decrypt(byte[] data, byte[] key, byte[] InitializationVector = null);
        byte[] HashBytes(byte[] data);
        byte[] Pbkdf2(string data, string salt);
        byte[] Hmac(byte[] data, byte[] key);
        byte[] GenerateRandomKey(int lenght);
        byte[] EncryptString(string data, byte[] key, byte[] InitializationVector = null);
    }
}
