// Stand-in for the radio waves around the PC (used by the 32feet.NET stand-in): the "air" is a folder named by
// the environment variable BLUETOOTH_AIR holding plain text files, one record a line, fields separated by '|':
//   radio.txt    address|name|mode|port             the local radio; its file-transfer service listens on 127.0.0.1:port
//   devices.txt  address|name|class of device (hex)|port   the devices in range
//   paired.txt   address                            the paired devices
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace InTheHand.Net
{
    static class Air
    {
        static string PathOf(string file) =>
            Path.Combine(Environment.GetEnvironmentVariable("BLUETOOTH_AIR") ?? throw new InvalidOperationException("BLUETOOTH_AIR is not set"), file);

        public static List<string[]> Read(string file) =>
            File.Exists(PathOf(file)) ? File.ReadAllLines(PathOf(file)).Where(l => l.Trim() != "").Select(l => l.Split('|')).ToList() : new List<string[]>();

        public static void Write(string file, IEnumerable<string[]> rows) => File.WriteAllLines(PathOf(file), rows.Select(r => string.Join("|", r)));

        public static ulong Address(string text) => ulong.Parse(text.Replace(":", "").Trim(), NumberStyles.HexNumber);

        public static string[] Radio() => Read("radio.txt").FirstOrDefault();

        public static string[] Device(BluetoothAddress address) => Read("devices.txt").FirstOrDefault(d => Address(d[0]) == address.ToUInt64());

        public static bool IsPaired(BluetoothAddress address) => Read("paired.txt").Any(d => Address(d[0]) == address.ToUInt64());
    }
}
