using PoweredBy.Common;

namespace Tests.Web
{
    /// <summary>
    /// The portal's OAuth sign-in state (AccountController): the time is encrypted with the
    /// antiforgery cookie value, and only the same cookie value reads it back.
    /// </summary>
    public class OAuthStateTests
    {
        [Fact]
        public void State_decrypts_only_with_the_cookie_it_was_made_with()
        {
            var ticks = DateTime.UtcNow.Ticks.ToString();
            var state = Encryptor.Encrypt(ticks, "cookie-token-A");

            Assert.NotEqual(ticks, state);
            Assert.Equal(ticks, Encryptor.Decrypt(state, "cookie-token-A"));
            Assert.NotEqual(ticks, Encryptor.Decrypt(state, "cookie-token-B"));
            Assert.Null(Encryptor.Decrypt("not base64 !", "cookie-token-A"));
        }
    }
}
