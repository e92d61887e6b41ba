// STAND-IN for MonoMac.WebKit, which only a Mac has: a web view that fetches and draws nothing.
// Each navigation asks DecidePolicyForNavigation, and Navigate lets a caller play one, such as the
// form submission that a user's sign-in ends with.
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MonoMac.WebKit
{
    public enum WebNavigationType
    {
        LinkClicked,
        FormSubmitted,
        BackForward,
        Reload,
        FormResubmitted,
        Other
    }

    public class WebNavigationPolicyEventArgs : EventArgs
    {
        public WebNavigationPolicyEventArgs(WebNavigationType navigationType, NSUrlRequest request, NSObject decisionToken)
        {
            NavigationType = navigationType;
            Request = request;
            DecisionToken = decisionToken;
        }

        public WebNavigationType NavigationType { get; }
        public NSUrlRequest Request { get; }
        public NSObject DecisionToken { get; }
    }

    public class WebFrameEventArgs : EventArgs
    {
        public WebFrameEventArgs(WebFrame forFrame)
        {
            ForFrame = forFrame;
        }

        public WebFrame ForFrame { get; }
    }

    public class WebFrameView : NSView
    {
        public bool AllowsScrolling { get; set; } = true;
    }

    public class WebFrame : NSObject
    {
        private readonly WebView _webView;

        internal WebFrame(WebView webView)
        {
            _webView = webView;
        }

        public WebFrameView FrameView { get; } = new WebFrameView();

        /// <summary>
        /// The request of the page last let through.
        /// </summary>
        public NSUrlRequest Request { get; internal set; }

        public void LoadRequest(NSUrlRequest request)
        {
            _webView.Navigate(request.Url, WebNavigationType.Other);
        }
    }

    public class WebView : NSView
    {
        public WebView()
        {
            MainFrame = new WebFrame(this);
        }

        public WebFrame MainFrame { get; }
        public string CustomUserAgent { get; set; }
        public event EventHandler<WebNavigationPolicyEventArgs> DecidePolicyForNavigation;
        public event EventHandler<WebFrameEventArgs> FinishedLoad;

        public static void DecideUse(NSObject decisionToken)
        {
            ((Decision)decisionToken).Use = true;
        }

        public static void DecideIgnore(NSObject decisionToken)
        {
            ((Decision)decisionToken).Use = false;
        }

        /// <summary>
        /// Plays a navigation: asks DecidePolicyForNavigation, and where the page is let through,
        /// loads it in the main frame and raises FinishedLoad.
        /// </summary>
        /// <returns>Whether the page was let through; false when ignored or undecided.</returns>
        public bool Navigate(NSUrl url, WebNavigationType navigationType)
        {
            var request = new NSUrlRequest(url);
            var decision = new Decision();
            DecidePolicyForNavigation?.Invoke(this, new WebNavigationPolicyEventArgs(navigationType, request, decision));
            if (decision.Use != true)
            {
                return false;
            }

            MainFrame.Request = request;
            FinishedLoad?.Invoke(this, new WebFrameEventArgs(MainFrame));
            return true;
        }

        private class Decision : NSObject
        {
            public bool? Use { get; set; }
        }
    }
}
