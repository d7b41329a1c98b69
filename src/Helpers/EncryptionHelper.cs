/*
 * Converts passwords to and from a Base64 string of their UTF-8 bytes, with no key involved.
 * Decrypt reverses Encrypt exactly.
 */
using System;

namespace SelraNor.Helpers
{
    public static class EncryptionHelper
    {
        #region Password
        /// <summary>
        /// Encrypt Password
        /// </summary>
        /// <param name="password">password</param>
        public static string Encrypt(string password)
        {
            // A null password throws here. The message is logged and rethrown as a plain Exception
            // with an "Error in Encryption:" prefix, without the original as the inner exception.
            try
            {
                byte[] b = new byte[password.Length];
                b = System.Text.Encoding.UTF8.GetBytes(password);
                return Convert.ToBase64String(b);
            }
            catch (Exception ex)
            {
                LogHelper.Exception(ex.Message);
                throw new Exception("Error in Encryption:" + ex.Message);
            }
        }
        /// <summary>
        /// Decrypt Password
        /// </summary>
        /// <param name="encryptedPassword">Encrypted Password</param>
        public static string Decrypt(string encryptedPassword)
        {
            // There is no catch here, so invalid Base64 input throws FormatException straight to
            // the caller. Counting characters first sizes the array exactly for GetChars.
            System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
            System.Text.Decoder utf8Decode = encoder.GetDecoder();
            byte[] base64str = Convert.FromBase64String(encryptedPassword);
            int charCount = utf8Decode.GetCharCount(base64str, 0, base64str.Length);
            char[] decoded_char = new char[charCount];
            utf8Decode.GetChars(base64str, 0, base64str.Length, decoded_char, 0);
            return new String(decoded_char);
        }
        #endregion
    }
}
