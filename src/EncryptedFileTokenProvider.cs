using Amazon.Auth.Map.Utility;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// An implementation of <see cref="ITokenProvider"/> which uses an encrypted file to store the <see cref="AmazonRefreshToken"/>.
    /// </summary>
    public class EncryptedFileTokenProvider : ITokenProvider
    {
        /// <summary>
        /// 32 Char long salt considered as IV for AES-256.
        /// </summary>
        internal const string RefreshToken256BitEncryptionVector = "IV_PLACEHOLDER_32_CHARACTERS_XXX";

        /// <summary>
        /// The refresh token filename.
        /// </summary>
        internal const string RefreshTokenFileName = "refresh-token";

        /// <summary>
        /// The information about this application.
        /// </summary>
        private readonly IAppInfo _appInfo;

        /// <summary>
        /// The logger to use.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// The currently stored <see cref="AmazonAccessToken"/>.
        /// </summary>
        private AmazonAccessToken _accessToken;

        private readonly object _refreshTokenLock = new object();

        /// <summary>
        /// Creates a new instance of the <see cref="EncryptedFileTokenProvider"/> class.
        /// </summary>
        /// <param name="appInfo">The information about the application.</param>
        /// <param name="logger">A <see cref="ILogger"/> to use for exceptions.</param>
        public EncryptedFileTokenProvider(IAppInfo appInfo, ILogger logger)
        {
            // Validate the parameters.
            Require.IsNotNull(appInfo, nameof(appInfo));
            Require.IsNotNull(logger, nameof(logger));

            // Store the parameters.
            _appInfo = appInfo;
            _logger = logger;
        }

        /// <summary>
        /// Gets the access token from local storage.
        /// </summary>
        /// <returns>The access token.</returns>
        public AmazonAccessToken GetAccessToken()
        {
            return _accessToken ?? new AmazonAccessToken();
        }

        /// <summary>
        /// Gets the refresh token.
        /// </summary>
        /// <returns>The refresh token.</returns>
        public AmazonRefreshToken GetRefreshToken()
        {
            // Return the refresh token.
            return GetInternalRefreshToken() ?? new AmazonRefreshToken();
        }

        /// <summary>
        /// Sets the access token.
        /// </summary>
        /// <param name="accessToken">The access token to set.</param>
        public void SetAccessToken(AmazonAccessToken accessToken)
        {
            // Store the access token in memory.
            _accessToken = accessToken;
        }

        /// <summary>
        /// Sets the refresh token.
        /// </summary>
        /// <param name="refreshToken">The refresh token to set.</param>
        public void SetRefreshToken(AmazonRefreshToken refreshToken)
        {
            // Set the refresh token.
            SetInternalRefreshToken(refreshToken);
        }

        /// <summary>
        /// Removes tokens.
        /// </summary>
        public void RemoveStoredTokens()
        {
            // Remove all of the refresh tokens.
            DeleteInternalRefreshToken();

            // Clear the access tokens.
            _accessToken = new AmazonAccessToken();
        }

        /// <summary>
        /// Gets the stored refresh token.
        /// </summary>
        /// <returns>The refresh token.</returns>
        private AmazonRefreshToken GetInternalRefreshToken()
        {
            lock (_refreshTokenLock)
            {
                try
                {
                    // Compute the refresh tokens file path.
                    string tokenFilePath = Path.Combine(_appInfo.LocalStoragePath, RefreshTokenFileName);

                    // Check to see if the file already exists.
                    if (File.Exists(tokenFilePath))
                    {
                        // Decrypt and return the value.
                        string value = Decrypt(File.ReadAllBytes(tokenFilePath), _appInfo.DeviceSerialId, RefreshToken256BitEncryptionVector);
                        return new AmazonRefreshToken(value);
                    }
                }
                catch (Exception e)
                {
                    // An exception occurred, so log it.
                    _logger.WriteLog("Failed to get refresh token.", e);
                }

                // Just return an empty refresh token.
                return new AmazonRefreshToken();
            }
        }

        /// <summary>
        /// Sets the internal refresh token.
        /// </summary>
        /// <param name="refreshToken">The refresh token.</param>
        private void SetInternalRefreshToken(AmazonRefreshToken refreshToken)
        {
            // Validate the token has a value.
            if (!refreshToken.HasValue)
            {
                throw new ArgumentException($"The '{nameof(refreshToken)}' must have a value to store.", nameof(refreshToken));
            }

            lock (_refreshTokenLock)
            {
                try
                {
                    // Compute the refresh tokens file path.
                    string tokenFilePath = Path.Combine(_appInfo.LocalStoragePath, RefreshTokenFileName);

                    // Encrypt the refresh token first, so a failure keeps the stored one.
                    byte[] bytes = Encrypt(refreshToken.Value, _appInfo.DeviceSerialId, RefreshToken256BitEncryptionVector);

                    // If there's already a file, delete it.
                    if (File.Exists(tokenFilePath))
                    {
                        File.Delete(tokenFilePath);
                    }

                    // Write the refresh token.
                    File.WriteAllBytes(tokenFilePath, bytes);
                }
                catch (Exception e)
                {
                    // An exception occurred so log it.
                    _logger.WriteLog("Failed to set refresh token.", e);
                }
            }
        }

        /// <summary>
        /// Deletes the internal refresh token.
        /// </summary>
        private void DeleteInternalRefreshToken()
        {
            lock (_refreshTokenLock)
            {
                try
                {
                    // Compute the refresh tokens file path.
                    string tokenFilePath = Path.Combine(_appInfo.LocalStoragePath, RefreshTokenFileName);

                    // If there's already a file, delete it.
                    if (File.Exists(tokenFilePath))
                    {
                        File.Delete(tokenFilePath);
                    }
                }
                catch (Exception e)
                {
                    // An exception occurred so log it.
                    _logger.WriteLog("Failed to delete refresh token.", e);
                }
            }
        }

        /// <summary>
        /// Encrypts the contents using 256-bit AES with the specified key.
        /// </summary>
        /// <param name="content">The content to encrypt.</param>
        /// <param name="key">The encryption key.</param>
        /// <param name="iv">The 256-bit (32-character) salt used as IV.</param>
        /// <returns>The content encrypted.</returns>
        private static byte[] Encrypt(string content, string key, string iv)
        {
            // Encode the key and IV as UTF-8.
            byte[] keyAsBytes = Encoding.UTF8.GetBytes(key);
            byte[] ivAsBytes = Encoding.UTF8.GetBytes(iv);

            // Call the function to encrypt then return the result.
            return Encrypt(Encoding.UTF8.GetBytes(content), keyAsBytes, ivAsBytes);
        }

        /// <summary>
        /// Encrypts the text bytes using 256-bit AES with the specified key.
        /// </summary>
        /// <param name="textBytes">The text to encrypt.</param>
        /// <param name="key">The encryption key.</param>
        /// <param name="iv">The 256-bit (32-character) salt used as IV.</param>
        /// <returns>The content encrypted.</returns>
        private static byte[] Encrypt(byte[] textBytes, byte[] key, byte[] iv)
        {
            // Create the crypto provider.
            using (AesCryptoServiceProvider crypto = new AesCryptoServiceProvider())
            {
                // Set the key, IV, mode (CBC) and padding (PKCS7 is standard).
                crypto.Key = key.Take(crypto.KeySize / 8).ToArray();
                crypto.IV = iv.Take(crypto.BlockSize / 8).ToArray();
                crypto.Mode = CipherMode.CBC;
                crypto.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform cryptoTransform = crypto.CreateEncryptor(crypto.Key, crypto.IV))
                {
                    using (MemoryStream memOut = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(memOut, cryptoTransform, CryptoStreamMode.Write))
                        {
                            cs.Write(textBytes, 0, textBytes.Length);
                            cs.FlushFinalBlock();
                            return memOut.ToArray();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts the content using 256-bit AES with the specified key.
        /// </summary>
        /// <param name="content">The content to decrypt.</param>
        /// <param name="key">The decryption key.</param>
        /// <param name="iv">The 256-bit (32-character) salt used as IV.</param>
        /// <returns>The content decrypted.</returns>
        private static string Decrypt(byte[] content, string key, string iv)
        {
            // Encode the key as ASCII and the IV as UTF-8.
            byte[] keyAsBytes = Encoding.ASCII.GetBytes(key);
            byte[] ivAsBytes = Encoding.UTF8.GetBytes(iv);

            // Call the function to decrypt then return the result.
            byte[] contentBytes = Decrypt(content, keyAsBytes, ivAsBytes);
            return Encoding.UTF8.GetString(contentBytes).Trim('\0');
        }

        /// <summary>
        /// Decrypts the content bytes using 256-bit AES with the specified key.
        /// </summary>
        /// <param name="textBytes">The content to decrypt.</param>
        /// <param name="key">The decryption key.</param>
        /// <param name="iv">The 256-bit (32-character) salt used as IV.</param>
        /// <returns>The content decrypted.</returns>
        private static byte[] Decrypt(byte[] textBytes, byte[] key, byte[] iv)
        {
            // Create the crypto provider.
            using (AesCryptoServiceProvider crypto = new AesCryptoServiceProvider())
            {
                // Set the key, IV, mode (CBC) and padding (PKCS7 is standard).
                crypto.Key = key.Take(crypto.KeySize / 8).ToArray();
                crypto.IV = iv.Take(crypto.BlockSize / 8).ToArray();
                crypto.Mode = CipherMode.CBC;
                crypto.Padding = PaddingMode.PKCS7;

                using (MemoryStream memIn = new MemoryStream(textBytes))
                {
                    using (ICryptoTransform cryptoTransform = crypto.CreateDecryptor(crypto.Key, crypto.IV))
                    {
                        using (CryptoStream cs = new CryptoStream(memIn, cryptoTransform, CryptoStreamMode.Read))
                        {
                            byte[] temp = new byte[textBytes.Length];
                            cs.Read(temp, 0, textBytes.Length);
                            return temp;
                        }
                    }
                }
            }
        }
    }
}
