/*
 * Reads string properties of the Mac's platform expert device from the IOKit registry through
 * direct native calls, and exposes the serial number and hardware UUID this way. GetInfo looks up
 * the service, copies one property out as a managed string, then releases both native objects. A
 * failed service or property lookup yields an empty string rather than null.
 */
using System;
using System.Runtime.InteropServices;
using Foundation;
using SystemConfiguration;
using Security;

namespace Amazon.Auth.Map
{
    public static class DeviceInfo
    {
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        static extern uint IOServiceGetMatchingService(uint masterPort, IntPtr matching);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        static extern IntPtr IOServiceMatching(string s);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        static extern IntPtr IORegistryEntryCreateCFProperty(uint entry, IntPtr key, IntPtr allocator, uint options);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        static extern Int32 IOObjectRelease(uint o);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        static extern void CFRelease(IntPtr cf);
        
        public static string SerialNumber => GetInfo("IOPlatformSerialNumber");

        public static string HardwareUuid => GetInfo("IOPlatformUUID");

        public static string GetInfo(string key)
        {
            string info = string.Empty;
            // Master port 0 selects the default port. IOServiceGetMatchingService consumes the
            // dictionary returned by IOServiceMatching, so that dictionary is not released here. A
            // result of 0 means no matching service.
            uint platformExpert = IOServiceGetMatchingService(0, IOServiceMatching("IOPlatformExpertDevice"));
            if (platformExpert != 0)
            {
                using (var cfKey = new NSString(key))
                {
                    IntPtr infoPtr = IORegistryEntryCreateCFProperty(platformExpert, cfKey.Handle, IntPtr.Zero, 0);
                    if (infoPtr != IntPtr.Zero)
                    {
                        // FromHandle copies the property into a managed string before the handle
                        // is released below.
                        info = NSString.FromHandle(infoPtr);
                        // The created property belongs to the caller.
                        CFRelease(infoPtr);
                    }
                }
                IOObjectRelease(platformExpert);
            }
            return info;
        }
    }
}
