/*
 * Command-line example of the library's discovery, pairing and file-transfer calls, with the
 * program itself acting as the listener for both. Main picks send or receive from the arguments
 * and returns the transfer status as the exit code, or 2 for bad arguments. Both paths block on
 * the one ManualResetEvent, which the discovery-ended and transfer-status callbacks set. Send
 * resets that event between discovery and transfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SynergyBTLibrary;

namespace SynergyBTExample
{
    // send <device name> <file>...   discovers for a few seconds, pairs with the device and sends it the files
    // receive <folder, as C:\...>     accepts one incoming transfer and saves its files into the (existing) folder
    class Program : IBluetoothDiscoveryListener, IBluetoothTransReceiveListener
    {
        /// <summary>
        /// Filled by OnDeviceFound during discovery and searched by name once discovery has ended.
        /// </summary>
        readonly List<BluetoothDeviceSummary> found = new List<BluetoothDeviceSummary>();
        readonly ManualResetEvent done = new ManualResetEvent(false);
        string folder;
        /// <summary>
        /// Last value passed to NotifyStatus; Main returns it as the exit code.
        /// </summary>
        int status;

        static int Main(string[] args)
        {
            var p = new Program();
            // send needs a name and at least one file, receive exactly one folder; anything else
            // prints the usage.
            return args.Length >= 3 && args[0] == "send" ? p.Send(args[1], args.Skip(2).ToArray())
                : args.Length == 2 && args[0] == "receive" ? p.Receive(args[1])
                : Usage();
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: SynergyBTExample send <device name> <file>... | receive <C:\\folder>");
            return 2;
        }

        int Send(string name, string[] files)
        {
            var discoverer = new BluetoothDiscoverer();
            Console.WriteLine("This radio: " + discoverer.RadioName + "; discovering...");
            discoverer.StartDiscovery(this, 0, 3);
            done.WaitOne();
            discoverer.StopDiscovery();
            // The first device whose name matches exactly is used; a miss shows up as a null
            // strDevName.
            var device = found.FirstOrDefault(d => d.strDevName == name);
            if (device.strDevName == null)
            {
                Console.WriteLine(name + " not found");
                return 1;
            }
            Console.WriteLine("Pair: " + discoverer.Pair(device));
            // Without this reset the event, still set by the end of discovery, would let the next
            // wait return at once.
            done.Reset();
            Console.WriteLine("Send: " + new BluetoothFileTransfer().Send(device, files, this));
            done.WaitOne();
            Console.WriteLine("Transfer status: " + status);
            return status;
        }

        int Receive(string saveFolder)
        {
            folder = saveFolder;
            var discoverer = new BluetoothDiscoverer();
            discoverer.EnableDiscoverable();
            var transfer = new BluetoothFileTransfer();
            Console.WriteLine(discoverer.RadioName + " waiting for files: " + transfer.RegisterRecvListener(this));
            done.WaitOne();
            // Unregistering and leaving discoverable mode happen only after the transfer status
            // has arrived.
            transfer.UnRegisterRecvListener();
            discoverer.DisableDiscoverable();
            Console.WriteLine("Transfer status: " + status);
            return status;
        }

        public void OnDeviceFound(BluetoothDeviceSummary device)
        {
            found.Add(device);
            Console.WriteLine("Found {0} {1} ({2})", device.GetMacAddrString(), device.strDevName, device.devType);
        }

        public void OnDeviceDisappeared(BluetoothDeviceSummary device)
        {
        }

        public void OnStatusChange(int status, int reason)
        {
            Console.WriteLine("Discovery ended: " + reason);
            done.Set();
        }

        public void NotifyProgress(uint fileIndex, uint fileCount, uint percent, uint remainTimes, uint speed)
        {
            // fileIndex is shown counting from 1, so the first of three files prints as 1/3.
            Console.WriteLine("File {0}/{1}: {2}% {3} s left, {4} B/s", fileIndex + 1, fileCount, percent, remainTimes, speed);
        }

        public void NotifyStatus(int status)
        {
            this.status = status;
            done.Set();
        }

        public bool RequestReceive(BluetoothDeviceSummary device, int fileCount, BluetoothTransFileInfo firstFileInfo)
        {
            Console.WriteLine("{0} sends {1} file(s), first {2} ({3} bytes): accepted", device.strDevName, fileCount, firstFileInfo.fileName, firstFileInfo.size);
            // Every request is accepted, whatever its sender, count or size.
            return true;
        }

        public void NotifyFileRecieve(BluetoothDeviceSummary device, int fileIndex, int fileCount, ref BluetoothTransFileInfo fileInfo)
        {
            // A trailing backslash is trimmed first, so both D:\in and D:\in\ give D:\in\ followed
            // by the file name.
            fileInfo.saveFilePath = folder.TrimEnd('\\') + "\\" + fileInfo.fileName;
            Console.WriteLine("Saving to " + fileInfo.saveFilePath);
        }
    }
}
