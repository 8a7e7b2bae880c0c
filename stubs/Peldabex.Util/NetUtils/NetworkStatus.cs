// Stand-in for the vendor's NetworkStatus: network availability over System.Net.NetworkInformation.
using System;
using System.Net.NetworkInformation;

namespace Peldabex.Util.NetUtils
{
    public class NetworkStatusChangedArgs : EventArgs
    {
        public bool IsAvailable { get; set; }
    }

    public static class NetworkStatus
    {
        private static EventHandler<NetworkStatusChangedArgs> availabilityChanged;

        public static bool IsAvailable
        {
            get
            {
                try
                {
                    return NetworkInterface.GetIsNetworkAvailable();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public static event EventHandler<NetworkStatusChangedArgs> AvailabilityChanged
        {
            add
            {
                if (availabilityChanged == null)
                    NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
                availabilityChanged += value;
            }
            remove
            {
                availabilityChanged -= value;
            }
        }

        private static void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            availabilityChanged?.Invoke(null, new NetworkStatusChangedArgs { IsAvailable = e.IsAvailable });
        }

        public static bool NetworkPing(string host)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    return ping.Send(host, 3000).Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
