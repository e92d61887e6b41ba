using MonoMac.Foundation;
using MonoMac.Security;
using System;

namespace Amazon.Auth.Map.Mac
{
    /// <summary>
    /// This class is used to store access and refresh tokens in the Mac Keychain. It has the capacity to
    /// only store a single refresh token associated with this application.
    /// </summary>
    public class KeychainTokenProvider : ITokenProvider
    {
        public static string AccessGroup = "com.amazon.auth";
        public static string Account = "com.amazon.auth";
        public static string Service = "com.amazon.auth";
        public static string Description = "Amazon Login";

        private AmazonAccessToken _accessToken;
        private AmazonRefreshToken _refreshToken;

        public KeychainTokenProvider()
        {
            _refreshToken = new AmazonRefreshToken();
            _accessToken = new AmazonAccessToken();
        }

        /// <summary>
        /// Gets the Amazon acess token.
        /// </summary>
        /// <returns>The Amazon access token.</returns>
        public AmazonAccessToken GetAccessToken()
        {
            return _accessToken ?? new AmazonAccessToken();
        }

        /// <summary>
        /// Gets the Amazon refresh token.
        /// </summary>
        /// <returns>The Amazon refresh token.</returns>
        public AmazonRefreshToken GetRefreshToken()
        {
            // A cached token that has a value is returned without touching the keychain, so a
            // keychain entry changed by another process is not seen until RemoveStoredTokens
            // resets the cache.
            if (_refreshToken != null && _refreshToken.HasValue)
                return _refreshToken;

            var tokenString = ReadRefreshToken();

            // When nothing is stored, a fresh empty token is returned and the cache is left as it
            // was, so the next call queries the keychain again.
            if (tokenString == null)
                return new AmazonRefreshToken();

            _refreshToken = new AmazonRefreshToken(tokenString);

            return _refreshToken;
        }

        /// <summary>
        /// Sets the Amazon access token.
        /// </summary>
        /// <param name="accessToken">The Amazon access token.</param>
        public void SetAccessToken(AmazonAccessToken accessToken)
        {
            _accessToken = accessToken;
        }

        /// <summary>
        /// Sets the Amazon refresh token.
        /// </summary>
        /// <param name="refreshToken">The Amazon refresh token.</param>
        public void SetRefreshToken(AmazonRefreshToken refreshToken)
        {
            // A null or empty token means sign-out: the keychain entry and both cached tokens are
            // cleared instead of saving an empty value.
            if (refreshToken == null || !refreshToken.HasValue)
            {
                RemoveStoredTokens();
                return;
            }

            // The cache is updated even when the save fails, so this process keeps using the new
            // token while the keychain may still hold the old one or none; the caller is then told
            // by an exception.
            var saved = SaveRefreshToken(refreshToken.Value);

            _refreshToken = refreshToken;
            if (!saved)
                throw new InvalidOperationException("The refresh token could not be saved in the keychain.");
        }

        /// <summary>
        /// Removes the stored Amazon tokens.
        /// </summary>
        public void RemoveStoredTokens()
        {
            DeleteRefreshToken();
            _refreshToken = new AmazonRefreshToken();
            _accessToken = new AmazonAccessToken();
        }

        /// <summary>
        /// Creates a SecRecord object that can be used to store or read a refresh token from the keychain.
        /// </summary>
        /// <returns>The refresh token record.</returns>
        private SecRecord CreateRefreshTokenRecord()
        {
            // Service and Account are the only match keys, so every read, add and delete addresses
            // the one shared entry and only a single refresh token can be kept.
            return new SecRecord(SecKind.GenericPassword)
            {
                Service = Service,
                Account = Account
            };
        }

        /// <summary>
        /// Queries the keychain for the refresh token record.
        /// </summary>
        /// <returns>The refresh token record.</returns>
        private Tuple<SecRecord, SecStatusCode> FindRefreshTokenRecord()
        {
            SecRecord req = CreateRefreshTokenRecord();
            SecStatusCode code;
            var record = SecKeyChain.QueryAsRecord(req, out code);

            return new Tuple<SecRecord, SecStatusCode>(record, code);
        }

        /// <summary>
        /// Saves the passed in refresh token to the keychain and removes the previous if it exists.
        /// </summary>
        /// <param name="refreshToken">The refresh token to store in the keychain.</param>
        /// <returns><c>true</c> if the refresh token was stored properly. <c>false</c> otherwise.</returns>
        private bool SaveRefreshToken(string refreshToken)
        {
            var findResult = FindRefreshTokenRecord();

            var record = findResult.Item1;
            var code = findResult.Item2;

            // An existing entry is deleted first because adding a record with the same Service and
            // Account would collide; if that delete fails, the save stops with false and the old
            // token stays.
            if (record != null && !DeleteRefreshToken())
                return false;

            record = CreateRefreshTokenRecord();
            record.Description = Description;
            record.AccessGroup = AccessGroup;
            // The token goes in the Generic attribute as UTF-8 bytes, and ReadRefreshToken decodes
            // it with the same encoding.
            record.Generic = NSData.FromString(refreshToken, NSStringEncoding.UTF8);

            code = SecKeyChain.Add(record);

            return code == SecStatusCode.Success;
        }

        /// <summary>
        /// Reads the refresh token from the keychain.
        /// </summary>
        /// <returns>The refresh token string or <c>null</c> if the refresh token does not exist.</returns>
        private string ReadRefreshToken()
        {
            var findResult = FindRefreshTokenRecord();

            var record = findResult.Item1;
            var code = findResult.Item2;

            // Any status other than Success, not only ItemNotFound, is treated as no stored token.
            if (code != SecStatusCode.Success)
                return null;

            NSData generic = record.Generic;
            return NSString.FromData(generic, NSStringEncoding.UTF8).ToString();
        }

        /// <summary>
        /// Deletes the refresh token from the keychain.
        /// </summary>
        /// <returns><c>true</c> if the refresh token was deleted. <c>false</c> otherwise.</returns>
        private bool DeleteRefreshToken()
        {
            var findResult = FindRefreshTokenRecord();

            SecStatusCode code = findResult.Item2;

            // A missing entry reports false, so callers cannot tell "nothing to delete" from a
            // failed delete; SaveRefreshToken only calls this after finding a record.
            if (code == SecStatusCode.ItemNotFound)
                return false;

            code = SecKeyChain.Remove(CreateRefreshTokenRecord());

            return code == SecStatusCode.Success;
        }
    }
}
