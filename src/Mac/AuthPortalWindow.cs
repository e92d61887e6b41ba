/*
 * Shows a fixed-size window holding a web view that loads the portal URL with a cookie from the
 * fraud metadata, then waits for a form submission whose URL carries an access token. The
 * constructor calls Init, which builds the views, subscribes to network changes and registers the
 * close observer. ShowAuthPortal loads the page, shows the window and awaits _authTokenReceived,
 * which WebView_DecidePolicyForNavigation completes. Each navigation decision also removes the
 * Back strip and adds a new one for URLs without "/ap/signin". Clicking Back, or network
 * availability returning, reloads the portal URL.
 */
using MonoMac.AppKit;
using MonoMac.CoreGraphics;
using MonoMac.Foundation;
using MonoMac.WebKit;
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Amazon.Auth.Map.Mac
{
    public class AuthPortalWindow : NSWindow
    {
        private readonly IAppInfo _appInfo;
        private readonly IAuthPortalUrl _authPortalUrl;
        private readonly IFraudMetadata _fraudMetadata;
        private readonly INetworkDetector _networkDetector;
        /// <summary>
        /// Completed through TrySetResult, so a second form submission carrying a token is ignored
        /// rather than throwing. Whether it has completed also decides if closing the window
        /// terminates the application.
        /// </summary>
        private readonly TaskCompletionSource<string> _authTokenReceived = new TaskCompletionSource<string>();

        private WebView _webView;
        private NSView _noNetworkView;
        private NSView _mainView;
        /// <summary>
        /// Stays null until the first navigation to a URL without "/ap/signin". After that, every
        /// navigation decision runs the removal path, and each later add replaces this field and
        /// _backButton with new instances.
        /// </summary>
        private NSView _backButtonContainerView;
        private NSTextView _backButton;

        public AuthPortalWindow(IAuthPortalUrl authPortalUrl, IFraudMetadata fraudMetadata, INetworkDetector networkDetector)
        {
            _authPortalUrl = authPortalUrl;
            _fraudMetadata = fraudMetadata;
            _networkDetector = networkDetector;

            // Init runs here, so the views and the network subscription exist before
            // ShowAuthPortal can be called.
            Init();
        }

        /// <summary>
        /// Initializes no network view shown when there is no internet.
        /// </summary>
        /// <param name="windowRec">Window rectangle.</param>
        private void InitNetworkView(RectangleF windowRec)
        {
            // Covers the whole content area and starts hidden. Init adds it to the content view
            // after _mainView, so when shown it draws above the web view.
            _noNetworkView = new NSView(windowRec);
            _noNetworkView.Hidden = true;
            _noNetworkView.WantsLayer = true;
            _noNetworkView.Layer.BackgroundColor = new CGColor(255, 255, 255);

            var label = new NSTextView();
            label.SetFrameSize(new SizeF(windowRec.Width * 0.9f, 50));
            label.Editable = false;
            label.Selectable = false;
            label.Alignment = NSTextAlignment.Center;
            label.TextColor = NSColor.Black;
            label.Font = NSFont.BoldSystemFontOfSize(15);
            label.Value = "No Internet Connection. Please check your Internet connection and try again.";
            label.SizeToFit();
            // The label is 90% of the window width and starts at 5%, which centres it
            // horizontally; the y value centres its fitted height. Example: width 337.5 gives a
            // 303.75-wide label at x 16.875.
            label.SetFrameOrigin(new PointF(windowRec.Width * 0.05f, (windowRec.Height - label.Frame.Height) / 2));

            _noNetworkView.AddSubview(label);
        }

        /// <summary>
        /// Initializes web view.
        /// </summary>
        /// <param name="windowRec">Window rectangle.</param>
        private void InitWebView(RectangleF windowRec)
        {
            _webView = new WebView();
            _webView.SetFrameOrigin(windowRec.Location);
            _webView.SetFrameSize(windowRec.Size);
            // Scrolling starts disabled on the main frame and is turned on for a frame only once
            // that frame finishes loading.
            _webView.FinishedLoad += (sender, e) => {
                e.ForFrame.FrameView.AllowsScrolling = true;
            };
            _webView.MainFrame.FrameView.AllowsScrolling = false;
            // Every request from the web view carries this fixed user agent string instead of
            // WebKit's default.
            _webView.CustomUserAgent = "Mozilla/5.0 (iPhone; CPU iPhone OS 8_0 like Mac OS X) AppleWebKit/537.51.1 (KHTML, like Gecko) Version/8.0 Mobile/11A465 Safari/9537.53";
            // Every navigation passes through this handler, which must call DecideUse or
            // DecideIgnore for each decision token.
            _webView.DecidePolicyForNavigation += WebView_DecidePolicyForNavigation;
        }

        /// <summary>
        /// Initializes main view containing web view for amazon popup.
        /// </summary>
        /// <param name="windowRec">Window rectangle.</param>
        private void InitMainView(RectangleF windowRec)
        {
            _mainView = new NSView();
            _mainView.SetFrameOrigin(windowRec.Location);
            _mainView.SetFrameSize(windowRec.Size);
        }

        /// <summary>
        /// Construct back button.
        /// </summary>
        private void ConstructBackButton()
        {
            _backButton = new NSTextView();
            _backButton.Editable = false;
            _backButton.SizeToFit();
            _backButton.SetFrameSize(new SizeF(100, 30));
            // Centres the fixed 30-point height inside the container. Example: a 40-point
            // container gives y = 20 - 15 = 5.
            _backButton.SetFrameOrigin(new PointF(0, _backButtonContainerView.Frame.Height / 2 - _backButton.Frame.Height / 2));
            var textStorage = _backButton.TextStorage;
            var linkText = new NSMutableAttributedString("Back");
            var stringAttributes = new NSStringAttributes().
                Underline(NSUnderlineStyle.Single).
                Link("Back").
                ForegroundColor(NSColor.Blue).
                Font(NSFont.SystemFontOfSize(16));
            var paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.Alignment = NSTextAlignment.Left;
            stringAttributes = stringAttributes.ParagraphStyle(paragraphStyle);
            textStorage.SetString(linkText.AddAttributes(stringAttributes));
            // Overrides the text view's default link styling, so the link stays blue and shows a
            // pointing-hand cursor.
            _backButton.LinkTextAttributes = new NSStringAttributes().ForegroundColor(NSColor.Blue).Cursor(NSCursor.PointingHandCursor).Dictionary;
            // Removed again in RemoveBackButtonContainerViewFromParentView, so only the button
            // currently on screen keeps a handler.
            _backButton.LinkClicked += BackButtonClickedHandler;
        }

        /// <summary>
        /// Initializes back button container view.
        /// </summary>
        /// <param name="windowRec">Window rectangle.</param>
        private void InitBackButtonContainerView(RectangleF windowRec)
        {
            _backButtonContainerView = new NSView();
            _backButtonContainerView.SetFrameOrigin(windowRec.Location);
            // A full-width strip, 40 points tall, placed at the content origin; the web view is
            // moved up by this height when the strip is added.
            _backButtonContainerView.SetFrameSize(new SizeF(windowRec.Width, 40f));
            _backButtonContainerView.WantsLayer = true;
            _backButtonContainerView.Layer.BackgroundColor = new CGColor(255, 255, 255);
            _backButtonContainerView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable |
                NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin | NSViewResizingMask.MaxYMargin;
            ConstructBackButton();
            _backButtonContainerView.AddSubview(_backButton);
        }

        /// <summary>
        /// Adds back button container view with back button to parent view.
        /// </summary>
        /// <param name="windowRec">Window rectangle.</param>
        /// <param name="parentView">Parent view.</param>
        private void AddBackButtonContainerViewToParentView(RectangleF windowRec, NSView parentView)
        {
            // Every call builds a new container and button, replacing the fields, so the removal
            // path always acts on the instances added last.
            InitBackButtonContainerView(windowRec);

            if (_webView != null)
            {
                _webView.SetFrameOrigin(new PointF(windowRec.X, windowRec.Y + _backButtonContainerView.Frame.Height));
                // Shrinks the web view to make room for the strip. Example: a 337.5 x 590 content
                // area puts the web view at y 40 with height 550.
                _webView.SetFrameSize(new SizeF(windowRec.Width, windowRec.Height - _backButtonContainerView.Frame.Height));
            }

            parentView.AddSubview(_backButtonContainerView);
        }

        /// <summary>
        /// Removes back button container view from parent view.
        /// </summary>
        /// <param name="windowRec">Window rectangle.</param>
        private void RemoveBackButtonContainerViewFromParentView(RectangleF windowRec)
        {
            // Unsubscribing before detaching keeps the replaced button from triggering a reload.
            _backButton.LinkClicked -= BackButtonClickedHandler;
            _backButton.RemoveFromSuperview();
            _backButtonContainerView.RemoveFromSuperview();

            if (_webView != null)
            {
                // Restores the web view to the full content rectangle it had before the strip was
                // added.
                _webView.SetFrameOrigin(windowRec.Location);
                _webView.SetFrameSize(windowRec.Size);
            }
        }

        /// <summary>
        /// Handles action when back button is pressed.
        /// </summary>
        /// <returns><c>true</c> if call is handled. <c>false</c> otherwise</returns>
        private bool BackButtonClickedHandler(NSTextView textView, NSObject link, uint position)
        {
            if (_webView != null)
            {
                // Returns true so the text view does not handle the link itself. The reload
                // reapplies the cookie and loads the portal URL again.
                InvokeOnMainThread(WebView_LoadRequest);
                return true;
            }

            return false;
        }

        #region Initialization

        public void Init()
        {
            _networkDetector.AvailabilityChanged += NetworkDetector_AvailabilityChanged;

            // The style mask has no Resizable flag, so the window keeps this content size, which
            // every subview frame is computed from.
            SetContentSize(new SizeF(337.5f, 590f));
            StyleMask = NSWindowStyle.Miniaturizable | NSWindowStyle.Closable | NSWindowStyle.Titled;
            // Read after SetContentSize so the subviews get the new size rather than the default
            // frame.
            var windowInnerRec = ContentView.Frame;
            InitMainView(windowInnerRec);
            InitNetworkView(windowInnerRec);
            InitWebView(windowInnerRec);

            _mainView.AddSubview(_webView);
            ContentView.AddSubview(_mainView);
            // Added after _mainView, so the overlay sits above the web view in the content view.
            ContentView.AddSubview(_noNetworkView);

            // when the window is closed before a token is received, terminate this application
            NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, n =>
            {
                // Passing this as the observed object limits the callback to this window's own
                // close.
                if (!_authTokenReceived.Task.IsCompleted)
                    NSApplication.SharedApplication.Terminate(this);
            }, this);
        }

        /// <summary>
        /// Loads request in web view on main thread.
        /// </summary>
        private void WebView_LoadRequest()
        {
            // The cookie is fetched again and placed in shared storage before each load, so every
            // request made through this method sends the current value.
            var cookie = _fraudMetadata.GetCookie();
            var myCookie = new NSHttpCookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain);
            NSHttpCookieStorage.SharedStorage.SetCookie(myCookie);
            _webView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(_authPortalUrl.FullUrl)));
        }

        /// <summary>
        /// Handles network availability change event by showing/hiding no network view and loading main website request when available.
        /// </summary>
        private void NetworkDetector_AvailabilityChanged(object sender, NetworkChangedEventArgs e)
        {
            // The event can arrive on any thread, and both the view changes and the web view load
            // must run on the main thread.
            InvokeOnMainThread(() =>
            {
                NSAnimationContext.RunAnimation(x =>
                {
                    x.Duration = 10.0;
                },
                () => { 
                    _noNetworkView.AlphaValue = e.IsAvailable ? 0 : 255; 
                    _noNetworkView.Hidden = e.IsAvailable;
                });

                // Reloads when connectivity returns, replacing whatever failed to load while
                // offline.
                if (e.IsAvailable)
                    WebView_LoadRequest();
            });
        }

        /// <summary>
        /// Decides if navigation request in web view should be allowed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void WebView_DecidePolicyForNavigation(object sender, WebNavigationPolicyEventArgs e)
        {
            // remove back button if exists
            if (_backButtonContainerView != null)
                RemoveBackButtonContainerViewFromParentView(ContentView.Frame);

            switch (e.NavigationType)
            {
                case WebNavigationType.FormSubmitted:
                case WebNavigationType.FormResubmitted:
                    // GetParameterValue returns an empty string when the query or the parameter is
                    // missing, so the null-or-empty check below covers both cases.
                    string accessToken = e.Request.Url.GetParameterValue("openid.oa2.access_token");

                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        _authTokenReceived.TrySetResult(accessToken);
                        // ignore so sign in process complete page does not display
                        WebView.DecideIgnore(e.DecisionToken);
                    }
                    else
                        WebViewNavigateToUrl(e.DecisionToken, e.Request.Url);
                    break;

                case WebNavigationType.LinkClicked:
                    // open these links in the default browser
                    if (e.Request.Url.ToString().Contains("/gp/"))
                    {
                        NSWorkspace.SharedWorkspace.OpenUrl(e.Request.Url);
                        WebView.DecideIgnore(e.DecisionToken);
                    }
                    else
                        WebViewNavigateToUrl(e.DecisionToken, e.Request.Url);
                    break;

                default:
                    // Any other navigation type is allowed, with the same Back-strip rule applied.
                    WebViewNavigateToUrl(e.DecisionToken, e.Request.Url);
                    break;
            }
        } 

        /// <summary>
        /// Navigate to request url.
        /// </summary>
        /// <param name="decisionToken">Decision token.</param>
        /// <param name="requestUrl">Request url.</param>
        private void WebViewNavigateToUrl(NSObject decisionToken, NSUrl requestUrl)
        {
            // Sign-in pages get no Back strip; any other allowed URL adds one, because the strip
            // was just removed at the start of the decision.
            if (!requestUrl.AbsoluteString.Contains("/ap/signin"))
                AddBackButtonContainerViewToParentView(ContentView.Frame, _mainView);
            WebView.DecideUse(decisionToken);
        }

        /// <summary>
        /// Shows auth portal window.
        /// </summary>
        /// <returns>Amazon auth token.</returns>
        public async Task<string> ShowAuthPortal()
        {
            // Starts the first load at once, without waiting for the availability check below.
            InvokeOnMainThread(WebView_LoadRequest);
            Center();
            MakeKeyAndOrderFront(NSApplication.SharedApplication.WeakDelegate);

            // The overlay's initial state comes from a one-time check; later changes arrive
            // through NetworkDetector_AvailabilityChanged.
            _noNetworkView.Hidden = await _networkDetector.CheckAvailabilityAsync();
            // Resumes only after a form submission yields a token; closing the window before that
            // terminates the application instead.
            string result = await _authTokenReceived.Task;
            // The window is closed only after the token is captured, so the termination observer
            // registered in Init leaves the application running.
            InvokeOnMainThread(Close);

            return result;   
        }

        #endregion
    }
}
