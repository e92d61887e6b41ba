/*
 * Wraps a PandaService so that every call runs through one retry loop sharing an adaptive delay.
 * Each attempt first waits out the current delay, then waits for the network and returns a
 * NETWORK_TIMEOUT response if it stays unavailable, and only then calls the inner service. A null,
 * 429 or 5xx result, or an exception that passes ExceptionShouldBeBackedOff, lengthens the delay
 * and counts a try; any other result nudges the delay down and is returned as is. When the
 * configured tries run out, a MAX_RETRIES_EXCEEDED response is returned. The delay is an instance
 * field, so all calls through one instance slow down and recover together.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map.Utility;

namespace Amazon.Auth.Map.Services.Panda
{
    public class RetriablePandaService : IPandaService
    {
        /// <summary>
        /// Performs the actual calls; this class adds only waiting, network checks and retries
        /// around it.
        /// </summary>
        private readonly PandaService _base;
        private readonly IPandaSettings _settings;
        private readonly ILogger _logger;
        private readonly INetworkDetector _network;

        /// <summary>
        /// Delay applied before every attempt, zero meaning none; after construction it changes
        /// only inside locks on _backOffLock, while BackOffIfNeeded reads it without the lock.
        /// </summary>
        private TimeSpan _backOff;
        /// <summary>
        /// Time of the last growth step; with _lastAdvanceReceived it throttles each direction to
        /// one step per second, so a burst of concurrent failures grows the delay once rather than
        /// once per caller.
        /// </summary>
        private DateTimeOffset _lastBackOffReceived;
        private DateTimeOffset _lastAdvanceReceived;
        private readonly object _backOffLock = new object();

        /// <summary>
        /// Status codes at or above this are treated as server errors and retried with back-off.
        /// </summary>
        private const int ServerSideErrorStatusCode = 500;
        private const int BackOffStatusCode = 429;

        /// <summary>
        /// Smallest non-zero delay: growth from zero starts here, and shrinking below it drops to
        /// zero.
        /// </summary>
        private static readonly TimeSpan OneSecond = TimeSpan.FromSeconds(1);

        public RetriablePandaService(PandaService @base, IPandaSettings settings, ILogger logger,
            INetworkDetector network)
        {
            Require.IsNotNull(@base, nameof(@base));
            Require.IsNotNull(settings, nameof(settings));
            Require.IsNotNull(logger, nameof(logger));
            Require.IsNotNull(network, nameof(network));

            _base = @base;
            _settings = settings;
            _logger = logger;
            _network = network;

            _backOff = TimeSpan.Zero;
            // The timer methods call these delegates rather than the private methods, and both
            // read the current _backOff.
            BackOff = CalculateBackOff;
            Advance = CalculateAdvance;
        }

        public Func<TimeSpan> BackOff { get; }

        public Func<TimeSpan> Advance { get; }

        /// <summary>
        /// Calculates the next, longer back off time, capped at the configured maximum.
        /// </summary>
        private TimeSpan CalculateBackOff()
        {
            var maxTime = TimeSpan.FromSeconds(_settings.PandaServiceMaxBackOffInSeconds);
            // Multiplies the current delay by the factor with a one-second floor, so growth can
            // start from zero; with factor 2 and a 60-second maximum the steps are 0, 1, 2, 4, 8,
            // 16, 32, then 60 because 64 is capped.
            var next = TimeSpan.FromSeconds(Math.Max(_backOff.TotalSeconds * _settings.PandaServiceBackOffFactor, OneSecond.TotalSeconds));
            return TimeSpan.FromTicks(Math.Min(maxTime.Ticks, next.Ticks));
        }

        /// <summary>
        /// Calculates the next, shorter back off time, dropping to zero below one second.
        /// </summary>
        private TimeSpan CalculateAdvance()
        {
            // Divides by the factor; with factor 2 from 60 seconds the steps are 30, 15, 7.5,
            // 3.75, 1.875, then 0.9375 is below one second and becomes zero, ending back-off.
            var next = TimeSpan.FromSeconds(_backOff.TotalSeconds / _settings.PandaServiceBackOffFactor);
            if (next < OneSecond)
            {
                return TimeSpan.Zero;
            }

            return next;
        }

        /// <summary>
        /// Backs off the BackOff Retry Timer.
        /// </summary>
        private void BackOffRetryTimer()
        {
            lock (_backOffLock)
            {
                var maxTime = TimeSpan.FromSeconds(_settings.PandaServiceMaxBackOffInSeconds);
                // CalculateBackOff returns exactly maxTime once capped, so equality is enough to
                // stop growing and logging at the ceiling.
                if (_backOff == maxTime)
                {
                    //we're already at the max.
                    return;
                }

                var now = DateTimeOffset.Now;
                // Failed attempts landing within one second of the last step are ignored, so
                // parallel callers hitting the same outage count as a single step.
                if (now - _lastBackOffReceived < TimeSpan.FromSeconds(1))
                {
                    //back off was already called in the last second.
                    return;
                }

                _lastBackOffReceived = now;
                // BackOff reads _backOff, so reading and assigning inside the same lock keeps two
                // threads from both growing from the same old value.
                _backOff = BackOff();
                _logger.WriteLog("Backing Off Cloud Drive Service Calls To {0}", _backOff);
            }
        }

        /// <summary>
        /// Advances the BackOff Retry Timer.
        /// </summary>
        private void AdvanceRetryTimer()
        {
            lock (_backOffLock)
            {
                // Nothing to shrink at zero; this also keeps successful calls from logging when no
                // back-off is in effect.
                if (_backOff == TimeSpan.Zero)
                {
                    //we're already at the minumum.
                    return;
                }

                var now = DateTimeOffset.Now;
                // Same one-second throttle as growth but tracked separately, so a success right
                // after a failure can still shrink the delay.
                if (now - _lastAdvanceReceived < TimeSpan.FromSeconds(1))
                {
                    //advance retry timer was already called in the last second.
                    return;
                }

                _lastAdvanceReceived = now;
                _backOff = Advance();
                _logger.WriteLog("Advancing Cloud Drive Service Calls To {0}", _backOff);
            }
        }

        /// <summary>
        /// Waits if we're backing off.
        /// </summary>
        private Task BackOffIfNeeded()
        {
            // Zero returns an already completed task, so normal calls add no timer wait.
            if (_backOff == TimeSpan.Zero)
            {
                //we're not being backoff
                return Task.FromResult(0);
            }

            // The delay value is captured now; a change made by another call during the wait
            // doesn't shorten or extend it.
            return Task.Delay(_backOff);
        }

        /// <summary>
        /// Checks to see if the there's a network issue.
        /// </summary>
        private async Task<T> GetNetworkErrorIfOneOccurs<T>() where T : IPandaHttpResponse, new()
        {
            // Waits up to PandaNetworkTimeoutInSeconds; only IsAvailable is read from the result.
            var networkResult = await _network.WaitUntilNetworkIsAvailable(TimeSpan.FromSeconds(_settings.PandaNetworkTimeoutInSeconds));

            if (!networkResult.IsAvailable)
            {
                // Builds the failure locally with Constants.LocalHttpFailure, so callers get a
                // response object instead of an exception; its details carry the local check time.
                return new T
                {
                    StatusCode = Constants.LocalHttpFailure,
                    Error = "Network Not Available",
                    ErrorType = "NETWORK_TIMEOUT",
                    ErrorDetails = $"Network was not available when check at {DateTimeOffset.Now}."
                };
            }

            // For a reference-type T this is null, which Retriable reads as network available, go
            // ahead.
            return default(T);
        }

        /// <summary>
        /// Checks to see if the result is a back off code.
        /// </summary>
        private bool ResponseShouldBeBackedOff(IPandaHttpResponse response)
        {
            // A null response counts as retriable and grows the delay like a server error.
            if (response == null)
            {
                //retry if we got a null result.
                return true;
            }

            if (response.IsSuccessStatusCode)
            {
                return false;
            }

            // Success is decided first; otherwise only 429 or 500 and above back off, so 503
            // retries while 404 is returned to the caller unchanged.
            var shouldBackOff = response.StatusCode == (HttpStatusCode) BackOffStatusCode ||  //asked for backoff.
                                 (int) response.StatusCode >= ServerSideErrorStatusCode;   //server error
            if (shouldBackOff) {
                // The response is turned into an exception only so the log records its details.
                var ex = response.ToException();
                _logger.WriteLog(ex, "Received a back off response.");
            }

            return shouldBackOff;
        }

        /// <summary>
        /// Exception filter for Retriable: true catches the exception and counts a try, false lets
        /// it propagate out of Retriable without touching the delay or count. It logs every
        /// non-cancellation exception, including ones it then lets through.
        /// </summary>
        private bool ExceptionShouldBeBackedOff(Exception e)
        {
            if (e == null)
            {
                return false;
            }

            // Cancellation is never retried; TaskCanceledException derives from
            // OperationCanceledException, so the next check alone would cover both.
            if (e is TaskCanceledException)
            {
                return false;
            }

            if (e is OperationCanceledException)
            {
                return false;
            }
            _logger.WriteLog(e, "Error executing Cloud Drive Service call.");

            var exception = e as PandaHttpResponseException;

            // Any exception other than PandaHttpResponseException is retried; that type is retried
            // only when its status would be, so 503 retries while 401 propagates.
            return exception == null || ResponseShouldBeBackedOff(exception);
        }

        /// <summary>
        /// Retries a call to the Panda service while it should be backed off.
        /// </summary>
        private async Task<T> Retriable<T>(Func<Task<T>> func) where T : IPandaHttpResponse, new()
        {
            // With 3 configured the service is called at most 3 times; 0 or less skips the loop
            // and returns MAX_RETRIES_EXCEEDED without any call.
            var retries = _settings.PandaServiceRetries;
            var tries = 0;
            while (tries < retries)
            {
                try
                {
                    // The wait precedes even the first attempt, so a delay built up by earlier
                    // calls also slows new ones.
                    await BackOffIfNeeded();

                    // A network failure returns at once without counting a try or changing the
                    // delay.
                    var networkError = await GetNetworkErrorIfOneOccurs<T>();
                    if (networkError != null)
                    {
                        //There was a network error, return that instead of trying to call the service.
                        return networkError;
                    }

                    var response = await func();

                    if (ResponseShouldBeBackedOff(response))
                    {
                        BackOffRetryTimer();
                        tries++;
                        continue;
                    }

                    // Any non-back-off response, including ordinary errors such as 404, is
                    // returned and counts as progress that shortens the delay.
                    AdvanceRetryTimer();
                    return response;
                }
                catch (Exception e) when (ExceptionShouldBeBackedOff(e))
                {
                    // Counted exactly like a back-off response; the next pass waits the grown
                    // delay before trying again.
                    BackOffRetryTimer();
                    tries++;
                }
            }

            // Reached only after every try backed off; the details quote the configured count.
            return new T
            {
                StatusCode = Constants.LocalHttpFailure,
                Error = "Max Retries Exceeded",
                ErrorType = "MAX_RETRIES_EXCEEDED",
                ErrorDetails = $"Retried {retries} times and failed each time."
            };
        }

        /// <summary>
        /// Registers a device with email and password.
        /// </summary>
        public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(string email, string password)
        {
            // Each wrapper passes a lambda, so every retry makes a fresh call to the inner service
            // with the same arguments.
            return Retriable(() => _base.RegisterDeviceAsync(email, password));
        }

        /// <summary>
        /// Registers a device with an access token.
        /// </summary>
        public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(AmazonAccessToken accessToken)
        {
            return Retriable(() => _base.RegisterDeviceAsync(accessToken));
        }

        public Task<PandaDeregisterDeviceResponse> DeregisterDeviceAsync(AmazonAccessToken accessToken)
        {
            return Retriable(() => _base.DeregisterDeviceAsync(accessToken));
        }

        /// <summary>
        /// Refreshes an Amazon Refresh Token.
        /// </summary>
        public Task<PandaRefreshAccessTokenResponse> RefreshAccessTokenAsync(AmazonRefreshToken refreshToken)
        {
           return Retriable(() => _base.RefreshAccessTokenAsync(refreshToken));
        }

        /// <summary>
        /// Retrieves Cookies associated with an Amazon Refresh Token.
        /// </summary>
        public Task<PandaWebsiteCookiesResponse> GetAuthCookiesAsync(AmazonRefreshToken refreshToken)
        {
            return Retriable(() => _base.GetAuthCookiesAsync(refreshToken));
        }

        /// <summary>
        /// Gets the user profile associated with an Amazon Access Token.
        /// </summary>
        public Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken)
        {
            return Retriable(() => _base.GetUserProfileAsync(accessToken));
        }

        public Task<PandaRefreshAccessTokenResponse> GetScopedAccessTokenAsync(AmazonRefreshToken refreshToken, string clientId, string[] scopes = null)
        {
            return Retriable(() => _base.GetScopedAccessTokenAsync(refreshToken, clientId, scopes));
        }

        public Task<PandaCreateCodePairResponse> CreateCodePairAsync(string codeLength, string codeDuration)
        {
            return Retriable(() => _base.CreateCodePairAsync(codeLength, codeDuration));
        }

        public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(CodePair codePair)
        {
            return Retriable(() => _base.RegisterDeviceAsync(codePair));
        }

        public Task<PandaRegisterDeviceResponse> RegisterWithAuthorizationToken(string clientId, string codeVerifier, string authorizationCode)
        {
            return Retriable(() => _base.RegisterWithAuthorizationToken(clientId, codeVerifier, authorizationCode));
        }
    }
}
