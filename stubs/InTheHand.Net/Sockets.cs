// Stand-in for 32feet.NET's InTheHand.Net.Sockets (client, device info and asynchronous discovery): an inquiry
// reports, one by one, the devices in range listed in the "air" folder (Air.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net.Sockets
{
    public class BluetoothClient
    {
        public BluetoothClient()
        {
            if (BluetoothRadio.PrimaryRadio == null)
                throw new PlatformNotSupportedException("No Bluetooth radio.");
        }
    }

    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address) : this(address, Air.Device(address))
        {
        }

        internal BluetoothDeviceInfo(BluetoothAddress address, string[] row)
        {
            DeviceAddress = address;
            DeviceName = row?[1] ?? address.ToString("C");
            ClassOfDevice = new ClassOfDevice(row == null ? 0 : Convert.ToUInt32(row[2], 16));
        }

        public BluetoothAddress DeviceAddress { get; }
        public string DeviceName { get; }
        public ClassOfDevice ClassOfDevice { get; }
        public bool Remembered => Air.IsPaired(DeviceAddress);
    }

    public class DiscoverDevicesEventArgs : EventArgs
    {
        internal DiscoverDevicesEventArgs(BluetoothDeviceInfo[] devices)
        {
            Devices = devices;
        }

        public BluetoothDeviceInfo[] Devices { get; }
    }

    public class BluetoothComponent
    {
        const int InquiryStepMs = 100;

        public BluetoothComponent(BluetoothClient client)
        {
        }

        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesProgress;
        public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesComplete;

        /// <summary>
        /// The filter flags and state are ignored in this stub; 32feet.NET's BluetoothComponent
        /// filters the results by the flags and hands state back in the event arguments.
        /// </summary>
        public void DiscoverDevicesAsync(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly, object state)
        {
            new Thread(() =>
            {
                var found = new List<BluetoothDeviceInfo>();
                foreach (var row in Air.Read("devices.txt").Take(maxDevices))
                {
                    Thread.Sleep(InquiryStepMs);
                    var device = new BluetoothDeviceInfo(new BluetoothAddress(Air.Address(row[0])), row);
                    found.Add(device);
                    DiscoverDevicesProgress?.Invoke(this, new DiscoverDevicesEventArgs(new[] { device }));
                }
                Thread.Sleep(InquiryStepMs);
                DiscoverDevicesComplete?.Invoke(this, new DiscoverDevicesEventArgs(found.ToArray()));
            }) { IsBackground = true }.Start();
        }
    }
}
