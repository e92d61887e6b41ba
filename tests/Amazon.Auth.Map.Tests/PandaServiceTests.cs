/*
 * Runs the retrying service client against a local PandaServer that the fixture starts once for
 * the whole class. Tests cover each registration route, refresh, scoped tokens, cookies, profile
 * and deregistration. The retry tests instead give HttpClient a ReplyingHandler, which scripts the
 * status of each call and counts the calls. TestApp's three tries and zero-second back-off cap
 * keep those tests short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map.Services.Panda;
using Amazon.Auth.Map.Stubs;
using Xunit;

namespace Amazon.Auth.Map.Tests
{
    public sealed class PandaServerFixture : IDisposable
    {
        public PandaServerFixture()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped so the server can bind
            // that same port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            Server = new PandaServer(BaseUrl);
            Server.Start();
        }

        public string BaseUrl { get; }
        public PandaServer Server { get; }
        public void Dispose() => Server.Dispose();
    }

    public class PandaServiceTests : IClassFixture<PandaServerFixture>
    {
        private readonly RetriablePandaService _service;

        public PandaServiceTests(PandaServerFixture fixture)
        {
            // xUnit makes a new class instance for each test, so each test gets its own client and
            // service while all share the one server.
            _service = CreateService(new HttpClient(), new TestNetwork(), fixture.BaseUrl);
        }

        /// <summary>
        /// The default URL is port 1 on loopback, where nothing is expected to listen, so a plain
        /// HttpClient fails to connect. Tests that pass their own handler never open a socket.
        /// </summary>
        private static RetriablePandaService CreateService(HttpClient httpClient, TestNetwork network, string baseUrl = "http://127.0.0.1:1/")
        {
            var app = new TestApp { BaseUrl = baseUrl };
            return new RetriablePandaService(new PandaService(httpClient, app, app, new Environment()), app, app, new NetworkDetector(network));
        }

        /// <summary>
        /// Asserts that a registration reply succeeded and has a request id, then turns it into an
        /// unexpired access token and a refresh token.
        /// </summary>
        private static (AmazonAccessToken, AmazonRefreshToken) Tokens(PandaRegisterDeviceResponse response)
        {
            Assert.True(response.IsSuccessStatusCode, response.Error);
            Assert.False(string.IsNullOrEmpty(response.AmazonRequestId));
            var access = AmazonAccessToken.FromPanda(response);
            var refresh = AmazonRefreshToken.FromPanda(response);
            Assert.True(access.HasValue && !access.IsExpired && refresh.HasValue);
            return (access, refresh);
        }

        private async Task<(AmazonAccessToken, AmazonRefreshToken)> RegisterAsync()
        {
            return Tokens(await _service.RegisterDeviceAsync("reader@example.com", "secret"));
        }

        [Fact]
        public async Task RegistersByEmailAndPasswordAndRefusesAnEmptyPassword()
        {
            await RegisterAsync();

            // An empty password comes back as a 400 reply with the server's error type and message
            // filled in, not as an exception.
            var refused = await _service.RegisterDeviceAsync("reader@example.com", "");
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal("InvalidValue", refused.ErrorType);
            Assert.Contains("must not be empty", refused.Error);
        }

        [Fact]
        public async Task RegistersByAccessToken()
        {
            var (access, _) = await RegisterAsync();
            Tokens(await _service.RegisterDeviceAsync(access));
        }

        [Fact]
        public async Task RegistersByCodePair()
        {
            // Length and lifetime go in as strings; the reply must give an eight-character public
            // code and a 300-second lifetime.
            var pair = await _service.CreateCodePairAsync("8", "300");
            Assert.Equal(8, pair.public_code.Length);
            Assert.Equal(300, pair.expires_in);

            // A wrong private code is refused with 400, and the correct pair still registers
            // afterwards, so a failed try does not use up the pair.
            var wrong = await _service.RegisterDeviceAsync(new CodePair { public_code = pair.public_code, private_code = "guess" });
            Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
            Tokens(await _service.RegisterDeviceAsync(new CodePair { public_code = pair.public_code, private_code = pair.private_code }));
        }

        [Fact]
        public async Task RegistersByAuthorizationCode()
        {
            Tokens(await _service.RegisterWithAuthorizationToken("client-1", "verifier", "auth-code"));
        }

        [Fact]
        public async Task RefreshesAccessToken()
        {
            var (access, refresh) = await RegisterAsync();
            var refreshed = AmazonAccessToken.FromPanda(await _service.RefreshAccessTokenAsync(refresh));
            Assert.True(refreshed.HasValue && !refreshed.IsExpired);
            // Refresh must issue a new access token value, not return the one from registration.
            Assert.NotEqual(access.Value, refreshed.Value);
        }

        [Fact]
        public async Task GetsScopedAccessToken()
        {
            var (_, refresh) = await RegisterAsync();
            var scoped = await _service.GetScopedAccessTokenAsync(refresh, "client-1", new[] { "profile", "alexa:all" });
            Assert.True(scoped.IsSuccessStatusCode);
            Assert.Equal("bearer", scoped.token_type);
        }

        [Fact]
        public async Task GetsCookiesWithTheirDomains()
        {
            var (_, refresh) = await RegisterAsync();
            var cookies = (await _service.GetAuthCookiesAsync(refresh)).response.tokens.cookies;
            Assert.NotEmpty(cookies);
            // Each cookie must carry its domain and an expiry still in the future.
            Assert.All(cookies, cookie => Assert.Equal(".amazon.com", cookie.Domain));
            Assert.All(cookies, cookie => Assert.True(cookie.Expires > DateTime.UtcNow));
        }

        [Fact]
        public async Task GetsUserProfile()
        {
            var (access, _) = await RegisterAsync();
            var profile = await _service.GetUserProfileAsync(access);
            Assert.Equal("reader@example.com", profile.email);
            Assert.StartsWith("amzn1.account.", profile.user_id);
        }

        [Fact]
        public async Task DeregisterEndsTheRefreshToken()
        {
            var (access, refresh) = await RegisterAsync();
            // After deregistering with the access token, the refresh token is refused with 400 and
            // invalid_grant, and the profile call with the old access token gets 401.
            Assert.True((await _service.DeregisterDeviceAsync(access)).IsSuccessStatusCode);

            var refused = await _service.RefreshAccessTokenAsync(refresh);
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal("invalid_grant", refused.ErrorType);
            Assert.Equal("The refresh token is not valid.", refused.Error);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _service.GetUserProfileAsync(access)).StatusCode);
        }

        [Theory]
        [InlineData(429)]
        [InlineData(503)]
        public async Task RetriesThrottledAndServerErrors(int status)
        {
            // The first reply is the throttling or server error and the second is OK, so exactly
            // one retry is expected: two calls and an OK result.
            var handler = new ReplyingHandler((HttpStatusCode)status, HttpStatusCode.OK);
            var reply = await CreateService(new HttpClient(handler), new TestNetwork()).GetUserProfileAsync(new AmazonAccessToken("Atza|a"));
            Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
            Assert.Equal(2, handler.Calls);
        }

        [Fact]
        public async Task ReturnsAClientErrorAsItIs()
        {
            // A 403 is not retried. The error field of its JSON body becomes ErrorType, and the
            // x-amzn-RequestId header becomes AmazonRequestId.
            var handler = new ReplyingHandler(HttpStatusCode.Forbidden, HttpStatusCode.NotFound);
            var service = CreateService(new HttpClient(handler), new TestNetwork());
            var reply = await service.GetUserProfileAsync(new AmazonAccessToken("Atza|a"));
            Assert.Equal(HttpStatusCode.Forbidden, reply.StatusCode);
            Assert.Equal("invalid_token", reply.ErrorType);
            Assert.Equal("request-1", reply.AmazonRequestId);
            Assert.Equal(1, handler.Calls);

            // The 404 has a body that is not JSON, so ErrorType holds the status number and Error
            // the reason phrase.
            var notFound = await service.GetUserProfileAsync(new AmazonAccessToken("Atza|a"));
            Assert.Equal("404", notFound.ErrorType);
            Assert.Equal("Not Found", notFound.Error);
        }

        [Fact]
        public async Task GivesMaxRetriesExceededWhenEveryTryFails()
        {
            // Three 500s use up the three tries, so the queued OK is never reached. The reply then
            // carries the non-HTTP status 700 with MAX_RETRIES_EXCEEDED.
            var handler = new ReplyingHandler(HttpStatusCode.InternalServerError, HttpStatusCode.InternalServerError, HttpStatusCode.InternalServerError, HttpStatusCode.OK);
            var reply = await CreateService(new HttpClient(handler), new TestNetwork()).RefreshAccessTokenAsync(new AmazonRefreshToken("Atzr|r"));
            Assert.Equal(700, (int)reply.StatusCode);
            Assert.Equal("MAX_RETRIES_EXCEEDED", reply.ErrorType);
            Assert.Equal(3, handler.Calls);
        }

        [Fact]
        public async Task RetriesWhenTheServiceCannotBeReached()
        {
            // Connection failures to the port-1 URL count as failed tries and end in
            // MAX_RETRIES_EXCEEDED rather than an exception.
            var reply = await CreateService(new HttpClient(), new TestNetwork()).RegisterDeviceAsync("reader@example.com", "secret");
            Assert.Equal("MAX_RETRIES_EXCEEDED", reply.ErrorType);
        }

        [Fact]
        public async Task GivesNetworkTimeoutWithoutCallingTheService()
        {
            var handler = new ReplyingHandler(HttpStatusCode.OK);
            // With the network reported down, the reply is NETWORK_TIMEOUT and the handler sees
            // zero calls.
            var reply = await CreateService(new HttpClient(handler), new TestNetwork { IsAvailable = false }).RefreshAccessTokenAsync(new AmazonRefreshToken("Atzr|r"));
            Assert.Equal("NETWORK_TIMEOUT", reply.ErrorType);
            Assert.Equal(0, handler.Calls);
        }

        /// <summary>
        /// Answers each call with the next status, and a token error body on a failure.
        /// </summary>
        private class ReplyingHandler : HttpMessageHandler
        {
            /// <summary>
            /// One status is dequeued per call, so a test must list at least as many statuses as
            /// the calls it expects. An extra call makes Dequeue throw on the empty queue.
            /// </summary>
            private readonly Queue<HttpStatusCode> _statuses;

            public ReplyingHandler(params HttpStatusCode[] statuses)
            {
                _statuses = new Queue<HttpStatusCode>(statuses);
            }

            public int Calls { get; private set; }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Calls++;
                var status = _statuses.Dequeue();
                // OK gets an empty JSON object, 404 gets plain text that is not JSON, and any
                // other status gets a token error body.
                var body = status == HttpStatusCode.OK ? "{}"
                    : status == HttpStatusCode.NotFound ? "Not here"
                    : "{\"error\":\"invalid_token\",\"error_description\":\"no\"}";
                var response = new HttpResponseMessage(status) { Content = new StringContent(body) };
                // The request id is numbered from the call count, which starts at 1, so the first
                // reply carries request-1.
                response.Headers.Add("x-amzn-RequestId", "request-" + Calls);
                return Task.FromResult(response);
            }
        }
    }
}
