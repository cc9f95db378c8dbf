/*
 * Encrypts and decrypts strings with Triple DES and Base64, keyed by an MD5 hash of the UTF-16
 * bytes of a key string, or of the built-in constant when the key argument is empty. Each call
 * builds its own provider through Create_DES, so a round trip needs the same key string on both
 * sides.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;


namespace JuxtapposeFREE
{
	internal class JxtEncryption : IDisposable
	{
            private const string JxtKey = "<encryption-key>";

            #region "IDisposable Support"
            void IDisposable.Dispose()
            {
            }
            #endregion

            /// <summary>
            /// The 16-byte MD5 digest becomes the key and the IV is BlockSize/8 = 64/8 = 8 zero
            /// bytes, so the output depends only on the key string and the plaintext.
            /// </summary>
            private TripleDES Create_DES(string key)
            {
                MD5CryptoServiceProvider MD5Provider = new MD5CryptoServiceProvider();
                TripleDESCryptoServiceProvider DESProvider = new TripleDESCryptoServiceProvider();

                DESProvider.Key = MD5Provider.ComputeHash(Encoding.Unicode.GetBytes(key));

                DESProvider.IV = new byte[(DESProvider.BlockSize / 8)];

                return DESProvider;
            }

            public string EncryptString(string TextToEncript, string EncryptionKey)
            {
                string keyEnc;

                // Only an exactly empty key selects the constant; a null key passes through and
                // makes GetBytes throw to the caller.
                if (EncryptionKey == "")
                {
                    keyEnc = JxtKey;
                }
                else
                {
                    keyEnc = EncryptionKey;
                }

                // UTF-16 uses two bytes per character, so "abc" gives 6 bytes, padded to one
                // 8-byte block, which encodes to 12 Base64 characters.
                byte[] buffer = Encoding.Unicode.GetBytes(TextToEncript);
                MemoryStream memStream = new MemoryStream();
                CryptoStream cryptStream = new CryptoStream(memStream, Create_DES(keyEnc).CreateEncryptor(), CryptoStreamMode.Write);

                cryptStream.Write(buffer, 0, buffer.Length);
                cryptStream.FlushFinalBlock();

                return Convert.ToBase64String(memStream.ToArray());
            }

            public string DecryptString(string encryptedText, string EncryptionKey)
            {
                string keyDec;
                try
                {
                    if (EncryptionKey == "")
                    {
                        keyDec = JxtKey;
                    }
                    else
                    {
                        keyDec = EncryptionKey;
                    }

                    byte[] buffer = Convert.FromBase64String(encryptedText);
                    MemoryStream memStream = new MemoryStream();
                    CryptoStream cryptStream = new CryptoStream(memStream, Create_DES(keyDec).CreateDecryptor(), CryptoStreamMode.Write);

                    cryptStream.Write(buffer, 0, buffer.Length);
                    cryptStream.FlushFinalBlock();

                    return Encoding.Unicode.GetString(memStream.ToArray());
                }
                catch (Exception)
                {
                    // Any failure, such as malformed Base64 or a padding error under a wrong key,
                    // yields an empty string, which looks the same as a decrypted empty string.
                    return "";
                }

            }


	}
}
