/*
 * Implements the app's encryption, hashing, signing and key functions on .NET's built-in
 * cryptography, and the assembly attribute lets Xamarin.Forms DependencyService resolve it as
 * ICrypto. GenerateRSAPair creates keys as base64 strings. SignChallenge reads the private one
 * back, and ExportPEM wraps the public one. Encrypt writes a 16-byte IV followed by AES-CBC
 * ciphertext, and Decrypt takes its IV from that same layout.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SecureDrive.Api.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(SecureDrive.Crypto))]

namespace SecureDrive
{
    /// <summary>
    /// ICrypto with System.Security.Cryptography. RSA keys are strings: base64 of the
    /// SubjectPublicKeyInfo (public) and of the PKCS#8 key (private). AES output is IV(16) + ciphertext.
    /// </summary>
    public class Crypto : ICrypto
    {
        /// <summary>
        /// Round count for Pbkdf2. Changing it changes every derived key, so data keyed with the
        /// old value would no longer decrypt.
        /// </summary>
        private const int Pbkdf2Iterations = 10000;

        public List<string> GenerateRSAPair()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                // Index 0 holds the public key and index 1 the private key.
                return new List<string>() { Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()), Convert.ToBase64String(rsa.ExportPkcs8PrivateKey()) };
            }
        }

        public string ExportPEM(string PublicKey)
        {
            StringBuilder pem = new StringBuilder("-----BEGIN PUBLIC KEY-----\n");
            // Breaks the base64 text into 64-character lines. A 100-character key gives one line
            // of 64 and one of 36, each ending in "\n".
            for (int i = 0; i < PublicKey.Length; i += 64)
            {
                pem.Append(PublicKey, i, Math.Min(64, PublicKey.Length - i)).Append('\n');
            }
            return pem.Append("-----END PUBLIC KEY-----\n").ToString();
        }

        public byte[] SignChallenge(string PrivateKey, string Challenge)
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(PrivateKey), out _);
                // The signature is RSA PKCS#1 v1.5 over the SHA-256 of the challenge's UTF-8
                // bytes.
                return rsa.SignData(Encoding.UTF8.GetBytes(Challenge), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        public string HashString(string textToHash)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(textToHash)));
        }

        public string MD5Bytes(byte[] file, string encoding)
        {
            byte[] hash = MD5.HashData(file ?? new byte[0]);
            // Only the exact string "Base64" picks base64. Any other value gives lowercase hex,
            // whereas HashString's hex is uppercase.
            return encoding == "Base64" ? Convert.ToBase64String(hash) : Convert.ToHexString(hash).ToLowerInvariant();
        }

        public byte[] Encrypt(byte[] data, byte[] key, byte[] InitializationVector = null)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                // With no IV given, a fresh random 16-byte one is drawn on each call, so
                // encrypting the same data twice gives different output.
                aes.IV = InitializationVector ?? GenerateRandomKey(16);
                byte[] cipher = aes.EncryptCbc(data, aes.IV, PaddingMode.PKCS7);
                // PKCS7 always adds 1 to 16 bytes. So 20 bytes of data give 32 of ciphertext and
                // 48 of output, and 16 bytes of data also give 48.
                byte[] output = new byte[16 + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, output, 0, 16);
                Buffer.BlockCopy(cipher, 0, output, 16, cipher.Length);
                return output;
            }
        }

        public byte[] Decrypt(byte[] data, byte[] key, byte[] InitializationVector = null)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    return aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), new ReadOnlySpan<byte>(data, 0, 16), PaddingMode.PKCS7);
                }
            }
            catch (Exception)
            {
                // A wrong key or a malformed input gives null, never an exception.
                return null;
            }
        }

        public byte[] HashBytes(byte[] data)
        {
            return SHA256.HashData(data);
        }

        public byte[] Pbkdf2(string data, string salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(data, Encoding.UTF8.GetBytes(salt), Pbkdf2Iterations, HashAlgorithmName.SHA256, 32);
        }

        public byte[] Hmac(byte[] data, byte[] key)
        {
            return HMACSHA256.HashData(key, data);
        }

        public byte[] GenerateRandomKey(int lenght)
        {
            return RandomNumberGenerator.GetBytes(lenght);
        }

        public byte[] EncryptString(string data, byte[] key, byte[] InitializationVector = null)
        {
            return Encrypt(Encoding.UTF8.GetBytes(data), key, InitializationVector);
        }
    }
}
