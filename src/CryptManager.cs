/*
 * Encrypts and decrypts strings with Rijndael at 128-bit block and key size, CBC mode and PKCS7
 * padding, using a key and IV built from strings. One cipher object is set up in the constructor
 * and reused; each call creates a new transform from it. Output can be Base64 or bytes read back
 * as UTF-8 text, and Decrypt must be given the same choice used to encrypt.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public class CryptManager
{
    RijndaelManaged csp;

    public CryptManager(string key, string iv)
    {
        // Pads key and IV with '\0' up to 16 characters; a string longer than 16 makes the padding
        // count negative and the constructor throws. With ASCII text this gives 16 bytes, as the
        // 128-bit sizes need.
        string k = key + new string((char)'\0', 16 - key.Length);
        string v = iv + new string((char)'\0', 16 - iv.Length);

        csp = new RijndaelManaged();
        csp.BlockSize = 128;
        csp.KeySize = 128;
        csp.Mode = CipherMode.CBC;
        csp.Padding = PaddingMode.PKCS7;
        csp.IV = UTF8Encoding.UTF8.GetBytes(v);
        csp.Key = UTF8Encoding.UTF8.GetBytes(k);
    }

    public string Encrypt(string src, bool base64)
    {
        byte[] srcBin = UTF8Encoding.UTF8.GetBytes(src);
        string result;
        using (ICryptoTransform encrypt = csp.CreateEncryptor())
        {
            byte[] resultBin = encrypt.TransformFinalBlock(srcBin, 0, srcBin.Length);

            if (base64)
            {
                result = Convert.ToBase64String(resultBin);
            }
            else
            {
                result = UTF8Encoding.UTF8.GetString(resultBin);
            }
        }

        return result;
    }

    public string Decrypt(string src, bool base64)
    {
        byte[] srcBin;
        if (base64)
        {
            // Base64 input that is not valid throws a FormatException here.
            srcBin = Convert.FromBase64String(src);
        }
        else
        {
            srcBin = UTF8Encoding.UTF8.GetBytes(src);
        }

        string result;
        using (ICryptoTransform decrypt = csp.CreateDecryptor())
        {
            // Fails with a CryptographicException when the padding does not check out, for example
            // with a wrong key or IV.
            byte[] resultBin = decrypt.TransformFinalBlock(srcBin, 0, srcBin.Length);

            result = UTF8Encoding.UTF8.GetString(resultBin);
        }

        return result;
    }
}
