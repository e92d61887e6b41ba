/*
 * Carries one availability flag, fixed by the constructor, to network-change handlers.
 */
using System;

namespace Amazon.Auth.Map
{
    public class NetworkChangedEventArgs : EventArgs
    {
        public bool IsAvailable
        {
            get;
            private set;
        }

        public NetworkChangedEventArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }
    }
}
