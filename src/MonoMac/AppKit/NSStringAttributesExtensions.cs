/*
 * Adds chainable setters to NSStringAttributes. Each one assigns a single attribute on the passed
 * instance and returns that same instance, so calls such as attrs.Font(f).Underline() build one
 * attribute set step by step. The color overloads take channel values from 0 to 255 and convert
 * them to a device RGB color.
 */
using System;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
    public static class NSStringAttributesExtensions
    {
        #region NSStringAttributes Property Fluent Extensions
        /// <summary>
        /// The style enum is stored as its integer value; the default draws a single underline.
        /// </summary>
        public static NSStringAttributes Underline(this NSStringAttributes strAttrs, NSUnderlineStyle underlineStyle = NSUnderlineStyle.Single)
        { strAttrs.UnderlineStyle = (int)underlineStyle; return strAttrs; }

        public static NSStringAttributes ForegroundColor(this NSStringAttributes strAttrs, NSColor color)
        { strAttrs.ForegroundColor = color; return strAttrs; }

        /// <summary>
        /// Each channel is divided by 255 to reach the 0 to 1 range: 255 gives 1.0 and 128 gives
        /// about 0.502. Alpha defaults to fully opaque.
        /// </summary>
        public static NSStringAttributes ForegroundColor(this NSStringAttributes strAttrs, byte r, byte g, byte b, byte a = 255)
        { strAttrs.ForegroundColor = NSColor.FromDeviceRgba(r/255f, g/255f, b/255f, a/255f); return strAttrs; }

        public static NSStringAttributes BackgroundColor(this NSStringAttributes strAttrs, NSColor color)
        { strAttrs.BackgroundColor = color; return strAttrs; }

        public static NSStringAttributes BackgroundColor(this NSStringAttributes strAttrs, byte r, byte g, byte b, byte a = 255)
        { strAttrs.BackgroundColor = NSColor.FromDeviceRgba(r/255f, g/255f, b/255f, a/255f); return strAttrs; }

        public static NSStringAttributes Link(this NSStringAttributes strAttrs, string path)
        { strAttrs.LinkUrl = new NSUrl(path); return strAttrs; }

        public static NSStringAttributes Font(this NSStringAttributes strAttrs, NSFont font)
        { strAttrs.Font = font; return strAttrs; }

        public static NSStringAttributes ParagraphStyle(this NSStringAttributes strAttrs, NSMutableParagraphStyle paragraphStyle)
        { strAttrs.ParagraphStyle = paragraphStyle; return strAttrs; }

        public static NSStringAttributes Cursor(this NSStringAttributes strAttrs, NSCursor cursor)
        { strAttrs.Cursor = cursor; return strAttrs; }
        #endregion
    }
}
