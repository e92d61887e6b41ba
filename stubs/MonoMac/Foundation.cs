// STAND-IN for MonoMac.Foundation, which only a Mac has: the members that this project's Mac code
// calls, on a plain host. Main-thread calls run at once on the caller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace MonoMac.Foundation
{
    public delegate void NSAction();

    public class NSObject : IDisposable
    {
        /// <summary>
        /// Plain: the stand-in holds no native object to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Runs at once on the calling thread, whereas MonoMac runs the action on the main thread
        /// and waits for it.
        /// </summary>
        public void InvokeOnMainThread(NSAction action)
        {
            action();
        }

        /// <summary>
        /// Also runs synchronously on the caller, whereas MonoMac queues the action on the main
        /// thread and returns at once.
        /// </summary>
        public void BeginInvokeOnMainThread(NSAction action)
        {
            action();
        }
    }

    public enum NSStringEncoding
    {
        UTF8 = 4
    }

    public class NSString : NSObject
    {
        private readonly string _value;

        public NSString(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Plain: no native object stands behind this string.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        /// <summary>
        /// Reads the handle as UTF-16 characters, whereas MonoMac reads a native NSString object
        /// from it.
        /// </summary>
        public static string FromHandle(IntPtr handle)
        {
            return handle == IntPtr.Zero ? null : Marshal.PtrToStringUni(handle);
        }

        /// <summary>
        /// Ignores the encoding and always decodes UTF-8, whereas MonoMac decodes with the encoding
        /// given.
        /// </summary>
        public static NSString FromData(NSData data, NSStringEncoding encoding)
        {
            return new NSString(Encoding.UTF8.GetString(data.Bytes));
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public class NSData : NSObject
    {
        internal byte[] Bytes { get; private set; }

        /// <summary>
        /// Likewise ignores the encoding and always encodes UTF-8.
        /// </summary>
        public static NSData FromString(string value, NSStringEncoding encoding)
        {
            return new NSData { Bytes = Encoding.UTF8.GetBytes(value) };
        }
    }

    public class NSUrl : NSObject
    {
        private readonly Uri _uri;

        public NSUrl(string url)
        {
            _uri = new Uri(url, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// The query without its '?', or null when the URL has none.
        /// </summary>
        public string Query => _uri.IsAbsoluteUri && _uri.Query.Length > 1 ? _uri.Query.Substring(1) : null;

        public string AbsoluteString => _uri.OriginalString;

        public override string ToString()
        {
            return AbsoluteString;
        }
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        public NSUrl Url { get; }
    }

    public class NSHttpCookie : NSObject
    {
        public NSHttpCookie(string name, string value, string path, string domain)
        {
            Name = name;
            Value = value;
            Path = path;
            Domain = domain;
        }

        public string Name { get; }
        public string Value { get; }
        public string Path { get; }
        public string Domain { get; }
    }

    /// <summary>
    /// Keeps the cookies set, one for each name, domain and path.
    /// </summary>
    public class NSHttpCookieStorage : NSObject
    {
        private readonly List<NSHttpCookie> _cookies = new List<NSHttpCookie>();

        public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage();

        public NSHttpCookie[] Cookies
        {
            get { lock (_cookies) return _cookies.ToArray(); }
        }

        public void SetCookie(NSHttpCookie cookie)
        {
            lock (_cookies)
            {
                _cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
                _cookies.Add(cookie);
            }
        }
    }

    public class NSNotification : NSObject
    {
        public NSNotification(string name, NSObject obj)
        {
            Name = name;
            Object = obj;
        }

        public string Name { get; }
        public NSObject Object { get; }
    }

    /// <summary>
    /// Calls the observers of a posted notification's name, from that sender or from any.
    /// </summary>
    public class NSNotificationCenter : NSObject
    {
        private readonly List<Tuple<string, Action<NSNotification>, NSObject>> _observers = new List<Tuple<string, Action<NSNotification>, NSObject>>();

        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject)
        {
            lock (_observers)
            {
                _observers.Add(Tuple.Create(aName.ToString(), notify, fromObject));
            }

            return new NSObject();
        }

        public void PostNotificationName(string aName, NSObject anObject)
        {
            List<Action<NSNotification>> matching;
            lock (_observers)
            {
                matching = _observers.Where(o => o.Item1 == aName && (o.Item3 == null || o.Item3 == anObject)).Select(o => o.Item2).ToList();
            }

            matching.ForEach(notify => notify(new NSNotification(aName, anObject)));
        }
    }

    public class NSDictionary : NSObject
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
    }

    public class DictionaryContainer
    {
        public NSDictionary Dictionary { get; } = new NSDictionary();

        protected T Get<T>(string key)
        {
            return Dictionary.Values.TryGetValue(key, out var value) ? (T)value : default(T);
        }

        protected void Set(string key, object value)
        {
            Dictionary.Values[key] = value;
        }
    }

    public struct NSRange
    {
        public NSRange(int location, int length)
        {
            Location = location;
            Length = length;
        }

        public int Location { get; }
        public int Length { get; }
    }

    public class NSAttributedString : NSObject
    {
        public NSAttributedString(string value)
        {
            Value = value;
        }

        public string Value { get; protected set; }

        public int Length => Value.Length;

        /// <summary>
        /// The attributes of each range, in the order they were added.
        /// </summary>
        public List<KeyValuePair<NSRange, NSDictionary>> Attributes { get; } = new List<KeyValuePair<NSRange, NSDictionary>>();
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString(string value) : base(value)
        {
        }

        /// <summary>
        /// Empty here, whereas in MonoMac this call and EndEditing bracket a batch of edits.
        /// </summary>
        public void BeginEditing()
        {
        }

        public void EndEditing()
        {
        }

        /// <summary>
        /// Only appends the pair to Attributes, whereas the real class merges the attributes into
        /// that range of the string.
        /// </summary>
        public void AddAttributes(NSDictionary attributes, NSRange range)
        {
            Attributes.Add(new KeyValuePair<NSRange, NSDictionary>(range, attributes));
        }

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
            var attributes = new NSDictionary();
            attributes.Values[attributeName.ToString()] = value;
            AddAttributes(attributes, range);
        }
    }
}
