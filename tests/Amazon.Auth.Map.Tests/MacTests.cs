/*
 * Exercises the macOS sign-in path. A factory opens a portal window whose web view loads the
 * sign-in page. The test then plays navigations into that view and expects the task returned by
 * the factory to complete with the access token taken from the landing URL. The class passes
 * itself in as the fraud-metadata source, so the cookie it returns is expected in the shared
 * cookie store once the page is shown. Other tests check that help links are opened outside the
 * window, that the keychain store keeps only the latest refresh token, and how query parameters
 * are read from a URL.
 */
using System.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map.Mac;
using Amazon.Auth.Map.Services.Panda;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.WebKit;
using Xunit;

namespace Amazon.Auth.Map.Tests
{
    public class MacTests : IFraudMetadata
    {
        private const string SignInUrl = "https://www.amazon.com/ap/signin?openid.return_to=https%3A%2F%2Fwww.amazon.com%2Fap%2Fmaplanding";

        public WebsiteCookie GetCookie() => new WebsiteCookie { Name = "frc", Value = "fraud-value", Path = "/ap", Domain = ".amazon.com" };
        public string GetMetadataAsJson() => "{}";

        /// <summary>
        /// Reads the key window straight after ShowAuthPortal, so the portal must be key by then
        /// for the cast to hold. The one web view is found among the subviews of the content view's
        /// first subview. The token task is returned unawaited so tests can drive navigation before
        /// it completes.
        /// </summary>
        private Task<string> ShowAuthPortal(out AuthPortalWindow window, out WebView webView)
        {
            var url = new UrlForAuthCode(SignInUrl, "client-1", "verifier");
            var token = new AuthPortalWindowFactory(new TestApp(), url, this, new NetworkDetector(new TestNetwork())).ShowAuthPortal();
            window = (AuthPortalWindow)NSApplication.SharedApplication.KeyWindow;
            webView = (WebView)window.ContentView.Subviews[0].Subviews.Single(view => view is WebView);
            return token;
        }

        /// <summary>
        /// Plays the form submission that a user's sign-in ends with.
        /// </summary>
        private static bool SubmitLanding(WebView webView)
        {
            // Returns whether the view let the navigation through. The access_token parameter is
            // percent-encoded, so %7C becomes the | in Atza|mac-token.
            return webView.Navigate(new NSUrl("https://www.amazon.com/ap/maplanding?openid.oa2.access_token=Atza%7Cmac-token&openid.mode=id_res"), WebNavigationType.FormSubmitted);
        }

        [Fact]
        public async Task FactoryLoadsTheSignInPageAndReturnsTheLandingToken()
        {
            var token = ShowAuthPortal(out var window, out var webView);
            Assert.Equal(SignInUrl, webView.MainFrame.Request.Url.AbsoluteString);
            Assert.Contains(NSHttpCookieStorage.SharedStorage.Cookies, cookie => cookie.Name == "frc" && cookie.Value == "fraud-value" && cookie.Domain == ".amazon.com");
            Assert.True(window.IsVisible);

            // A step inside the sign-in flow is let through and leaves the token pending, while
            // the landing submission is refused and is what completes it.
            Assert.True(webView.Navigate(new NSUrl("https://www.amazon.com/ap/mfa?step=2"), WebNavigationType.FormSubmitted));
            Assert.False(token.IsCompleted);
            Assert.False(SubmitLanding(webView));

            // After the landing, the window is expected hidden but the application is not asked to
            // terminate.
            Assert.Equal("Atza|mac-token", await token);
            Assert.False(window.IsVisible);
            Assert.False(NSApplication.SharedApplication.TerminateRequested);
        }

        [Fact]
        public async Task HelpLinksOpenOutside()
        {
            var token = ShowAuthPortal(out _, out var webView);
            var help = new NSUrl("https://www.amazon.com/gp/help/customer/display.html");

            // A clicked help link is refused in the view and handed to the workspace, while a
            // forgotten-password link stays inside the view.
            Assert.False(webView.Navigate(help, WebNavigationType.LinkClicked));
            Assert.Contains(help, NSWorkspace.SharedWorkspace.OpenedUrls);
            Assert.True(webView.Navigate(new NSUrl("https://www.amazon.com/ap/forgotpassword"), WebNavigationType.LinkClicked));
            // Submitting the landing lets the pending token task finish so it can be awaited.
            SubmitLanding(webView);
            await token;
        }

        [Fact]
        public void KeychainStoreKeepsTheRefreshTokenUntilRemoved()
        {
            // Two separate providers write in turn, so the second value must replace the first in
            // shared storage, not just in one instance.
            new KeychainTokenProvider().SetRefreshToken(new AmazonRefreshToken("Atzr|first"));
            new KeychainTokenProvider().SetRefreshToken(new AmazonRefreshToken("Atzr|second"));
            var provider = new KeychainTokenProvider();
            Assert.Equal("Atzr|second", provider.GetRefreshToken().Value);

            // A fresh provider sees no value after removal, so the stored entry itself is expected
            // gone.
            provider.RemoveStoredTokens();
            Assert.False(new KeychainTokenProvider().GetRefreshToken().HasValue);
        }

        [Fact]
        public void GetParameterValueFindsTheKey()
        {
            var url = new NSUrl("https://www.amazon.com/ap/maplanding?openid.mode=id_res&openid.oa2.access_token=Atza%7Cabc");
            // Values are percent-decoded, so %26 and %3D come back as & and =. A missing key, or a
            // URL with no query at all, gives an empty string rather than null.
            Assert.Equal("Atza|abc", url.GetParameterValue("openid.oa2.access_token"));
            Assert.Equal("Atza|a&b==", new NSUrl("https://www.amazon.com/ap/maplanding?openid.oa2.access_token=Atza%7Ca%26b%3D%3D&openid.mode=id_res").GetParameterValue("openid.oa2.access_token"));
            Assert.Equal("", url.GetParameterValue("openid.oa2.refresh_token"));
            Assert.Equal("", new NSUrl("https://www.amazon.com/ap/signin").GetParameterValue("openid.mode"));
        }
    }
}
