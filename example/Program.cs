/*
 * Runs the library's device sign-in flow once from the command line and prints what each step
 * returned. Program supplies the app information, the log and the service settings, and passes
 * itself to the services as those interfaces. RunAsync registers with an email and password and
 * keeps the returned tokens in an EncryptedFileTokenProvider. It then refreshes the access token,
 * reads the profile and the cookies, deregisters, tries one more refresh and removes the stored
 * tokens. Exit code 2 means wrong arguments, 1 a failed registration, and 0 everything else, even
 * when a later step fails.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.Auth.Map.Services.Panda;
using Amazon.Auth.Map.Windows;

namespace Amazon.Auth.Map.Example
{
    /// <summary>
    /// Signs a device in and out through the library, as a calling app would, and prints what each
    /// step returned. Usage: Example.exe BASE_URL EMAIL PASSWORD FOLDER
    /// </summary>
    public class Program : IAppInfo, ILogger, IPandaSettings
    {
        private readonly string _email;
        private readonly string _password;

        /// <summary>
        /// Takes the arguments in the order the usage line gives; Main has already checked that
        /// there are exactly four.
        /// </summary>
        private Program(string[] args)
        {
            BaseUrl = args[0];
            _email = args[1];
            _password = args[2];
            LocalStoragePath = args[3];
        }

        public string LocalStoragePath { get; }
        public string DeviceSerialId => "6A1F3C2E-8B4D-4E5F-9A0B-1C2D3E4F5A6B";
        public string AppName => "Amazon.Auth.Map.Example";
        public string AppVersion => "1.0";
        public string DeviceType => "A2EXAMPLE0001";
        public string BaseUrl { get; }
        public int PandaServiceMaxBackOffInSeconds => 8;
        public double PandaServiceBackOffFactor => 2;
        public int PandaServiceRetries => 3;
        public int PandaNetworkTimeoutInSeconds => 10;

        public void WriteLog(string message, Exception exception) => Console.Error.WriteLine($"{message} {exception.Message}");
        public void WriteLog(string format, params object[] args) => Console.Error.WriteLine(format, args);
        public void WriteLog(Exception exception, string message) => Console.Error.WriteLine($"{message} {exception.Message}");

        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: Example.exe BASE_URL EMAIL PASSWORD FOLDER");
                return 2;
            }

            // Blocks Main until the whole flow is done; GetResult rethrows an exception from
            // RunAsync as it is, not wrapped in an AggregateException.
            return new Program(args).RunAsync().GetAwaiter().GetResult();
        }

        private async Task<int> RunAsync()
        {
            // The using blocks dispose in reverse order, so the detector stops following the
            // network source before the source itself is disposed.
            using (var networkSource = new NetworkChangeEventSource())
            using (var networkDetector = new NetworkDetector(networkSource))
            using (var httpClient = new HttpClient())
            {
                var panda = new RetriablePandaService(new PandaService(httpClient, this, this, new Environment()), this, this, networkDetector);
                var tokenStore = new EncryptedFileTokenProvider(this, this);

                // No later step can work without the tokens that registration returns, so a failed
                // registration ends the run with exit code 1.
                var registered = await panda.RegisterDeviceAsync(_email, _password);
                if (!Print("Register", registered))
                {
                    return 1;
                }

                tokenStore.SetAccessToken(AmazonAccessToken.FromPanda(registered));
                tokenStore.SetRefreshToken(AmazonRefreshToken.FromPanda(registered));
                Console.WriteLine($"  customer {registered.response.success.customer_id}, access token expires {tokenStore.GetAccessToken().Expiration:u}");

                // A failed refresh is only printed, and the access token from registration stays
                // in the store for the later steps.
                var refreshed = await panda.RefreshAccessTokenAsync(tokenStore.GetRefreshToken());
                if (Print("Refresh", refreshed))
                {
                    tokenStore.SetAccessToken(AmazonAccessToken.FromPanda(refreshed));
                    Console.WriteLine($"  new access token expires {tokenStore.GetAccessToken().Expiration:u}");
                }

                var profile = await panda.GetUserProfileAsync(tokenStore.GetAccessToken());
                if (Print("Profile", profile))
                {
                    Console.WriteLine($"  {profile.name} <{profile.email}>, {profile.user_id}");
                }

                // The cookie exchange takes the refresh token, while the profile and deregister
                // calls take the access token.
                var cookies = await panda.GetAuthCookiesAsync(tokenStore.GetRefreshToken());
                if (Print("Cookies", cookies))
                {
                    Console.WriteLine("  " + string.Join(", ", cookies.response.tokens.cookies.Select(cookie => $"{cookie.Name} ({cookie.Domain})")));
                }

                var deregistered = await panda.DeregisterDeviceAsync(tokenStore.GetAccessToken());
                Print("Deregister", deregistered);

                // Shows whether the refresh token still gets an access token once the device is
                // deregistered; the outcome does not change the exit code.
                Print("Refresh after deregister", await panda.RefreshAccessTokenAsync(tokenStore.GetRefreshToken()));
                tokenStore.RemoveStoredTokens();
                return 0;
            }
        }

        /// <summary>
        /// Prints a reply's status, and its parsed error where it failed.
        /// </summary>
        private static bool Print(string step, IPandaHttpResponse response)
        {
            // The status is printed as its number, such as 401. The returned success flag lets
            // callers decide whether the reply's fields are worth reading.
            Console.WriteLine(response.IsSuccessStatusCode
                ? $"{step}: {(int)response.StatusCode} OK (request {response.AmazonRequestId})"
                : $"{step}: {(int)response.StatusCode} {response.ErrorType}: {response.Error}");
            return response.IsSuccessStatusCode;
        }
    }
}
