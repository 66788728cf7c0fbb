// Stands in for Xamarin.Essentials Connectivity, whose netstandard build has no platform part. The
// state comes from this machine's network interfaces; SetNetworkAccess lets a host or test set it.
using System;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static readonly object gate = new object();
        static NetworkAccess? forced;
        static NetworkAccess last;
        static EventHandler<ConnectivityChangedEventArgs> handlers;

        public static NetworkAccess NetworkAccess =>
            forced ?? (NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None);

        /// <summary>Sets the state the app sees (null: this machine's state again); a change raises ConnectivityChanged.</summary>
        public static void SetNetworkAccess(NetworkAccess? access)
        {
            forced = access;
            OnNetworkChanged(null, EventArgs.Empty);
        }

        /// <summary>Raised on the main thread when NetworkAccess changes.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (gate)
                {
                    if (handlers == null)
                    {
                        last = NetworkAccess;
                        NetworkChange.NetworkAddressChanged += OnNetworkChanged;
                    }
                    handlers += value;
                }
            }
            remove
            {
                lock (gate)
                {
                    handlers -= value;
                    if (handlers == null) NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
                }
            }
        }

        static void OnNetworkChanged(object sender, EventArgs e)
        {
            EventHandler<ConnectivityChangedEventArgs> raise;
            var now = NetworkAccess;
            lock (gate)
            {
                if (now == last) return;
                last = now;
                raise = handlers;
            }
            if (raise != null) MainThread.BeginInvokeOnMainThread(() => raise(null, new ConnectivityChangedEventArgs(now)));
        }
    }
}
