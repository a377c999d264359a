/*
 * Checks that a password with & and = survives EncryptDES and DecryptDES unchanged, and that
 * stored text which does not decrypt, including an empty string, gives an empty string.
 */
using APIMid.Utils;
using Xunit;

namespace APIMid.Tests
{
    public class EncryptTests
    {
        [Fact]
        public void StoredPassword_DecryptsToWhatWasEncrypted()
        {
            string stored = Encrypt.EncryptDES("pa&ss=1");

            Assert.NotEqual("pa&ss=1", stored);
            Assert.Equal("pa&ss=1", Encrypt.DecryptDES(stored, "CHANGEME"));
        }

        [Theory]
        [InlineData("AAAAAAAAAAA=")]
        [InlineData("")]
        public void StoredPassword_ThatDoesNotDecrypt_GivesEmpty(string stored)
        {
            Assert.Equal("", Encrypt.DecryptDES(stored));
        }
    }
}
