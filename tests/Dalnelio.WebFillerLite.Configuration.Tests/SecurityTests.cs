/*
 * Checks that Security decrypts what it encrypted with the same key. Encrypting the same text
 * twice is expected to give two different ciphertexts, neither equal to the plaintext.
 */
using Xunit;

namespace Dalnelio.WebFillerLite.Configuration.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void DecryptGivesBackWhatEncryptHid()
        {
            string cipher = new Security("the key").Encrypt("secret");
            Assert.NotEqual("secret", cipher);
            Assert.NotEqual(cipher, new Security("the key").Encrypt("secret"));
            Assert.Equal("secret", new Security("the key").Decrypt(cipher));
            Assert.Equal("secret", new Security("").Decrypt(new Security().Encrypt("secret")));
        }
    }
}
