// STAND-IN: a small local replacement for the device registration web service ("Panda"), which
// can't be had here. It answers the library's calls from what it is sent, keeping devices, tokens
// and code pairs in memory. Start it with a prefix: mono PandaServer.exe http://127.0.0.1:8765/
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.Auth.Map.Stubs
{
    /// <summary>
    /// An HttpListener server that plays the device registration service.
    /// </summary>
    public class PandaServer : IDisposable
    {
        private const int TokenLifetimeInSeconds = 3600;

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _stateLock = new object();
        private readonly Dictionary<string, Device> _devicesByRefreshToken = new Dictionary<string, Device>();
        private readonly Dictionary<string, Device> _devicesByAccessToken = new Dictionary<string, Device>();
        private readonly Dictionary<string, string> _privateCodesByPublicCode = new Dictionary<string, string>();

        /// <summary>
        /// Creates a server for a prefix such as http://127.0.0.1:8765/.
        /// </summary>
        public PandaServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PandaServer.exe http://127.0.0.1:PORT/");
                Environment.Exit(2);
            }

            var server = new PandaServer(args[0]);
            server.Start();
            Console.WriteLine($"Stand-in Panda server listening on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening and answering on a background thread.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            Reply reply;
            try
            {
                string text;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }

                var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                var accessToken = request.Headers["x-amz-access-token"];
                lock (_stateLock)
                {
                    reply = Route(request.HttpMethod + " " + request.Url.AbsolutePath, body, accessToken);
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidCastException)
            {
                reply = RegisterError(400, "InvalidRequest", e.Message);
            }

            var bytes = Encoding.UTF8.GetBytes(reply.Body.ToString(Formatting.None));
            response.StatusCode = reply.Status;
            response.ContentType = "application/json";
            response.Headers["x-amzn-RequestId"] = Guid.NewGuid().ToString();
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private Reply Route(string call, JObject body, string accessToken)
        {
            switch (call)
            {
                case "POST /auth/register":
                    return Register((JObject)body["auth_data"] ?? new JObject());
                case "POST /auth/token":
                    return Token(body);
                case "POST /ap/exchangetoken/cookies":
                    return Cookies(body);
                case "GET /user/profile":
                    return Profile(accessToken);
                case "POST /auth/deregister":
                    return Deregister(accessToken);
                case "POST /auth/create/codepair":
                    return CreateCodePair(body);
                default:
                    return new Reply(404, new JObject { ["error"] = "not_found", ["error_description"] = call });
            }
        }

        private Reply Register(JObject authData)
        {
            string Field(string name) => (string)authData.SelectToken(name);

            Customer customer;
            if (authData["user_id"] != null || authData["password"] != null)
            {
                if (string.IsNullOrEmpty(Field("user_id")) || string.IsNullOrEmpty(Field("password")))
                {
                    return RegisterError(400, "InvalidValue", "The email and the password must not be empty.");
                }

                customer = Customer.ForEmail(Field("user_id"));
            }
            else if (authData["access_token"] != null)
            {
                if (!_devicesByAccessToken.TryGetValue(Field("access_token") ?? string.Empty, out var device))
                {
                    return RegisterError(400, "InvalidToken", "The access token is not valid.");
                }

                customer = device.Customer;
            }
            else if (authData["code_pair"] != null)
            {
                var publicCode = Field("code_pair.public_code") ?? string.Empty;
                if (!_privateCodesByPublicCode.TryGetValue(publicCode, out var privateCode) || privateCode != Field("code_pair.private_code"))
                {
                    return RegisterError(400, "InvalidValue", "The code pair is not known.");
                }

                _privateCodesByPublicCode.Remove(publicCode);
                customer = Customer.ForEmail(publicCode.ToLowerInvariant() + "@codepair.invalid");
            }
            else if (authData["authorization_code"] != null)
            {
                if (new[] { "client_id", "authorization_code", "code_verifier" }.Any(name => string.IsNullOrEmpty(Field(name))))
                {
                    return RegisterError(400, "InvalidValue", "The client id, authorization code and code verifier must not be empty.");
                }

                customer = Customer.ForEmail(Field("client_id") + "@authcode.invalid");
            }
            else
            {
                return RegisterError(400, "MissingValue", "No credential was sent.");
            }

            var registered = new Device { Customer = customer, RefreshToken = NewToken("Atzr|") };
            _devicesByRefreshToken[registered.RefreshToken] = registered;
            var bearer = new JObject
            {
                ["access_token"] = IssueAccessToken(registered),
                ["refresh_token"] = registered.RefreshToken,
                ["expires_in"] = TokenLifetimeInSeconds
            };
            var success = new JObject { ["tokens"] = new JObject { ["bearer"] = bearer }, ["customer_id"] = customer.Id };
            return new Reply(200, new JObject { ["response"] = new JObject { ["success"] = success } });
        }

        private Reply Token(JObject body)
        {
            if (!_devicesByRefreshToken.TryGetValue((string)body["source_token"] ?? string.Empty, out var device))
            {
                return InvalidGrant();
            }

            return new Reply(200, new JObject
            {
                ["access_token"] = IssueAccessToken(device),
                ["expires_in"] = TokenLifetimeInSeconds,
                ["token_type"] = "bearer"
            });
        }

        private Reply Cookies(JObject body)
        {
            if (!_devicesByRefreshToken.ContainsKey((string)body["source_token"] ?? string.Empty))
            {
                return InvalidGrant();
            }

            var domain = (string)body["domain"] ?? string.Empty;
            var expires = DateTime.UtcNow.AddSeconds(TokenLifetimeInSeconds).ToString("o");
            var cookies = new JArray(
                from name in new[] { "session-id", "at-main" }
                select new JObject
                {
                    ["Name"] = name,
                    ["Value"] = NewToken(string.Empty),
                    ["Path"] = "/",
                    ["Secure"] = true,
                    ["HttpOnly"] = true,
                    ["Expires"] = expires
                });
            var tokens = new JObject { ["cookies"] = new JObject { [domain] = cookies } };
            return new Reply(200, new JObject { ["response"] = new JObject { ["tokens"] = tokens } });
        }

        private Reply Profile(string accessToken)
        {
            if (!_devicesByAccessToken.TryGetValue(accessToken ?? string.Empty, out var device))
            {
                return InvalidToken();
            }

            var customer = device.Customer;
            return new Reply(200, new JObject { ["user_id"] = customer.Id, ["name"] = customer.Name, ["email"] = customer.Email });
        }

        private Reply Deregister(string accessToken)
        {
            if (!_devicesByAccessToken.TryGetValue(accessToken ?? string.Empty, out var device))
            {
                return InvalidToken();
            }

            _devicesByRefreshToken.Remove(device.RefreshToken);
            foreach (var token in _devicesByAccessToken.Where(pair => pair.Value == device).Select(pair => pair.Key).ToList())
            {
                _devicesByAccessToken.Remove(token);
            }

            return new Reply(200, new JObject { ["response"] = new JObject { ["success"] = new JObject() } });
        }

        private Reply CreateCodePair(JObject body)
        {
            int.TryParse((string)body["code_length"], out var length);
            int.TryParse((string)body["code_duration"], out var duration);
            var publicCode = NewToken(string.Empty).Substring(0, Math.Max(1, Math.Min(length > 0 ? length : 6, 32))).ToUpperInvariant();
            var privateCode = NewToken(string.Empty);
            _privateCodesByPublicCode[publicCode] = privateCode;
            return new Reply(200, new JObject
            {
                ["public_code"] = publicCode,
                ["private_code"] = privateCode,
                ["expires_in"] = duration > 0 ? duration : 600,
                ["polling_interval"] = 5,
                ["verification_uri"] = _listener.Prefixes.First() + "code"
            });
        }

        private string IssueAccessToken(Device device)
        {
            var token = NewToken("Atza|");
            _devicesByAccessToken[token] = device;
            return token;
        }

        private static string NewToken(string prefix)
        {
            var bytes = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return prefix + BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }

        private static Reply RegisterError(int status, string code, string message)
        {
            var error = new JObject { ["code"] = code, ["message"] = message };
            return new Reply(status, new JObject { ["response"] = new JObject { ["error"] = error } });
        }

        private static Reply InvalidGrant()
        {
            return new Reply(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "The refresh token is not valid." });
        }

        private static Reply InvalidToken()
        {
            return new Reply(401, new JObject { ["error"] = "invalid_token", ["error_description"] = "The access token is not valid." });
        }

        private class Reply
        {
            public Reply(int status, JObject body)
            {
                Status = status;
                Body = body;
            }

            public int Status { get; }
            public JObject Body { get; }
        }

        private class Device
        {
            public Customer Customer { get; set; }
            public string RefreshToken { get; set; }
        }

        private class Customer
        {
            public string Id { get; private set; }
            public string Name { get; private set; }
            public string Email { get; private set; }

            /// <summary>
            /// The same email gives the same customer id.
            /// </summary>
            public static Customer ForEmail(string email)
            {
                using (var sha = SHA256.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(email.ToLowerInvariant()));
                    return new Customer
                    {
                        Id = "amzn1.account." + BitConverter.ToString(hash, 0, 12).Replace("-", string.Empty),
                        Name = email.Split('@')[0],
                        Email = email
                    };
                }
            }
        }
    }
}
