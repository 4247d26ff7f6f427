// Stand-in for 32feet.NET's InTheHand.Net.ObexListener and for the OBEX file-transfer contexts the library wraps
// (HwObexConnector, HwObexSenderContext, HwObexReceiverContext and their listeners). A device's transfer service
// is a TCP port on 127.0.0.1 (Air.cs). The sender sends its radio name and the file count, then per file its name
// and size; the receiver answers accept/refuse, takes the bytes and confirms the file. 0 is success, 1 failure;
// closing the connection on either side (cancel) fails the transfer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net
{
    public enum ObexTransport { Bluetooth }

    public interface IHwObexSenderContextListener
    {
        void NotifyProgress(int fileIndex, int fileCount, int percent, long remainTimes, int speed);
    }

    public interface IBluetoothObexReceiveListener
    {
        void NotifyProgress(int fileIndex, int fileCount, int percent, long remainTimes, int speed);
        bool OnFileReceiveStart(string remoteName, int fileCount, int fileIndex, string fileName, long fileSize, out Stream fileIOStream);
        void OnFileReceiveEnd(bool isSuccess, Stream fileIOStream);
    }

    static class Transfer
    {
        public const int OK = 0, FAILED = 1;

        // Moves size bytes, reporting percent, remaining seconds and bytes per second after each block.
        public static void Copy(Stream from, Stream to, long size, Action<int, long, int> progress)
        {
            var buffer = new byte[16384];
            var clock = Stopwatch.StartNew();
            long moved = 0;
            do
            {
                int n = from.Read(buffer, 0, (int)Math.Min(buffer.Length, size - moved));
                if (n <= 0 && moved < size)
                    throw new EndOfStreamException();
                to.Write(buffer, 0, n);
                moved += n;
                long speed = (long)(moved / Math.Max(clock.Elapsed.TotalSeconds, 0.001));
                progress(size == 0 ? 100 : (int)(moved * 100 / size), speed == 0 ? 0 : (size - moved) / speed, (int)Math.Min(speed, int.MaxValue));
            } while (moved < size);
        }
    }

    public class ObexListener
    {
        TcpListener listener;

        /// <summary>
        /// The transport is ignored in this stub, which only ever listens on loopback TCP, unlike
        /// 32feet.NET's ObexListener, which listens over the chosen transport.
        /// </summary>
        public ObexListener(ObexTransport transport)
        {
        }

        public bool IsListening => listener != null;

        public void Start()
        {
            var radio = Air.Radio() ?? throw new PlatformNotSupportedException("No Bluetooth radio.");
            var l = new TcpListener(IPAddress.Loopback, int.Parse(radio[3]));
            l.Start();
            listener = l;
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
        }

        public HwObexReceiverContext GetHwContext() => new HwObexReceiverContext(listener.AcceptTcpClient());
    }

    public class HwObexConnector
    {
        TcpClient client;

        public HwObexSenderContext connect(BluetoothAddress address)
        {
            var device = Air.Device(address);
            if (device == null)
                return null;
            client = new TcpClient();
            try
            {
                client.Connect(IPAddress.Loopback, int.Parse(device[3]));
            }
            catch (SocketException)
            {
                disconnect();
                return null;
            }
            return new HwObexSenderContext(client);
        }

        public void disconnect()
        {
            client?.Close();
            client = null;
        }
    }

    public class HwObexSenderContext
    {
        readonly TcpClient client;

        internal HwObexSenderContext(TcpClient client)
        {
            this.client = client;
        }

        public int StartSend(IHwObexSenderContextListener listener, List<string> files)
        {
            try
            {
                var net = client.GetStream();
                var writer = new BinaryWriter(net);
                var reader = new BinaryReader(net);
                writer.Write(BluetoothRadio.PrimaryRadio?.Name ?? "");
                writer.Write(files.Count);
                for (int i = 0; i < files.Count; i++)
                    using (var file = File.OpenRead(files[i]))
                    {
                        writer.Write(Path.GetFileName(files[i]));
                        writer.Write(file.Length);
                        if (!reader.ReadBoolean())
                            return Transfer.FAILED;
                        Transfer.Copy(file, net, file.Length, (percent, remain, speed) => listener.NotifyProgress(i, files.Count, percent, remain, speed));
                        if (!reader.ReadBoolean())
                            return Transfer.FAILED;
                    }
                return Transfer.OK;
            }
            catch (Exception)
            {
                return Transfer.FAILED;
            }
        }

        public void CancelSend() => client.Close();
    }

    public class HwObexReceiverContext
    {
        readonly TcpClient client;

        internal HwObexReceiverContext(TcpClient client)
        {
            this.client = client;
        }

        public int StartReceive(IBluetoothObexReceiveListener listener)
        {
            Stream file = null;
            try
            {
                var net = client.GetStream();
                var reader = new BinaryReader(net);
                var writer = new BinaryWriter(net);
                string remoteName = reader.ReadString();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string name = reader.ReadString();
                    long size = reader.ReadInt64();
                    bool accepted = listener.OnFileReceiveStart(remoteName, count, i, name, size, out file);
                    writer.Write(accepted);
                    if (!accepted)
                        return Transfer.FAILED;
                    Transfer.Copy(net, file, size, (percent, remain, speed) => listener.NotifyProgress(i, count, percent, remain, speed));
                    var done = file;
                    file = null;
                    listener.OnFileReceiveEnd(true, done);
                    writer.Write(true);
                }
                return Transfer.OK;
            }
            catch (Exception)
            {
                if (file != null)
                    listener.OnFileReceiveEnd(false, file);
                return Transfer.FAILED;
            }
            finally
            {
                client.Close();
            }
        }

        public void CancelReceive() => client.Close();
    }
}
