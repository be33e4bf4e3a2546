// Stand-in for the NuGet package Xamarin.Essentials (the phone's build of it): Connectivity. The phone is online
// (the servers stand-in is reached over loopback), so its network access is Internet unless switched off.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }

        public override string ToString() => $"{nameof(NetworkAccess)}: {NetworkAccess}, {nameof(ConnectionProfiles)}: [{string.Join(", ", ConnectionProfiles ?? new ConnectionProfile[0])}]";
    }

    public static class Connectivity
    {
        /// <summary>The phone's network switch: Internet unless turned off (tests set None to try the offline paths).</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;

        /// <summary>Never raised: the phone's connection does not change.</summary>
#pragma warning disable CS0067
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
#pragma warning restore CS0067
    }
}
