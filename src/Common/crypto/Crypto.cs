namespace Common.crypto {
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// The settings that name the pipe and the device are stored AES-256-CBC encrypted (PKCS7
    /// padding) as base64 text, with the key and IV below.
    /// </summary>
    internal static class Crypto {
        internal const string KEY = "WUXg3xVjZXYeKotnlHdzIy4fp4Kq6CmD";
        internal const string IV = "Whb23P0aPCYCur1y";

        /// <summary>
        /// Text that is not base64 or does not decrypt with this key gives string.Empty.
        /// </summary>
        public static string AESDecrypt256(string encrypted) {
            try {
                using (Aes aes = Aes.Create()) {
                    aes.Key = Encoding.ASCII.GetBytes(KEY);
                    aes.IV = Encoding.ASCII.GetBytes(IV);
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    byte[] cipher = Convert.FromBase64String(encrypted);
                    using (ICryptoTransform decryptor = aes.CreateDecryptor()) {
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                    }
                }
            } catch (Exception) {
                return string.Empty;
            }
        }
    }
}
