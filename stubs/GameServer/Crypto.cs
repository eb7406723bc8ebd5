// Stand-in for the game's server: reads the encrypted end-of-battle bodies with the same key scheme as the game's CryptoHelper.
using System;
using System.Security.Cryptography;
using System.Text;

public static class Crypto
{
    // The game encrypts with PlayerPrefs "k" (AxieSessionHelper.GetK), which nothing in the game ever writes, so its key is "".
    public const string ClientKey = "";

    // AES-256-CBC with PKCS7 padding; the key is the SHA-256 of the key text, the IV comes base64 in the IV header and
    // the body is the base64 cipher text. Returns the UTF-8 plain text, or null when the body cannot be read.
    public static string Decrypt(string body, string ivBase64, string key)
    {
        if (string.IsNullOrEmpty(body) || string.IsNullOrEmpty(ivBase64))
        {
            return null;
        }
        try
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha256 = SHA256.Create())
            {
                aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
                aes.IV = Convert.FromBase64String(ivBase64);
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] cipherBytes = Convert.FromBase64String(body.Trim());
                    byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }
        catch (FormatException)
        {
            return null;
        }
        catch (CryptographicException)
        {
            return null;
        }
    }
}
