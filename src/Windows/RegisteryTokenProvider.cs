using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Amazon.Auth.Map.Windows
{
    /// <summary>
    /// A saved token provider that uses the Windows Registry to save the tokens.
    /// </summary>
    public class RegisteryTokenProvider : ITokenProvider
    {
        public static string RefreshTokenDatastoreKey = "AmazonRefreshToken";
        public static string RegistrySubKeyName = @"Software\Amazon";

        private AmazonAccessToken _accessToken;
        private AmazonRefreshToken _refreshToken;
        private RegistryKey _registryKey;

        /// <summary>
        /// Constructs a RegisteryTokenProvider.
        /// </summary>
        public RegisteryTokenProvider()
        {
            // Initialize the refresh token
            _refreshToken = new AmazonRefreshToken();

            // Initialize the access token
            _accessToken = new AmazonAccessToken();
        }

        /// <summary>
        /// Returns the RegistryKey that contains the registry values in which the token is being stored.
        /// </summary>
        /// <returns>The RegistryKey that's been opened.</returns>
        private RegistryKey RegistryKey
        {
            get
            {
                if (_registryKey == null)
                {
                    // Split the key name by backslashes to fetch/create the right subkey
                    string[] keyNames = RegistrySubKeyName.Split(new char[] { '\\' });
                    RegistryKey curKey = Registry.CurrentUser;

                    // Iteratively open the subkeys
                    foreach (string keyName in keyNames)
                    {
                        // This ensures the previous key gets properly disposed
                        using (RegistryKey oldKey = curKey)
                        {
                            // Try to open the key
                            curKey = oldKey.CreateSubKey(keyName);
                        }
                    }

                    // Store the final key for later use 
                    _registryKey = curKey;
                }
                return _registryKey;
            }
        }

        /// <summary>
        /// Get the access token.
        /// </summary>
        public AmazonAccessToken GetAccessToken()
        {
            // Is there an access token?
            if (_accessToken != null)
            {
                return _accessToken;
            }
            else
            {
                // Nothing's here, so return a blank access token
                return new AmazonAccessToken();
            }
        }

        /// <summary>
        /// Gets the stored refresh token.
        /// </summary>
        /// <returns>The refresh token.</returns>
        public AmazonRefreshToken GetRefreshToken()
        {
            // Load exists, return it
            if (_refreshToken != null && _refreshToken.HasValue)
            {
                return _refreshToken;
            }
            else
            {
                // Load the ecrypted value from the registry and decrypt it
                byte[] encryptedBytes = RegistryKey.GetValue(RefreshTokenDatastoreKey, string.Empty) as byte[];
                if (encryptedBytes == null)
                {
                    return new AmazonRefreshToken();
                }
                byte[] value = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
                string valueAsString = Encoding.UTF8.GetString(value);
                _refreshToken = new AmazonRefreshToken(valueAsString);
                return _refreshToken;
            }
        }

        /// <summary>
        /// Removes all existing stored tokens.
        /// </summary>
        public void RemoveStoredTokens()
        {
            // Remove the stored refresh token.
            RegistryKey.DeleteValue(RefreshTokenDatastoreKey, false);

            // Reset the refresh token so we know it's not set
            _refreshToken = new AmazonRefreshToken();

            // Reset the access token so we know it's not set
            _accessToken = new AmazonAccessToken();
        }

        /// <summary>
        /// Set the access token.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        public void SetAccessToken(AmazonAccessToken accessToken)
        {
            _accessToken = accessToken;
        }

        /// <summary>
        /// Sets the refresh token.
        /// </summary>
        /// <param name="refreshToken">The refresh token to store.</param>
        /// <remarks>
        ///     A <c>null</c> or empty <paramref name="refreshToken"/> removes the stored tokens.
        /// </remarks>
        public void SetRefreshToken(AmazonRefreshToken refreshToken)
        {
            // No refresh token? Remove the current value
            if (refreshToken == null || !refreshToken.HasValue)
            {
                RemoveStoredTokens();
                return;
            }

            // Save it in the loaded properties in case this is called again
            _refreshToken = refreshToken;

            // Encrypt the value and save it in the registry
            byte[] encryptedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(refreshToken.Value), null, DataProtectionScope.CurrentUser);
            RegistryKey.SetValue(RefreshTokenDatastoreKey, encryptedBytes, RegistryValueKind.Binary);
            RegistryKey.Flush();
        }
    }
}
