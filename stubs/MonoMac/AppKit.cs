// STAND-IN for MonoMac.AppKit, which only a Mac has: the members that this project's Mac code
// calls, on a plain host. Views and windows keep the values set on them and draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using MonoMac.CoreAnimation;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
    public class NSApplication : NSObject
    {
        public static bool CheckForIllegalCrossThreadCalls { get; set; } = true;

        public static NSApplication SharedApplication { get; } = new NSApplication();

        public NSObject WeakDelegate { get; set; }

        /// <summary>
        /// The window last made key.
        /// </summary>
        public NSWindow KeyWindow { get; internal set; }

        /// <summary>
        /// Whether Terminate was asked; the stand-in only records it.
        /// </summary>
        public bool TerminateRequested { get; private set; }

        public void Terminate(NSObject sender)
        {
            TerminateRequested = true;
        }
    }

    [Flags]
    public enum NSViewResizingMask
    {
        NotSizable = 0,
        MinXMargin = 1,
        WidthSizable = 2,
        MaxXMargin = 4,
        MinYMargin = 8,
        HeightSizable = 16,
        MaxYMargin = 32
    }

    public class NSView : NSObject
    {
        private readonly List<NSView> _subviews = new List<NSView>();

        public NSView()
        {
        }

        public NSView(RectangleF frameRect)
        {
            Frame = frameRect;
        }

        public RectangleF Frame { get; set; }
        public bool Hidden { get; set; }
        public bool WantsLayer { get; set; }
        public CALayer Layer { get; } = new CALayer();
        public NSViewResizingMask AutoresizingMask { get; set; }
        public float AlphaValue { get; set; } = 1;
        public NSView Superview { get; private set; }
        public NSView[] Subviews => _subviews.ToArray();

        public void SetFrameOrigin(PointF newOrigin)
        {
            Frame = new RectangleF(newOrigin, Frame.Size);
        }

        public void SetFrameSize(SizeF newSize)
        {
            Frame = new RectangleF(Frame.Location, newSize);
        }

        public void AddSubview(NSView aView)
        {
            aView.RemoveFromSuperview();
            _subviews.Add(aView);
            aView.Superview = this;
        }

        public void RemoveFromSuperview()
        {
            Superview?._subviews.Remove(this);
            Superview = null;
        }
    }

    public enum NSTextAlignment
    {
        Left,
        Right,
        Center,
        Justified,
        Natural
    }

    public delegate bool NSTextViewLink(NSTextView textView, NSObject link, uint charIndex);

    public class NSTextView : NSView
    {
        public bool Editable { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public NSTextAlignment Alignment { get; set; }
        public NSColor TextColor { get; set; }
        public NSFont Font { get; set; }
        public NSTextStorage TextStorage { get; } = new NSTextStorage();
        public NSDictionary LinkTextAttributes { get; set; }
#pragma warning disable CS0067 // a user's click raises it, and no user is here
        public event NSTextViewLink LinkClicked;
#pragma warning restore CS0067

        public string Value
        {
            get { return TextStorage.Value; }
            set { TextStorage.SetString(new NSAttributedString(value)); }
        }

        /// <summary>
        /// Plain: no text is laid out, so the frame stays as it is.
        /// </summary>
        public void SizeToFit()
        {
        }
    }

    public class NSTextStorage : NSMutableAttributedString
    {
        public NSTextStorage() : base(string.Empty)
        {
        }

        public void SetString(NSAttributedString attrString)
        {
            Value = attrString.Value;
            Attributes.Clear();
            Attributes.AddRange(attrString.Attributes);
        }
    }

    public class NSColor : NSObject
    {
        private NSColor(float red, float green, float blue, float alpha)
        {
            RedComponent = red;
            GreenComponent = green;
            BlueComponent = blue;
            AlphaComponent = alpha;
        }

        public static NSColor Black { get; } = new NSColor(0, 0, 0, 1);
        public static NSColor Blue { get; } = new NSColor(0, 0, 1, 1);
        public float RedComponent { get; }
        public float GreenComponent { get; }
        public float BlueComponent { get; }
        public float AlphaComponent { get; }

        public static NSColor FromDeviceRgba(float red, float green, float blue, float alpha)
        {
            return new NSColor(red, green, blue, alpha);
        }
    }

    public class NSFont : NSObject
    {
        private NSFont(float pointSize, bool bold)
        {
            PointSize = pointSize;
            Bold = bold;
        }

        public float PointSize { get; }
        public bool Bold { get; }

        public static NSFont SystemFontOfSize(float fontSize)
        {
            return new NSFont(fontSize, false);
        }

        public static NSFont BoldSystemFontOfSize(float fontSize)
        {
            return new NSFont(fontSize, true);
        }
    }

    public class NSCursor : NSObject
    {
        public static NSCursor PointingHandCursor { get; } = new NSCursor();
    }

    public class NSParagraphStyle : NSObject
    {
        public NSTextAlignment Alignment { get; set; }
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
    }

    public enum NSUnderlineStyle
    {
        None = 0,
        Single = 1
    }

    public class NSStringAttributes : DictionaryContainer
    {
        public int UnderlineStyle { get => Get<int>("NSUnderline"); set => Set("NSUnderline", value); }
        public NSColor ForegroundColor { get => Get<NSColor>("NSColor"); set => Set("NSColor", value); }
        public NSColor BackgroundColor { get => Get<NSColor>("NSBackgroundColor"); set => Set("NSBackgroundColor", value); }
        public NSUrl LinkUrl { get => Get<NSUrl>("NSLink"); set => Set("NSLink", value); }
        public NSFont Font { get => Get<NSFont>("NSFont"); set => Set("NSFont", value); }
        public NSParagraphStyle ParagraphStyle { get => Get<NSParagraphStyle>("NSParagraphStyle"); set => Set("NSParagraphStyle", value); }
        public NSCursor Cursor { get => Get<NSCursor>("NSCursor"); set => Set("NSCursor", value); }
    }

    [Flags]
    public enum NSWindowStyle
    {
        Borderless = 0,
        Titled = 1,
        Closable = 2,
        Miniaturizable = 4,
        Resizable = 8
    }

    public class NSWindow : NSObject
    {
        public static NSString WillCloseNotification { get; } = new NSString("NSWindowWillCloseNotification");

        public NSWindowStyle StyleMask { get; set; }
        public NSView ContentView { get; set; } = new NSView();
        public bool IsVisible { get; private set; }

        public void SetContentSize(SizeF aSize)
        {
            ContentView.Frame = new RectangleF(PointF.Empty, aSize);
        }

        /// <summary>
        /// This stub does nothing here, unlike AppKit, whose Center moves the window to the middle
        /// of the screen.
        /// </summary>
        public void Center()
        {
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            IsVisible = true;
            NSApplication.SharedApplication.KeyWindow = this;
        }

        /// <summary>
        /// Posts WillCloseNotification, then hides the window.
        /// </summary>
        public void Close()
        {
            NSNotificationCenter.DefaultCenter.PostNotificationName(WillCloseNotification.ToString(), this);
            IsVisible = false;
        }
    }

    public class NSAnimationContext : NSObject
    {
        public double Duration { get; set; }

        /// <summary>
        /// Makes the changes, then calls the completion handler, at once.
        /// </summary>
        public static void RunAnimation(Action<NSAnimationContext> changes, NSAction completionHandler)
        {
            changes(new NSAnimationContext());
            completionHandler();
        }
    }

    /// <summary>
    /// Records the URLs it is asked to open outside.
    /// </summary>
    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public List<NSUrl> OpenedUrls { get; } = new List<NSUrl>();

        /// <summary>
        /// This stub returns true after recording the URL, unlike AppKit's openURL, which opens it
        /// in the default app and returns whether that succeeded.
        /// </summary>
        public bool OpenUrl(NSUrl url)
        {
            OpenedUrls.Add(url);
            return true;
        }
    }
}
