// Stand-in for 32feet.NET's InTheHand.Net.Bluetooth (radio, class of device, pairing and its authentication
// callback), kept in the "air" folder (Air.cs). Pairing needs a registered BluetoothWin32Authentication to confirm.
using System;
using System.Collections.Generic;
using System.Linq;
using InTheHand.Net.Sockets;

namespace InTheHand.Net.Bluetooth
{
    public enum RadioMode { PowerOff, Connectable, Discoverable }

    public enum DeviceClass { Computer = 0x100, Phone = 0x200 }

    public sealed class ClassOfDevice
    {
        readonly uint cod;

        internal ClassOfDevice(uint cod)
        {
            this.cod = cod;
        }

        public DeviceClass Device => (DeviceClass)(cod & 0x1ffc);

        public DeviceClass MajorDevice => (DeviceClass)(cod & 0x1f00);
    }

    public sealed class BluetoothRadio
    {
        public static BluetoothRadio PrimaryRadio => Air.Radio() == null ? null : new BluetoothRadio();

        public string Name
        {
            get => Air.Radio()[1];
            set => Set(1, value);
        }

        public RadioMode Mode
        {
            set => Set(2, value.ToString());
        }

        static void Set(int field, string value)
        {
            var radio = Air.Radio();
            radio[field] = value;
            Air.Write("radio.txt", new[] { radio });
        }
    }

    public static class BluetoothSecurity
    {
        /// <summary>
        /// The pin is ignored in this stub, and pairing succeeds only if a registered handler for
        /// that address sets Confirm to true; 32feet.NET's version passes the pin to Windows
        /// pairing.
        /// </summary>
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            if (Air.Device(device) == null)
                return false;
            var e = new BluetoothWin32AuthenticationEventArgs(new BluetoothDeviceInfo(device));
            BluetoothWin32Authentication.Raise(e);
            if (e.Confirm != true)
                return false;
            if (!Air.IsPaired(device))
                Air.Write("paired.txt", Air.Read("paired.txt").Append(new[] { device.ToString("C") }));
            return true;
        }

        public static bool RemoveDevice(BluetoothAddress device)
        {
            var paired = Air.Read("paired.txt");
            var left = paired.Where(p => Air.Address(p[0]) != device.ToUInt64()).ToList();
            Air.Write("paired.txt", left);
            return left.Count < paired.Count;
        }
    }

    public sealed class BluetoothWin32Authentication : IDisposable
    {
        static readonly List<BluetoothWin32Authentication> registered = new List<BluetoothWin32Authentication>();
        readonly EventHandler<BluetoothWin32AuthenticationEventArgs> handler;
        readonly ulong address;

        public BluetoothWin32Authentication(EventHandler<BluetoothWin32AuthenticationEventArgs> handler, BluetoothAddress address)
        {
            this.handler = handler;
            this.address = address.ToUInt64();
            lock (registered) registered.Add(this);
        }

        internal static void Raise(BluetoothWin32AuthenticationEventArgs e)
        {
            BluetoothWin32Authentication[] all;
            lock (registered) all = registered.Where(a => a.address == e.Device.DeviceAddress.ToUInt64()).ToArray();
            foreach (var a in all)
                a.handler(a, e);
        }

        public void Dispose()
        {
            lock (registered) registered.Remove(this);
        }
    }

    // A "just works" pairing request: no PIN or passkey, confirmed or not by the handler.
    public sealed class BluetoothWin32AuthenticationEventArgs : EventArgs
    {
        internal BluetoothWin32AuthenticationEventArgs(BluetoothDeviceInfo device)
        {
            Device = device;
        }

        public BluetoothDeviceInfo Device { get; }
        public bool? Confirm { get; set; }
        /// <summary>
        /// These members are fixed values in this stub, while 32feet.NET fills them from the native
        /// authentication request.
        /// </summary>
        public int AttemptNumber => 0;
        public string AuthenticationMethod => "NumericComparison";
        public string AuthenticationRequirements => "MITMProtectionNotRequired";
        public string IoCapability => "NoInputNoOutput";
        public bool CallbackWithResult => false;
        public bool CannotSendAnotherResponse => false;
        public bool? JustWorksNumericComparison => true;
        public int? NumberOrPasskey => null;
        public string NumberOrPasskeyAsString => null;
        public string Pin => null;
        public int PreviousNativeErrorCode => 0;
        public uint PreviousNativeErrorCodeAsUnsigned => 0;
        public int? ResponseNumberOrPasskey => null;
    }
}
