/*
 * Checks that JxtEncryption round-trips text with both the default (empty) key and a given key,
 * and that a wrong key or non-Base64 input decrypts to an empty string instead of throwing.
 */
using Xunit;

namespace JuxtapposeFREE.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void EncryptsAndDecryptsWithDefaultOrGivenKey()
        {
            JxtEncryption encryption = new JxtEncryption();
            string secret = encryption.EncryptString("pa}ss", "");
            Assert.NotEqual("pa}ss", secret);
            Assert.Equal("pa}ss", encryption.DecryptString(secret, ""));
            Assert.Equal("pa}ss", encryption.DecryptString(encryption.EncryptString("pa}ss", "mine"), "mine"));
        }

        [Fact]
        public void WrongKeyOrBadTextDecryptsToEmpty()
        {
            JxtEncryption encryption = new JxtEncryption();
            Assert.Equal("", encryption.DecryptString(encryption.EncryptString("secret", "mine"), "other"));
            Assert.Equal("", encryption.DecryptString("not base64!", ""));
        }
    }
}
