/*
 * Encrypts and decrypts strings with Rijndael using 256-bit blocks and a 256-bit key built from
 * key text, either the supplied text or a built-in default. Initialise builds the key bytes and
 * configures the algorithm once per instance. Encrypt then draws a fresh IV on each call and
 * returns Base64 of the IV followed by the ciphertext, and Decrypt reads that IV back off the
 * front. Properties uses it to wrap setting values.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Dalnelio.WebFillerLite.Configuration
{
    public class Security
    {
        #region Constructors and Destructor

        public Security()
        {
            m_keyPlainText = KEY_PLAINTEXT;
            Initialise();
        }

        public Security(string key)
        {
            // Null or empty key text falls back to the built-in default.
            m_keyPlainText = string.IsNullOrEmpty(key) ? KEY_PLAINTEXT : key;
            Initialise();
        }

        #endregion // Constructors and Destructor

        #region Private Methods

        private void Initialise()
        {
            // Both arrays are 32 bytes, matching the 256-bit key and the 256-bit block size, whose
            // IV is also 32 bytes.
            m_key = new byte[32];
            m_iv = new byte[32];

            // Each character becomes one byte, so the key text must be at most 32 characters with
            // codes below 256, or indexing or Convert.ToByte throws. Shorter text leaves the
            // remaining key bytes at their initial zero.
            for (int i = 0; i < m_keyPlainText.Length; i++)
            {
                m_key[i] = Convert.ToByte(m_keyPlainText[i]);
            }

            m_algorithm = new RijndaelManaged();
            m_algorithm.BlockSize = BLOCK_SIZE;
            m_algorithm.KeySize = KEY_SIZE;
            m_algorithm.Padding = PaddingMode.PKCS7;
        }

        #endregion // Private Methods

        #region Public Methods

        public string Encrypt(string plainText)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                // A new random IV per call means encrypting the same text twice gives different
                // output; m_iv keeps the most recent one.
                m_algorithm.GenerateIV();
                m_iv = m_algorithm.IV;
                // The IV is written first so Decrypt can recover it without separate storage.
                memStream.Write(m_iv, 0, m_iv.Length);
                using (ICryptoTransform transform = m_algorithm.CreateEncryptor(m_key, m_iv))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memStream, transform, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);

                            streamWriter.Flush();
                            // Flushing the writer and then the final block adds PKCS7 padding
                            // before the stream is read back. Example: 5 characters encode to 5
                            // UTF-8 bytes and pad to one 32-byte block; with the 32-byte IV that
                            // makes 64 bytes, or 88 Base64 characters.
                            cryptoStream.FlushFinalBlock();

                            byte[] memStreamBytes = new byte[memStream.Length];
                            memStream.Position = 0;
                            memStream.Read(memStreamBytes, 0, memStreamBytes.Length);

                            return Convert.ToBase64String(memStreamBytes);
                        }
                    }
                }
            }
        }

        public string Decrypt(string encryptedText)
        {
            using (MemoryStream memStream =
                new MemoryStream(Convert.FromBase64String(encryptedText)))
            {
                // The first 32 bytes are taken as the IV, matching the layout Encrypt writes; the
                // rest is ciphertext. Text encrypted under different key text fails on padding
                // with a CryptographicException or decrypts to wrong output.
                memStream.Read(m_iv, 0, m_iv.Length);
                using (ICryptoTransform transform = m_algorithm.CreateDecryptor(m_key, m_iv))
                {
                    // Decryption starts right after the IV bytes.
                    memStream.Position = m_iv.Length;
                    using (CryptoStream cryptoStream = new CryptoStream(memStream, transform, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }

        #endregion // Public Methods

        #region Constants

        private const string KEY_PLAINTEXT = "KEY_PLACEHOLDER";

        private const int BLOCK_SIZE = 256;

        private const int KEY_SIZE = 256;

        #endregion // Constants

        #region Data Members

        private RijndaelManaged m_algorithm;

        private byte[] m_key;

        private byte[] m_iv;

        private string m_keyPlainText;        

        #endregion // Data Members

    }
}
