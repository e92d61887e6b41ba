using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Amazon.Auth.Map {
    /// <summary>
    /// Credential provider based on the windows registry.
    /// </summary>
    public class RegisteryTokenProvider : ITokenProvider {

        /// <summary>
        /// Registry value name of refresh token data
        /// </summary>
        public static string RefreshTokenDatastoreKey = "AmazonRefreshToken";
        /// <summary>
        /// Subkey name for the storage of the refresh token
        /// </summary>
        public static string RegistrySubKeyName = @"Software\Amazon";
        private AmazonAccessToken _accessToken;
        private AmazonRefreshToken _refreshToken;
        private RegistryKey _registryKey;

        /// <summary>
        /// Initialise new empty tokens.
        /// </summary>
        public RegisteryTokenProvider() {
            _refreshToken = new AmazonRefreshToken();
            _accessToken = new AmazonAccessToken();
        }

        /// <summary>
        /// Opens or creates each level of the subkey path under HKEY_CURRENT_USER once, then caches
        /// the deepest key for the life of this provider.
        /// </summary>
        private RegistryKey RegistryKey {
            get {
                if (this._registryKey == null) {
                    string[] keyNames = RegistrySubKeyName.Split('\\');
                    RegistryKey curKey = Registry.CurrentUser;
                    foreach (string name in keyNames) {
                        // Each parent key is disposed as soon as its child is opened, so only the
                        // final subkey stays open.
                        using (RegistryKey key = curKey) {
                            curKey = key.CreateSubKey(name);
                        }
                    }
                    this._registryKey = curKey;
                }
                return this._registryKey;
            }
        }

        /// <summary>
        /// Return an amazon specific access token
        /// </summary>
        public AmazonAccessToken GetAccessToken() {
            return this._accessToken ?? new AmazonAccessToken();
        }

        /// <summary>
        /// Return an amazon specific refresh token
        /// </summary>
        public AmazonRefreshToken GetRefreshToken() {
            // A token already held in memory is preferred, so the registry is read and decrypted
            // only when none is held.
            if (this._refreshToken != null && this._refreshToken.HasValue) {
                return this._refreshToken;
            }
            // The default is a string, so "as byte[]" yields null when the value is missing or not
            // binary, and both cases mean no stored token.
            byte[] encryptedBytes = this.RegistryKey.GetValue(RefreshTokenDatastoreKey, string.Empty) as byte[];
            if (encryptedBytes == null) {
                return new AmazonRefreshToken();
            }
            // Decryption succeeds only for the same Windows user who stored the value, because the
            // data is protected with CurrentUser scope.
            byte[] value = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
            string valueAsString = Encoding.UTF8.GetString(value);
            this._refreshToken = new AmazonRefreshToken(valueAsString);
            return this._refreshToken;
        }

        /// <summary>
        /// Removes stored tokens from this token provider
        /// </summary>
        public void RemoveStoredTokens() {
            // Passing false means a missing value raises no error, so clearing already-empty
            // storage has no effect.
            this.RegistryKey.DeleteValue(RefreshTokenDatastoreKey, false);
            this._refreshToken = new AmazonRefreshToken();
            this._accessToken = new AmazonAccessToken();
        }

        /// <summary>
        /// Set and store the current amazon access token.
        /// </summary>
        public void SetAccessToken(AmazonAccessToken accessToken) {
            // The access token is kept in memory only and is never written to the registry.
            this._accessToken = accessToken;
        }

        /// <summary>
        /// Set and store the given refresh token.
        /// </summary>
        public void SetRefreshToken(AmazonRefreshToken refreshToken) {
            // A null or empty token clears both tokens and the stored value, so the registry never
            // keeps a blank entry.
            if (refreshToken == null || !refreshToken.HasValue) {
                this.RemoveStoredTokens();
            } else {
                this._refreshToken = refreshToken;
                byte[] encryptedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(refreshToken.Value), null, DataProtectionScope.CurrentUser);
                this.RegistryKey.SetValue(RefreshTokenDatastoreKey, encryptedBytes, RegistryValueKind.Binary);
                this.RegistryKey.Flush();
            }
        }
    }
}
