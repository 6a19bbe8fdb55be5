// Stand-in for the agent's network checker (Torritix.DordeTor.Client.Utilities), built on System.Net.NetworkInformation.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Torritix.DordeTor.Client.Utilities
{
    /// <summary>
    /// Network states: Available/Unavailable for changes, UP/DOWN for the current state.
    /// </summary>
    public enum NetworkStatus
    {
        Available,
        Unavailable,
        UP,
        DOWN
    }

    /// <summary>
    /// Reports the network state and its changes.
    /// </summary>
    public interface INetworkConnectionChecker
    {
        event EventHandler<NetworkStatus> OnNetworkStausChanged;
        void StartListeningNetworkStatus(bool availableOnly);
        NetworkStatus IsNetworkAvailable();
        bool IsMeteredConnection();
    }

    /// <summary>
    /// Network checker on this machine's network interfaces.
    /// </summary>
    public class NetworkConnectionChecker : INetworkConnectionChecker
    {
        private readonly object _syncObject = new object();
        private bool _listening;
        private bool _reportEveryChange;

        public event EventHandler<NetworkStatus> OnNetworkStausChanged;

        /// <summary>
        /// Starts listening once; with availableOnly, only changes to Available are asked for.
        /// Any caller that asks for every change wins.
        /// </summary>
        public void StartListeningNetworkStatus(bool availableOnly)
        {
            lock (_syncObject)
            {
                _reportEveryChange |= !availableOnly;
                if (!_listening)
                {
                    NetworkChange.NetworkAvailabilityChanged += (sender, e) => NetworkAvailabilityChanged(e.IsAvailable);
                    _listening = true;
                }
            }
        }

        public NetworkStatus IsNetworkAvailable() => NetworkInterface.GetIsNetworkAvailable() ? NetworkStatus.UP : NetworkStatus.DOWN;

        /// <summary>
        /// True when a mobile broadband interface is up.
        /// </summary>
        public bool IsMeteredConnection() => NetworkInterface.GetAllNetworkInterfaces().Any(x => x.OperationalStatus == OperationalStatus.Up &&
            (x.NetworkInterfaceType == NetworkInterfaceType.Wwanpp || x.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2));

        /// <summary>
        /// Handles a change of the network's availability.
        /// </summary>
        internal void NetworkAvailabilityChanged(bool isAvailable)
        {
            if (isAvailable || _reportEveryChange)
            {
                OnNetworkStausChanged?.Invoke(this, isAvailable ? NetworkStatus.Available : NetworkStatus.Unavailable);
            }
        }
    }
}
