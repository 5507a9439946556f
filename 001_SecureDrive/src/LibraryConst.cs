/*
 * Groups three public string constants, each named as a key, under one class.
 */
namespace SecureDrive
{
    public class LibraryConst
    {
        public const string CRYPTOKEY="CRYPTO_KEY_PLACEHOLDER";
        public const string HTTPKEY="HTTP_KEY_PLACEHOLDER";
        public const string RSAKEY="RSA_KEY_PLACEHOLDER";
    }
}
