using Amazon.Auth.Map.Services.Panda;
using CefSharp;
using CefSharp.Wpf;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Amazon.Auth.Map.Windows
{
    /// <summary>
    /// Interaction logic for AuthPortalWindow.xaml
    /// </summary>
    public partial class AuthPortalWindow : Window, IDisposable, INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private const string UserAgent = "Mozilla/5.0 (Linux; Android 4.4; Nexus 5 Build/_BuildID_) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/30.0.0.0 Mobile Safari/537.36";

        // This contains the token that indicates successful authentication.
        private readonly TaskCompletionSource<string> _authTokenReceived = new TaskCompletionSource<string>();

        // These come from the factory class into this window.
        private readonly IAuthPortalUrl _authPortalUrl;
        private readonly IFraudMetadata _fraudMetadata;
        private readonly INetworkDetector _networkDetector;
        private readonly IDisposable _networkSubscription;

        private const float StandardDpiValue = 96f;

        public AuthPortalWindow(IAuthPortalUrl authPortalUrl, IFraudMetadata fraudMetadata, INetworkDetector networkDetector, CefSharp.IRequestHandler authPortalBrowserRequestHandler)
        {
            // Load and Initialize the window once
            Loaded += WindowLoaded;

            if (!Cef.IsInitialized)
            {
                Cef.Initialize(new CefSettings() { UserAgent = UserAgent });
            }

            InitializeComponent();

            _authPortalUrl = authPortalUrl;
            _fraudMetadata = fraudMetadata;
            _networkDetector = networkDetector;
            _networkSubscription = _networkDetector.Subscribe(OnNetworkAvailabilityChanged);
            Closed += OnAuthPortalWindowClosed;

            // Default the Back Button and Spinner to invisible before anything loads
            IsBackButtonVisible = Visibility.Collapsed;
            IsNetworkAvailable = Visibility.Collapsed;

            _authPortalView.Browser.LifeSpanHandler = new AuthPortalWindowExternalBrowserPopupHandler();
            _authPortalView.Browser.RequestHandler = authPortalBrowserRequestHandler;
            _authPortalView.Browser.FrameLoadStart += OnFrameLoadStart;
            _authPortalView.Browser.FrameLoadEnd += OnFrameLoadEnd;
            _authPortalView.BackButton.Click += OnBackButton;
            _authPortalView.RetryButton.Click += OnRetryButton;
        }

        public void Dispose()
        {
            // Runs the following code on the UI thread
            Dispatcher.Invoke(() =>
            {
                this.Close();
                Closed -= OnAuthPortalWindowClosed;
                _authPortalView.Browser.FrameLoadStart -= OnFrameLoadStart;
                _authPortalView.Browser.FrameLoadEnd -= OnFrameLoadEnd;
                _authPortalView.BackButton.Click -= OnBackButton;
                _authPortalView.RetryButton.Click -= OnRetryButton;
                _networkSubscription.Dispose();
            });
        }

        #region Setting DpiValue Properties to Handle Screen Resolution

        /// <summary>
        /// Calculate the zoom value based on the dpi of the screen
        /// </summary>
        public double ComputedZoomValue
        {
            get
            {
                return DpiValue <= StandardDpiValue ? 0 : ((DpiValue - StandardDpiValue) / 48);
            }
        }

        /// <summary>
        /// DpiValue
        /// </summary>
        public double DpiValue { get; set; }

        #endregion Setting DpiValue Properties to Handle Screen Resolution

        #region Adding Data Binding to Back Button

        private Visibility _isBackButtonVisible;
        public Visibility IsBackButtonVisible
        {
            get
            {
                return _isBackButtonVisible;
            }
            set
            {
                _isBackButtonVisible = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsBackButtonVisible)));
            }
        }

        #endregion Adding Data Binding to Back Button

        #region Adding Data Binding to Spinner

        private Visibility _isNetworkAvailable;
        public Visibility IsNetworkAvailable
        {
            get
            {
                return _isNetworkAvailable;
            }
            set
            {
                _isNetworkAvailable = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsNetworkAvailable)));
            }
        }

        private Visibility _isLoadingAvailable;
        public Visibility IsLoadingAvailable
        {
            get
            {
                return _isLoadingAvailable;
            }
            set
            {
                _isLoadingAvailable = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsLoadingAvailable)));
            }
        }

        #endregion Adding Data Binding to Spinner

        public async Task<string> ShowAuthPortal()
        {
            // Show the browser.
            this.Show();
            LoadAuthPortal();
            IsNetworkAvailable = await _networkDetector.CheckAvailabilityAsync(false) ? Visibility.Collapsed : Visibility.Visible;

            string result = await _authTokenReceived.Task;

            // Hide the browser.
            this.Hide();

            _authPortalView.Browser.FrameLoadStart -= OnFrameLoadStart;

            Closed -= OnAuthPortalWindowClosed;

            return result;
        }

        #region CefSharp.Wpf.Browser related functions

        private void OnFrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            // If the browser navigates to the authentication portal, we should hide the back button.
            // This will prevent users from repeatedly logging in.
            IsBackButtonVisible = e.Url.ToLower().Contains("/ap/signin") ? Visibility.Collapsed : Visibility.Visible;

            //https://localhost/ap/maplanding?openid.oa2.access_token=xxx
            string accessToken = System.Web.HttpUtility.ParseQueryString(new Uri(e.Url).Query).Get("openid.oa2.access_token");
            if (!String.IsNullOrEmpty(accessToken))
            {
                _authTokenReceived.TrySetResult(accessToken);
            }
        }

        private void OnFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (ComputedZoomValue > 0)
            {
                _authPortalView.Browser.SetZoomLevel(ComputedZoomValue);
            }

            if (e.HttpStatusCode != 0)
            {
                IsNetworkAvailable = Visibility.Collapsed;
                IsLoadingAvailable = Visibility.Collapsed;
            }
            else if (e.Frame.IsMain)
            {
                // Only a main frame that failed to load retries the portal; a subframe never does.
                RetryAuthPortal();
            }
        }

        private async void LoadAuthPortal()
        {
            // Default the back button to invisible before anything loads
            IsBackButtonVisible = Visibility.Collapsed;
            IsLoadingAvailable = Visibility.Visible;

            WebsiteCookie cookie = _fraudMetadata.GetCookie();
            string loadUrl = _authPortalUrl.FullUrl;

            // Need to construct the cookie w/ attributes then call SetCookieAsync() before calling Load().
            // CefSharp docs: These should be set by a pre-request call to Cef.SetCookie. The API 
            // is currently limited so we are unable give you more control via the requests you can make using
            // WebBrowser.Load*. If you require more control over Cookie Samesite/Priority/SameParty, etc you can 
            // implement a custom IRequestHandler and pass the values from IResponse.Cookies into Cef.SetCookie.
            await Cef.GetGlobalCookieManager().SetCookieAsync(loadUrl, new Cookie()
            {
                Name = cookie.Name,
                Value = cookie.Value,
                Domain = cookie.Domain,
                Path = cookie.Path,
                Secure = cookie.Secure,
                HttpOnly = cookie.HttpOnly,
                Expires = cookie.Expires
            });

            _authPortalView.Browser.Load(loadUrl);
        }

        private async void RetryAuthPortal()
        {
            // Attempt first to check if the network is available
            if (await _networkDetector.CheckAvailabilityAsync(false))
            {
                LoadAuthPortal();
            }
        }

        private void OnAuthPortalWindowClosed(object sender, EventArgs e)
        {
            // When the Auth Portal window closes, shutdown the application.
            // This handles cleanly shutting down the application when the user select the Window's close X button.
            if (Application.Current != null)
            {
                Application.Current.Shutdown();
            }
        }

        #endregion CefSharp.Wpf.Browser related functions

        #region Event Handler Functions

        private async void OnRetryButton(object sender, System.Windows.RoutedEventArgs e)
        {
            RetryAuthPortal();
        }

        /// <summary>
        /// Reloads the authentication portal.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnBackButton(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadAuthPortal();
        }

        private void OnNetworkAvailabilityChanged(NetworkChangedEventArgs e)
        {
            if (e.IsAvailable)
            {
                LoadAuthPortal();
            }
            else
            {
                IsNetworkAvailable = Visibility.Visible;
            }
        }
        
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            PresentationSource windowPresentationSource = System.Windows.PresentationSource.FromVisual(this);
            if (windowPresentationSource != null &&
                windowPresentationSource.CompositionTarget != null)
            {
                this.DpiValue =
                    StandardDpiValue *
                    windowPresentationSource.CompositionTarget.TransformToDevice.M11;
            }
        }

        #endregion Event Handler Functions
    }

    public class AuthPortalWindowExternalBrowserPopupHandler : ILifeSpanHandler
    {
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // This handles opening external browsers, like Safari or IE when opening FAQs, feedback, or external links.
            // Only web and mail links are handed to the shell.
            Uri targetUri;
            if (Uri.TryCreate(targetUrl, UriKind.Absolute, out targetUri) &&
                (targetUri.Scheme == Uri.UriSchemeHttp || targetUri.Scheme == Uri.UriSchemeHttps || targetUri.Scheme == Uri.UriSchemeMailto))
            {
                System.Diagnostics.Process.Start(targetUri.AbsoluteUri);
            }

            // Empty node here is OK since we are just routing the traffic to the outside browser.
            newBrowser = null;
            return true;
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
            return;
        }

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return true;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
            return;
        }
    }
}
