using System;
using MonoMac.AppKit;
using MonoMac.Foundation;
using System.Threading.Tasks;
using System.Timers;
using Amazon.Auth.Map.Mac;

namespace Amazon.Auth.Map
{
    public class AuthPortalWindowFactory : NSObject, IAuthPortalWindow
    {
        private readonly IAppInfo _appInfo;
        private readonly IAuthPortalUrl _authPortalUrl;
        private readonly IFraudMetadata _fraudMetadata;
        private readonly INetworkDetector _networkDetector;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthPortalWindowFactory"/> class.
        /// </summary>
        public AuthPortalWindowFactory(IAppInfo appInfo, IAuthPortalUrl authPortalUrl, 
            IFraudMetadata fraudMetadata, INetworkDetector networkDetector)
        {
            _appInfo = appInfo;
            _authPortalUrl = authPortalUrl;
            _fraudMetadata = fraudMetadata;
            _networkDetector = networkDetector;
        }

        /// <summary>
        /// Shows the auth portal window on the main thread.
        /// </summary>
        /// <returns>A task to wait on that will return the amazon auth token.</returns>
        public Task<string> ShowAuthPortal()
        {
            var tcs = new TaskCompletionSource<string>();

            async void portalShow()
            {
                var authPortalWindow = new AuthPortalWindow(_authPortalUrl, _fraudMetadata, _networkDetector);
                // Cross-thread checks are turned off for the whole application, not only for this
                // window.
                NSApplication.CheckForIllegalCrossThreadCalls = false;
                var result = await authPortalWindow.ShowAuthPortal();
                // SetResult would throw if called twice; each call to ShowAuthPortal creates its
                // own source and window, so here it runs once.
                tcs.SetResult(result);
            }
                
            // The window must be created and shown on the main thread; the returned task completes
            // there once the token is captured.
            BeginInvokeOnMainThread(portalShow);

            return tcs.Task;
        }
    }
}
