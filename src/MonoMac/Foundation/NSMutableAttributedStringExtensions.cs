/*
 * Applies attributes across the whole attributed string, from index 0 to its current Length, and
 * returns the same string for chaining.
 */
using MonoMac.AppKit;

namespace MonoMac.Foundation
{
    public static class NSMutableAttributedStringExtensions
    {
        public static NSMutableAttributedString AddAttributes(this NSMutableAttributedString value, NSStringAttributes attributes)
        {
            // EndEditing runs in finally, so the editing batch is closed even if adding throws.
            value.BeginEditing();
            try
            { value.AddAttributes(attributes.Dictionary, new NSRange(0, value.Length)); }
            finally { value.EndEditing(); }
            return value;
        }

        public static NSMutableAttributedString AddAttribute(this NSMutableAttributedString str, NSString attributeName, NSObject value)
        {
            str.BeginEditing();
            try
            { str.AddAttribute(attributeName, value, new NSRange(0, str.Length)); }
            finally { str.EndEditing(); }
            return str;
        }
    }
}
