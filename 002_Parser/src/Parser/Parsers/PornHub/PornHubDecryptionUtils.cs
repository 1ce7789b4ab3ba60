using System;
using System.Security.Cryptography;
using System.Text;

namespace Parser.Parsers.PornHub
{
    /// <summary>
    /// The old PornHub link cipher: AES-256 in counter mode, keyed by the video title
    /// </summary>
    public static class PornHubDecryptionUtils
    {
        private const int NonceLength = 8;

        /// <summary>
        /// Decrypts a base64 link: an 8-byte nonce (the counter's first half), then the ciphertext. The key is the title's UTF-8 bytes,
        /// cut or zero-padded to 32, whose first 16 bytes encrypted with themselves as key give both halves of the real key.
        /// </summary>
        public static string DecryptLink(string encryptedLink, string videoTitle)
        {
            byte[] data = Convert.FromBase64String(encryptedLink);
            byte[] password = new byte[32];
            byte[] title = Encoding.UTF8.GetBytes(videoTitle);
            Array.Copy(title, password, Math.Min(title.Length, password.Length));

            byte[] keyHalf = EncryptBlocks(password, password, 1);
            byte[] key = new byte[32];
            Array.Copy(keyHalf, 0, key, 0, 16);
            Array.Copy(keyHalf, 0, key, 16, 16);

            byte[] counter = new byte[16];
            Array.Copy(data, counter, NonceLength);
            int length = data.Length - NonceLength;
            byte[] keystream = new byte[(length + 15) / 16 * 16];
            for (int block = 0; block < keystream.Length / 16; block++)
            {
                Array.Copy(counter, 0, keystream, block * 16, 16);
                for (int i = 15; i >= 0 && ++counter[i] == 0; i--)
                {
                }
            }
            keystream = EncryptBlocks(key, keystream, keystream.Length / 16);

            byte[] plain = new byte[length];
            for (int i = 0; i < length; i++)
            {
                plain[i] = (byte)(data[NonceLength + i] ^ keystream[i]);
            }
            return Encoding.UTF8.GetString(plain);
        }

        /// <summary>
        /// The first blocks of the input encrypted with AES in ECB mode
        /// </summary>
        private static byte[] EncryptBlocks(byte[] key, byte[] input, int blocks)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] output = new byte[blocks * 16];
                    encryptor.TransformBlock(input, 0, blocks * 16, output, 0);
                    return output;
                }
            }
        }
    }
}
