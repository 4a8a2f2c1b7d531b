// Stand-in for the Xam.Plugin.Connectivity package (is the phone online), which is not served here:
// it asks the machine's network interfaces. Any interface that is up counts, loopback included,
// since the web API stand-in runs on loopback. IsReachable tries a TCP connection to the host's port.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs { }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityService Current { get; } = new ConnectivityService();
    }

    public class ConnectivityService
    {
        EventHandler<ConnectivityChangedEventArgs> changed;
        bool airplaneMode;

        // The phone's airplane mode (its "airplane" command): the app is told it has no connection.
        public bool AirplaneMode
        {
            get => airplaneMode;
            set
            {
                airplaneMode = value;
                OnAddressChanged(this, EventArgs.Empty);
            }
        }

        public bool IsConnected => !airplaneMode && NetworkInterface.GetAllNetworkInterfaces().Any(n =>
            n.OperationalStatus == OperationalStatus.Up
            // Linux reports loopback's state as unknown.
            || n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus != OperationalStatus.Down);

        // Raised on the main thread when the machine's network addresses change.
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                if (changed == null)
                    NetworkChange.NetworkAddressChanged += OnAddressChanged;
                changed += value;
            }
            remove
            {
                changed -= value;
                if (changed == null)
                    NetworkChange.NetworkAddressChanged -= OnAddressChanged;
            }
        }

        void OnAddressChanged(object sender, EventArgs e) =>
            Device.BeginInvokeOnMainThread(() => changed?.Invoke(this, new ConnectivityChangedEventArgs()));

        // host is a host name, or an address such as "https://www.google.com/" whose port is used
        // (80 when it names none).
        public async Task<bool> IsReachable(string host, int msTimeout = 5000)
        {
            var port = 80;
            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                host = uri.Host;
                port = uri.Port > 0 ? uri.Port : port;
            }
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
