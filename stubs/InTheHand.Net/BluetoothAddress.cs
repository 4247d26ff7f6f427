// Stand-in for 32feet.NET's InTheHand.Net.BluetoothAddress: a 48-bit device address.
using System.Linq;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        readonly ulong address;

        public BluetoothAddress(ulong address)
        {
            this.address = address;
        }

        public ulong ToUInt64() => address;

        // "C": colon-separated bytes (00:11:22:33:44:55); otherwise 12 hex digits.
        public string ToString(string format) => format == "C"
            ? string.Join(":", Enumerable.Range(0, 6).Select(i => ((address >> (40 - 8 * i)) & 0xff).ToString("X2")))
            : address.ToString("X12");
    }
}
