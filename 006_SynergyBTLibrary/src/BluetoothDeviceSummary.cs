/*
 * Holds what discovery reports about one remote device; GetMacAddrString formats the 64-bit
 * address as colon-separated hex through the library's BluetoothAddress.
 */
using System;
using InTheHand.Net;

namespace SynergyBTLibrary
{
    public enum DeviceTppe
    {
        UNKNOWN = -1,
        PHONE,
        COMPUTER
    }

    public struct BluetoothDeviceSummary
    {
        public DeviceTppe devType;
        public string strDevName;
        public UInt64 ulmacAddress;
        public bool IsAuthenticated;
        public string GetMacAddrString()
        {
            return new BluetoothAddress(ulmacAddress).ToString("C");
        }
    }
}
