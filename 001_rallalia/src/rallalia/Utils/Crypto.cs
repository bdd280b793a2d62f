using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace rallalia.Utils
{
    /// <summary>
    /// Encrypt and decrypt derive the key and IV the same way from the secret and _salt. Text
    /// encrypted here only decrypts with the same secret and the same salt.
    /// </summary>
    public class Crypto
    {
        /// <summary>
        /// Changing this salt makes every string encrypted before it undecryptable.
        /// Rfc2898DeriveBytes rejects salts shorter than 8 bytes.
        /// </summary>
        private static byte[] _salt = Encoding.ASCII.GetBytes("<salt-placeholder>");

        /// <summary>
        /// Зашифровыввает строку AES
        /// </summary>
        /// <param name="plainText">The text to encrypt.</param>
        /// <param name="sharedSecret">A password used to generate a key for encryption.</param>
        /// <returns>The encrypt text</returns>
        /// <exception cref="ArgumentNullException"> при ошибочных входных данных</exception>
        /// <exception cref="CryptographicException"> при ошибках шифрования</exception>
        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            // Empty strings are rejected as well as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");



            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");



            string outStr = null;                       // Encrypted string to return



            RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.



            try
            {
                // generate the key from the shared secret and the salt
                using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt))
                {
                    // Create a RijndaelManaged object
                    aesAlg = new RijndaelManaged();
                    // With RijndaelManaged defaults, 256/8 = 32 key bytes are taken first, then
                    // 128/8 = 16 IV bytes from the same stream. Decryption must read them in the
                    // same order. Because the IV also comes from the secret, the same text and
                    // secret always give the same output.
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);
                }

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                MemoryStream msEncrypt = new MemoryStream();
                {
                    CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
                    {
                        // Disposing the writer flushes and closes csEncrypt, which writes the
                        // final padded block. msEncrypt is read only after that, and
                        // MemoryStream.ToArray still works once the stream is closed.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }

                        // The output holds only the Base64 ciphertext. Salt and IV are not
                        // included, since both are rebuilt from the secret.
                        outStr = Convert.ToBase64String(msEncrypt.ToArray());
                        msEncrypt.Close();
                        msEncrypt = null;

                        csEncrypt.Close();
                        csEncrypt = null;

                    }
                }
            }
            finally
            {
                if (aesAlg != null)
                {
                    aesAlg.Dispose();
                    aesAlg.Clear();
                    aesAlg = null;
                }
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        /// <summary>
        /// Расшифровывает строку AES
        /// </summary>
        /// <param name="cipherText">Содержит AES данные. Используется, например, строка шифрованная в EncryptStringToBytes_Aes</param>
        /// <param name="sharedSecret">A password used to generate a key for encryption.</param>
        /// <returns>The decrypted text</returns>
        /// <exception cref="ArgumentNullException"> при ошибочных входных данных</exception>
        /// <exception cref="CryptographicException"> при ошибках шифрования</exception>            

        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("cipherText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            // Declare the RijndaelManaged object
            // used to decrypt the data.
            RijndaelManaged aesAlg = null;

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            try
            {

                // generate the key from the shared secret and the salt
                using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt))
                {
                    // Create a RijndaelManaged object
                    aesAlg = new RijndaelManaged();
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);
                }

                // Input that is not Base64 throws FormatException. A wrong secret normally
                // surfaces as a CryptographicException when the padding is read.
                byte[] cipher = Convert.FromBase64String(cipherText);
                // Create the streams used for decryption.
                MemoryStream msDecrypt = new MemoryStream(cipher);
                {
                    CryptoStream csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV), CryptoStreamMode.Read);
                    {
                        // Both sides use the default UTF-8 encoding of StreamWriter and
                        // StreamReader, so non-ASCII text round-trips.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                        msDecrypt.Close();
                        msDecrypt = null;
                        csDecrypt.Close();
                        csDecrypt = null;
                    }
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                {
                    aesAlg.Dispose();
                    aesAlg.Clear();
                }

            }

            return plaintext;
        }

        /// <summary>
        /// Кодирует строку hashMD5
        /// </summary>
        /// <param name="input">The string to enc.</param>
        /// <returns>The hashed string</returns>
        public static string GetMD5Hash(string input)
        {

            // An empty string is returned whenever hashing throws, for example on null input.
            // Otherwise the result is always 32 hex characters.
            string resHash = "";
            try
            {
                using (var md5Hash = new MD5CryptoServiceProvider())
                {
                    var buffer = UTF8Encoding.UTF8.GetBytes(input);
                    buffer = md5Hash.ComputeHash(buffer);

                    var hashBuilder = new StringBuilder();
                    foreach (byte b in buffer)
                        hashBuilder.Append(b.ToString("x2").ToLower());


                    resHash = hashBuilder.ToString();



                }
            }
            catch (Exception)
            {
            }

            return resHash;

        }


    }
}
