using System;
using System.Security.Cryptography;
using System.Text;

public static class CryptoHelper
{
    // AES-256-CBC (PKCS7) of the UTF-8 text; the key is the SHA-256 of the session key string,
    // the IV is fresh for every call and handed back for the IV header. Returns the cipher text as base64.
    public static string Encrypt(string plainText, string key, out byte[] iv)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = DeriveKey(key);
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.GenerateIV();
            iv = aes.IV;

            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                return Convert.ToBase64String(cipherBytes);
            }
        }
    }

    static byte[] DeriveKey(string key)
    {
        using (SHA256 sha256 = SHA256.Create())
        {
            return sha256.ComputeHash(Encoding.UTF8.GetBytes(key));
        }
    }
}
