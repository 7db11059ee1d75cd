// Stand-in for Plugin.BLE, not that library: the radio holds the devices in range that the phone or a
// test puts there. A scan reports each advertising (not connected) one, until its token is
// cancelled or the scan timeout passes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// Plugin.BLE's DeviceState also has Connecting and Limited; this stub has only these two.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connected
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        DeviceState State { get; }
        Task<bool> UpdateRssiAsync();
    }

    public interface IAdapter
    {
        bool IsScanning { get; }
        IReadOnlyList<IDevice> ConnectedDevices { get; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
    }
}

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static BluetoothLE Current { get; } = new BluetoothLE();
    }

    public class BluetoothLE
    {
        public Adapter Adapter { get; set; } = new Adapter();
    }

    public class Device : IDevice
    {
        public Device(string name, int rssi, DeviceState state)
        {
            Name = name;
            Rssi = rssi;
            State = state;
        }

        /// <summary>
        /// A fresh random Id per object; Plugin.BLE derives it from the peripheral, so one device
        /// keeps its Id.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public int Rssi { get; }
        public DeviceState State { get; set; }

        /// <summary>
        /// Returns true but never changes Rssi; the plugin's call reads a new value from the
        /// device.
        /// </summary>
        public Task<bool> UpdateRssiAsync() => Task.FromResult(true);
    }

    public class Adapter : IAdapter
    {
        const int ScanTimeout = 10000;
        int scans;

        readonly List<Device> inRange = new List<Device>();
        public bool IsScanning { get; private set; }
        public IReadOnlyList<IDevice> ConnectedDevices => inRange.Where(d => d.State == DeviceState.Connected).ToList();

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public void ComeInRange(Device device)
        {
            inRange.Add(device);
            if (IsScanning && device.State != DeviceState.Connected)
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
        }

        public void Disconnect(Device device)
        {
            device.State = DeviceState.Disconnected;
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
        }

        public void LoseConnection(Device device)
        {
            device.State = DeviceState.Disconnected;
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device });
        }

        public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            var scan = ++scans;
            IsScanning = true;
            try
            {
                foreach (var device in inRange.Where(d => d.State != DeviceState.Connected).ToList())
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                await Task.Delay(ScanTimeout, cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (scan == scans)
                    IsScanning = false;
            }
        }
    }
}
