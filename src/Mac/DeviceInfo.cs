/*
 * Reads platform identifiers from the IOKit registry through P/Invoke. GetInfo finds the platform
 * expert device service and reads one string property by key. It converts the property to a
 * managed string, then releases both the property and the service. The two properties are thin
 * wrappers passing fixed keys, and an empty string comes back when the service or the property is
 * not found.
 */
using MonoMac.Foundation;
using System;
using System.Runtime.InteropServices;

namespace Amazon.Auth.Map.Mac
{
    public static class DeviceInfo
    {
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceGetMatchingService")]
        private static extern uint IOServiceGetMatchingService(uint masterPort, IntPtr matching);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceMatching")]
        private static extern IntPtr IOServiceMatching(string s);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IORegistryEntryCreateCFProperty")]
        private static extern IntPtr IORegistryEntryCreateCFProperty(uint entry, IntPtr key, IntPtr allocator, uint options);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOObjectRelease")]
        private static extern int IOObjectRelease(uint o);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        private static extern void CFRelease(IntPtr cf);

        public static string SerialNumber
        {
            get
            {
                return GetInfo("IOPlatformSerialNumber");
            }
        }

        public static string HardwareUuid
        {
            get
            {
                return GetInfo("IOPlatformUUID");
            }
        }

        public static string GetInfo(string key)
        {
            string info = string.Empty;

            // A port of 0 asks for the default port. The matching dictionary is passed straight
            // in, and a result of 0 means no matching service.
            uint service = IOServiceGetMatchingService(0, IOServiceMatching("IOPlatformExpertDevice"));

            if (service != 0)
            {
                // The managed NSString supplies a native handle usable as the property key and is
                // disposed once the lookup finishes.
                using (var nsKey = new NSString(key))
                {
                    // Null allocator and options of 0 request the defaults; the result is null
                    // when the key does not exist.
                    IntPtr serialInfoPtr = IORegistryEntryCreateCFProperty(service, nsKey.Handle, IntPtr.Zero, 0);

                    if (serialInfoPtr != IntPtr.Zero)
                    {
                        // The value is copied into a managed string before CFRelease frees the
                        // native object.
                        info = NSString.FromHandle(serialInfoPtr);
                        CFRelease(serialInfoPtr);
                    }
                }

                // The service handle and the created property are released on every path that
                // obtained them, so repeated calls do not leak IOKit objects.
                IOObjectRelease(service);
            }

            return info;
        }
    }
}
