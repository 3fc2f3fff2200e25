// Stand-in for the Xamarin.Essentials package: Connectivity, read from this machine's network
// interfaces instead of a phone's radios.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static readonly object gate = new object();
        private static EventHandler<ConnectivityChangedEventArgs> changed;
        private static NetworkAccess lastAccess;

        /// <summary>
        /// Internet while any network interface is up (the loopback one counts), else None.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                try
                {
                    bool anyUp = NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                        n.OperationalStatus == OperationalStatus.Up
                        || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Unknown));
                    // Only Internet, None or Unknown ever come back here; Local and
                    // ConstrainedInternet, which Xamarin.Essentials reports for networks without
                    // full internet access, never do. A loopback interface that is up is enough to
                    // give Internet.
                    return anyUp ? NetworkAccess.Internet : NetworkAccess.None;
                }
                catch (NetworkInformationException)
                {
                    return NetworkAccess.Unknown;
                }
            }
        }

        /// <summary>
        /// Raised when NetworkAccess takes a new value after the machine's addresses change.
        /// </summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (gate)
                {
                    if (changed == null)
                    {
                        lastAccess = NetworkAccess;
                        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                    }
                    changed += value;
                }
            }
            remove
            {
                lock (gate)
                {
                    changed -= value;
                    if (changed == null)
                    {
                        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
                    }
                }
            }
        }

        private static void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            NetworkAccess access = NetworkAccess;
            EventHandler<ConnectivityChangedEventArgs> handlers;
            lock (gate)
            {
                if (access == lastAccess)
                {
                    return;
                }
                lastAccess = access;
                handlers = changed;
            }
            handlers?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
