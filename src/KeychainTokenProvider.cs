/*
 * Holds the access token only in memory, and the refresh token both in memory and in the keychain
 * as one generic password item keyed by Service and Account. GetRefreshToken loads that item
 * lazily when the cached token is empty, and SetRefreshToken replaces the item before caching the
 * new token. An empty token, or a call to RemoveStoredTokens, deletes the item and resets both
 * cached tokens. The static settings are shared by all instances, so they must be set before any
 * token is read or saved.
 */
using System;
using Foundation;
using Security;

namespace Amazon.Auth.Map
{
    public class KeychainTokenProvider : ITokenProvider
    {
        private AmazonAccessToken _accessToken;
        private AmazonRefreshToken _refreshToken;

        /// <summary>
        /// Service and Account form the lookup key for the stored item. Changing either after a
        /// save leaves the older item where this class no longer finds it.
        /// </summary>
        public static string AccessGroup = "com.amazon.auth";
        public static string Account = "com.amazon.auth";
        public static string Service = "com.amazon.auth";
        public static string Description = "Amazon Login";

        public KeychainTokenProvider()
        {
            _refreshToken = new AmazonRefreshToken();
            _accessToken = new AmazonAccessToken();

        }
        
        public AmazonAccessToken GetAccessToken()
        {
            // The field is null only after SetAccessToken(null); an empty token is returned in
            // that case.
            return _accessToken ?? new AmazonAccessToken();
        }

        public AmazonRefreshToken GetRefreshToken()
        {
            // A keychain result is cached only when it is found, so while no item is stored each
            // call queries the keychain again.
            if (_refreshToken != null && _refreshToken.HasValue)
            {
                return _refreshToken;
            }
            var refreshToken = ReadRefreshToken();
            if (refreshToken == null)
            {
                return new AmazonRefreshToken();
            }

            _refreshToken = new AmazonRefreshToken(refreshToken);
            return _refreshToken;  
        }

        public void SetAccessToken(AmazonAccessToken accessToken)
        {
            _accessToken = accessToken;
        }

        public void SetRefreshToken(AmazonRefreshToken refreshToken)
        {
            // A null or empty token is treated as sign-out.
            if (refreshToken == null || !refreshToken.HasValue)
            {
                RemoveStoredTokens();
                return;
            }
            var saved = SaveRefreshToken(refreshToken.Value);
            _refreshToken = refreshToken;
            // A failed save is reported to the caller; the token is still kept in memory.
            if (!saved)
            {
                throw new InvalidOperationException("The refresh token could not be saved in the keychain.");
            }
        }

        public void RemoveStoredTokens()
        {
            DeleteRefreshToken();
            _refreshToken = new AmazonRefreshToken();
            _accessToken = new AmazonAccessToken();
        }

        #region Keychain
        private SecRecord CreateRefreshTokenRecord()
        {
            // Only Service and Account are set, so the same record serves as the key for
            // searching, deleting and adding.
            var record = new SecRecord(SecKind.GenericPassword);
            record.Service = Service;
            record.Account = Account;

            return record;
        }

        private Tuple<SecRecord, SecStatusCode> FindRefreshTokenRecord()
        {
            var query = CreateRefreshTokenRecord();
            SecStatusCode resultCode;
            var record = SecKeyChain.QueryAsRecord(query, out resultCode);

            return new Tuple<SecRecord, SecStatusCode>(record, resultCode);
        }

        /// <summary>
        /// Save the specified users's Amazon Refresh token to device keychain
        /// </summary>
        /// <returns><c>true</c>, if refresh token was saved, <c>false</c> otherwise.</returns>
        /// <param name="refreshToken">Amazon's Refresh Token.</param>
        private bool SaveRefreshToken(string refreshToken)
        {
            var result = FindRefreshTokenRecord();
            var record = result.Item1;

            // Adding an item whose service and account already exist fails with a duplicate
            // status, so the old item is removed first. If that removal fails, the save returns
            // false without adding anything.
            if (record != null)
            {
                var isDeleted = DeleteRefreshToken();
                if (!isDeleted)
                {
                    return false;
                }
            }

            record = CreateRefreshTokenRecord();
            //This controls when item is accessible example: on startup, on unlocked...
            record.Accessible = SecAccessible.WhenUnlocked;
            record.Generic = NSData.FromString(refreshToken, NSStringEncoding.UTF8);

            // Description and AccessGroup are set only when non-blank, and they are not part of
            // the lookup key.
            if (!string.IsNullOrWhiteSpace(Description))
            {
               record.Description = Description;
            }
            if (!string.IsNullOrWhiteSpace(AccessGroup))
            {
                record.AccessGroup = AccessGroup;
            }

            var resultCode = SecKeyChain.Add(record);

            return resultCode == SecStatusCode.Success;
        }

        private string ReadRefreshToken()
        {
            var result = FindRefreshTokenRecord();
            var record = result.Item1;
            var resultCode = result.Item2;

            // Any failure, including a missing item, gives null, which GetRefreshToken turns into
            // an empty token.
            if (resultCode != SecStatusCode.Success)
            {
                return null;
            }

            var data = record.Generic;
            return NSString.FromData(data, NSStringEncoding.UTF8).ToString();
        }

        private bool DeleteRefreshToken()
        {
            var result = FindRefreshTokenRecord();
            var resultCode = result.Item2;
            // When there is nothing to delete this returns false. RemoveStoredTokens ignores the
            // result, so clearing still resets the cached tokens.
            if (resultCode == SecStatusCode.ItemNotFound)
            {
                return false;
            }

            var newResultCode = SecKeyChain.Remove(CreateRefreshTokenRecord());

            return newResultCode == SecStatusCode.Success;
        }
        #endregion

    }
}
