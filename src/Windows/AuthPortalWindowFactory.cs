using CefSharp;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Amazon.Auth.Map.Windows
{
    /// <summary>
    /// A factory service used to create a window wrapper for CefSharp.Wpf lib so we can inject it.
    /// </summary>
    public class AuthPortalWindowFactory : IAuthPortalWindow
    {
        // Dependencies handed to the window.
        private readonly IAuthPortalUrl _authPortalUrl;
        private readonly IFraudMetadata _fraudMetadata;
        private readonly INetworkDetector _networkDetector;

        // Request Handling of the CefBrowser
        private readonly IRequestHandler _authPortalBrowserRequestHandler;

        /// <summary>
        /// Constructs an instance of AuthPortalWindowFactory with the specified dependencies.
        /// </summary>
        /// <param name="authPortalUrl">The authentication portal URL.</param>
        /// <param name="fraudMetadata">The fraud metadata providing the cookie.</param>
        /// <param name="networkDetector">The network detector.</param>
        /// <param name="authPortalBrowserRequestHandler">The request handler of the browser.</param>
        public AuthPortalWindowFactory(IAuthPortalUrl authPortalUrl, IFraudMetadata fraudMetadata, INetworkDetector networkDetector, IRequestHandler authPortalBrowserRequestHandler)
        {
            _authPortalUrl = authPortalUrl;
            _fraudMetadata = fraudMetadata;
            _networkDetector = networkDetector;
            _authPortalBrowserRequestHandler = authPortalBrowserRequestHandler;
        }

        public Task<string> ShowAuthPortal()
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;

            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

            Action action = async () =>
            {
                try
                {
                    using (AuthPortalWindow authPortalWindow =
                       new AuthPortalWindow(_authPortalUrl, _fraudMetadata, _networkDetector, _authPortalBrowserRequestHandler)
                    )
                    {
                        Application.Current.MainWindow = authPortalWindow;
                        string tokenReceived = await authPortalWindow.ShowAuthPortal();
                        tcs.SetResult(tokenReceived);
                    }
                }
                catch (Exception e)
                {
                    // The caller's task fails with the window's exception instead of waiting forever.
                    tcs.TrySetException(e);
                }
            };

            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }

            return tcs.Task;
        }
    }
}
