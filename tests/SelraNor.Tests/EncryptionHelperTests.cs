/*
 * Tests that EncryptionHelper stores text as Base64 of its UTF-8 bytes, that non-ASCII text comes
 * back intact, and that Decrypt rejects text that is not Base64.
 */
using System;
using SelraNor.Helpers;
using Xunit;

namespace SelraNor.Tests
{
    public class EncryptionHelperTests
    {
        [Fact]
        public void StoredPasswordIsUtf8Base64AndDecodesBack()
        {
            string stored = EncryptionHelper.Encrypt("Mật khẩu 123");

            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Mật khẩu 123")), stored);
            Assert.Equal("Mật khẩu 123", EncryptionHelper.Decrypt(stored));
        }

        [Fact]
        public void DecryptRejectsTextThatIsNotBase64()
        {
            // The FormatException from Base64 decoding reaches the caller.
            Assert.Throws<FormatException>(() => EncryptionHelper.Decrypt("không phải base64!"));
        }
    }
}
