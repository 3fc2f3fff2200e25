/*
 * Checks MyEncryption: a hash of a password and a rights value decrypts back to "password;rights"
 * and differs on each call for the same input. IsAdmin is true when the 2 bit of the rights is set
 * (3 and 2, but not 1 or 0), and damaged or null input decrypts to an empty password with rights
 * 0.
 */
using DaldaNor.Helpers;
using Xunit;

namespace DaldaNor.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void AHashGivesBackItsPasswordAndRightsAndOnlyBitTwoMakesAnAdmin()
        {
            string hash = MyEncryption.EncryptHash("mot de passé", 3);
            Assert.NotEqual(hash, MyEncryption.EncryptHash("mot de passé", 3));
            Assert.DoesNotContain("passé", hash);
            Assert.Equal("mot de passé;3", MyEncryption.DecryptHash(hash));

            Assert.True(MyEncryption.IsAdmin(hash));
            Assert.True(MyEncryption.IsAdmin(MyEncryption.EncryptHash("x", 2)));
            Assert.False(MyEncryption.IsAdmin(MyEncryption.EncryptHash("x", 1)));
            Assert.False(MyEncryption.IsAdmin(MyEncryption.EncryptHash("x", 0)));

            // a damaged or missing hash matches no password and gives no rights
            Assert.Equal(";0", MyEncryption.DecryptHash("not a hash"));
            Assert.Equal(";0", MyEncryption.DecryptHash(null));
            Assert.False(MyEncryption.IsAdmin(hash.Substring(0, 20)));
        }
    }
}
