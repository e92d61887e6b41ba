/*
 * Checks the encrypted-file refresh-token store round trip and the early expiry of access tokens.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Amazon.Auth.Map.Tests
{
    public class TokenTests
    {
        [Fact]
        public void EncryptedFileStoreKeepsTheRefreshTokenEncryptedUntilRemoved()
        {
            // A new directory per run keeps a file left by an earlier run out of the test.
            var app = new TestApp { LocalStoragePath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName };
            new EncryptedFileTokenProvider(app, app).SetRefreshToken(new AmazonRefreshToken("Atzr|refresh-token-value"));

            var file = Path.Combine(app.LocalStoragePath, "refresh-token");
            // The raw bytes must not contain the token text, yet a new provider must read the
            // token back.
            Assert.DoesNotContain("refresh-token-value", Encoding.UTF8.GetString(File.ReadAllBytes(file)));
            var provider = new EncryptedFileTokenProvider(app, app);
            Assert.Equal("Atzr|refresh-token-value", provider.GetRefreshToken().Value);

            provider.RemoveStoredTokens();
            Assert.False(File.Exists(file));
            Assert.False(new EncryptedFileTokenProvider(app, app).GetRefreshToken().HasValue);
            // A whitespace-only token is rejected with ArgumentException, and none of these steps
            // writes to the log.
            Assert.Throws<ArgumentException>(() => provider.SetRefreshToken(new AmazonRefreshToken(" ")));
            Assert.Empty(app.Log);
        }

        [Fact]
        public void AccessTokenExpiresSixtySecondsEarly()
        {
            // Expiry is set 60 seconds before the given lifetime. A lifetime of 3600 leaves about
            // 3540 seconds, with 10 seconds allowed for run time. A lifetime of 60 or 0 is already
            // expired.
            var token = new AmazonAccessToken("Atza|a", 3600);
            Assert.False(token.IsExpired);
            Assert.InRange(token.Expiration - DateTimeOffset.Now, TimeSpan.FromSeconds(3530), TimeSpan.FromSeconds(3540));
            Assert.True(new AmazonAccessToken("Atza|a", 60).IsExpired);
            Assert.True(new AmazonAccessToken("Atza|a", 0).IsExpired);
        }
    }
}
