using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SynergyBTLibrary;
using Xunit;

namespace Tests
{
    [CollectionDefinition("Bluetooth air", DisableParallelization = true)]
    public class BluetoothAir
    {
    }

    // Each test makes its own stand-in folder (stubs/InTheHand.Net/Air.cs) and works in it, so that the
    // library's C:\ paths land there under MONO_IOMAP=all.
    [Collection("Bluetooth air")]
    public class SynergyBTLibraryTests : IDisposable
    {
        const string Phone = "A0:00:00:00:00:01", Pc = "A0:00:00:00:00:02";
        readonly string home = Environment.CurrentDirectory;
        readonly int port = FreePort();
        readonly Recorder sent = new Recorder(), inbox = new Recorder();
        BluetoothFileTransfer receiver;

        public SynergyBTLibraryTests()
        {
            Environment.CurrentDirectory = Mono.TempDir();
            Environment.SetEnvironmentVariable("BLUETOOTH_AIR", Environment.CurrentDirectory);
            Directory.CreateDirectory("C:/in");
            Directory.CreateDirectory("C:/ProgramData/Comms/PCManager/log");
            File.WriteAllText("radio.txt", "A0:00:00:00:00:09|Desk PC|Connectable|" + port);
        }

        public void Dispose()
        {
            receiver?.UnRegisterRecvListener();
            Environment.CurrentDirectory = home;
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static void Devices(params string[] rows) => File.WriteAllLines("devices.txt", rows);

        static BluetoothDeviceSummary Dev(string mac) => new BluetoothDeviceSummary { ulmacAddress = Convert.ToUInt64(mac.Replace(":", ""), 16) };

        static int Next(Recorder r)
        {
            Assert.True(r.Status.TryTake(out var status, 20000));
            return status;
        }

        // Sends to this machine's own receiver (the PC in range listens on the radio's port); the sender's status.
        int SendToReceiver(params string[] files)
        {
            Devices(Pc + "|Desk PC|1c010c|" + port);
            if (receiver == null)
                Assert.Equal(0, (receiver = new BluetoothFileTransfer()).RegisterRecvListener(inbox));
            Assert.Equal(0, new BluetoothFileTransfer().Send(Dev(Pc), files, sent));
            Next(inbox);
            return Next(sent);
        }

        [Fact]
        public void DiscoveryReportsEachPhoneAndComputerOnceUntilTheTimeout()
        {
            Devices(Phone + "|Phone|5a020c|1", Pc + "|Laptop|1c010c|1", "A0:00:00:00:00:03|Headset|240404|1",
                "A0:00:00:00:00:04|A0:00:00:00:00:04|5a020c|1", "A0:00:00:00:00:05|Pocket PC|00011c|1");
            Assert.Equal(0, new BluetoothDiscoverer().StartDiscovery(sent, 0, 2));
            Assert.Equal((int)ScanErrMsg.ERR_SEARCH_TIMEOUT, Next(sent));
            Assert.Equal((int)ConstantValue.STATUS_SEARCH, sent.SearchStatus);
            Assert.Equal(new[] { "Phone PHONE", "Laptop COMPUTER", "Pocket PC PHONE" }, sent.Found);
        }

        [Fact]
        public void ARestartedDiscoveryTimesOutOnce()
        {
            var d = new BluetoothDiscoverer();
            Assert.Equal(0, d.StartDiscovery(sent, 0, 1));
            Assert.Equal(0, d.StartDiscovery(sent, 0, 1));
            Assert.Equal((int)ScanErrMsg.ERR_SEARCH_TIMEOUT, Next(sent));
            Assert.False(sent.Status.TryTake(out _, 2500));
        }

        [Fact]
        public void RadioKeepsItsNameAndMode()
        {
            var d = new BluetoothDiscoverer();
            d.RadioName = "Kitchen PC";
            Assert.Equal("Kitchen PC", d.RadioName);
            Assert.Equal(0, d.EnableDiscoverable());
            Assert.Contains("|Discoverable|", File.ReadAllText("radio.txt"));
            Assert.Equal(0, d.DisableDiscoverable());
            Assert.Contains("|Connectable|", File.ReadAllText("radio.txt"));
            File.Delete("radio.txt");
            Assert.Null(d.RadioName);
            Assert.Equal((int)StatusRetMsg.ERR_OTHER, d.DisableDiscoverable());
        }

        [Fact]
        public void PairsADeviceInRangeThenUnpairsIt()
        {
            Devices(Phone + "|Phone|5a020c|1");
            var d = new BluetoothDiscoverer();
            Assert.Equal(0, d.Pair(Dev(Phone)));
            Assert.Equal(Phone, File.ReadAllText("paired.txt").Trim());
            Assert.Equal((int)StatusRetMsg.ERR_OTHER, d.Pair(Dev(Pc)));
            Assert.Equal(0, d.UnPair(Dev(Phone)));
            Assert.Equal("", File.ReadAllText("paired.txt").Trim());
            Assert.Equal((int)StatusRetMsg.ERR_OTHER, d.UnPair(Dev(Phone)));
        }

        [Fact]
        public void SendsTwoFilesToAReceivingTransfer()
        {
            var bytes = new byte[100000];
            new Random(6).NextBytes(bytes);
            File.WriteAllBytes("a.bin", bytes);
            File.WriteAllText("b.txt", "second file");
            File.WriteAllText("paired.txt", Pc);
            Assert.Equal(0, SendToReceiver(Path.GetFullPath("a.bin"), "b.txt"));
            Assert.Equal(bytes, File.ReadAllBytes("C:/in/a.bin"));
            Assert.Equal("second file", File.ReadAllText("C:/in/b.txt"));
            Assert.Equal(100, sent.MaxPercent);
            Assert.Equal("Desk PC", inbox.From);
        }

        [Fact]
        public void RefusedRequestsAndBadSavePathsWriteNothing()
        {
            File.WriteAllText("a.txt", "x");
            inbox.Accept = false;
            Assert.Equal((int)StatusRetMsg.ERR_OTHER, SendToReceiver("a.txt"));
            inbox.Accept = true;
            inbox.SaveAs = "C:\\in\\no extension";
            Assert.Equal((int)StatusRetMsg.ERR_OTHER, SendToReceiver("a.txt"));
            Assert.Empty(Directory.GetFileSystemEntries("C:/in"));
            Assert.Equal("Save Path not match", File.ReadAllText("C:/ProgramData/Comms/PCManager/log/BluetoothFileTransfer.txt").Trim());
        }

        [Fact]
        public void SendNeedsFilesAndAReachableDevice()
        {
            Devices(Pc + "|Desk PC|1c010c|" + port);
            File.WriteAllText("a.txt", "x");
            var t = new BluetoothFileTransfer();
            Assert.Equal((int)FileTransMsg.ERR_FILE_NO_EXIST, t.Send(Dev(Pc), new string[0], sent));
            Assert.Equal((int)FileTransMsg.ERR_CONNECT_DEVICE_ERR, t.Send(Dev(Pc), new[] { "a.txt" }, sent));
        }

        [Fact]
        public void LogImpReceivesTheLibrarysTraceLines()
        {
            new Log().SetLogImp(sent);
            new BluetoothDiscoverer().StopDiscovery();
            lock (sent.Lines) Assert.Contains("BTDiscoverer StopDiscovery OUT", sent.Lines);
        }

        class Recorder : IBluetoothDiscoveryListener, IBluetoothTransReceiveListener, ILog
        {
            public readonly List<string> Found = new List<string>(), Lines = new List<string>();
            public readonly BlockingCollection<int> Status = new BlockingCollection<int>();
            public int SearchStatus, MaxPercent;
            public bool Accept = true;
            public string SaveAs, From;

            public void OnDeviceFound(BluetoothDeviceSummary d) => Found.Add(d.strDevName + " " + d.devType);
            public void OnDeviceDisappeared(BluetoothDeviceSummary d) { }
            public void OnStatusChange(int status, int reason) { SearchStatus = status; Status.Add(reason); }
            public void NotifyProgress(uint fileIndex, uint fileCount, uint percent, uint remainTimes, uint speed) => MaxPercent = Math.Max(MaxPercent, (int)percent);
            public void NotifyStatus(int status) => Status.Add(status);
            public bool RequestReceive(BluetoothDeviceSummary device, int fileCount, BluetoothTransFileInfo first) { From = device.strDevName; return Accept; }
            public void NotifyFileRecieve(BluetoothDeviceSummary device, int fileIndex, int fileCount, ref BluetoothTransFileInfo info) => info.saveFilePath = SaveAs ?? "C:\\in\\" + info.fileName;
            public void Debug(string line) => Info(line);
            public void Info(string line) { lock (Lines) Lines.Add(line); }
            public void Warn(string line) => Info(line);
            public void Error(string line) => Info(line);
        }
    }
}
