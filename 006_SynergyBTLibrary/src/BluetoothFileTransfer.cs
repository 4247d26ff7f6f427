/*
 * Sends files to one remote device and receives pushed files over OBEX on Bluetooth, each on its
 * own background thread. Send connects through HwObexConnector when no sender context exists, then
 * starts sendFile, which runs the transfer, disconnects and reports the final code; CancelSend
 * cancels and disconnects from the caller's thread. RegisterRecvListener starts an OBEX listener
 * and a receiveFile thread that handles one incoming session after another. For each session,
 * BluetoothObexReceiveListenerImp asks the caller whether to accept and where to save each file.
 * The two adapter classes convert the OBEX layer's signed progress values into the unsigned ones
 * of the public listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using InTheHand.Net;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace SynergyBTLibrary
{
    /// <summary>
    /// saveFilePath is empty when the file is offered to the receiver and is filled in through
    /// NotifyFileRecieve; size holds the announced length cast to uint.
    /// </summary>
    public struct BluetoothTransFileInfo
    {
        public uint size;
        public string fileName;
        public string saveFilePath;
    }

    public interface IBluetoothTransProgressListener
    {
        void NotifyProgress(uint fileIndex, uint fileCount, uint percent, uint remainTimes, uint speed);
        void NotifyStatus(int status);
    }

    /// <summary>
    /// RequestReceive is asked once per session, before the first file. NotifyFileRecieve is called
    /// for every file that goes ahead and must set saveFilePath through the ref argument.
    /// </summary>
    public interface IBluetoothTransReceiveListener : IBluetoothTransProgressListener
    {
        bool RequestReceive(BluetoothDeviceSummary device, int fileCount,BluetoothTransFileInfo firstFileInfo);
        void NotifyFileRecieve(BluetoothDeviceSummary device, int fileIndex, int fileCount, ref BluetoothTransFileInfo fileInfo);
    }

    public class BluetoothFileTransfer
    {
        /// <summary>
        /// mSenderContext also marks an open connection: Send reuses it when set, and Disconnect
        /// clears it.
        /// </summary>
        private HwObexConnector mConnector = null;
        private HwObexSenderContext mSenderContext = null;
        private Thread mSendThread = null;
        private IBluetoothTransProgressListener mSendListener = null;
        private ObexListener mObexListener = null;
        private HwObexReceiverContext mReceiverContext = null;
        private IBluetoothTransReceiveListener mReceiveListener = null;
        private Thread mReceiveThread = null;
        private const string TAG = "BluetoothFileTransfer";
        private BluetoothRegedit mBluetoothRegedit = new BluetoothRegedit();
        private const int MAX_REG_TRY_TIME = 10;
        /// <summary>
        /// Fixed file to which OnFileReceiveStart appends the reason a file was refused.
        /// </summary>
        private const string RECEIVE_LOG_PATH = "C:\\ProgramData\\Comms\\PCManager\\log\\BluetoothFileTransfer.txt";

        /// <summary>
        /// Builds a new connector on each call. The returned context may be null, which Send treats
        /// as a connection failure.
        /// </summary>
        public HwObexSenderContext Connect(BluetoothAddress address)
        {
            lock(this)
            {
                mConnector = new HwObexConnector();
                return mConnector.connect(address);
            }
        }

        /// <summary>
        /// Disconnects the current connector if there is one and clears both fields, so the next
        /// Send connects again.
        /// </summary>
        public void Disconnect()
        {
            lock(this)
            {
                if (mConnector != null)
                {
                    mConnector.disconnect();
                }
                mSenderContext = null;
                mConnector = null;
            }
        }

        /// <summary>
        /// Returns an error code only for an empty file list, a send already in progress or a
        /// failed connection. Otherwise it returns NOR_SUCCESS as soon as the send thread starts,
        /// and the real outcome arrives later through NotifyStatus.
        /// </summary>
        public int Send(BluetoothDeviceSummary deviceSummary, string[] files, IBluetoothTransProgressListener pListener)
        {
            lock(this)
            {
                Trace.WriteLine("BluetoothFileTransfer Send IN");
                int result = (int)StatusRetMsg.NOR_SUCCESS;

                try
                {
                    if (files == null || files.Length == 0)
                    {
                        result = (int)FileTransMsg.ERR_FILE_NO_EXIST;
                        return result;
                    }

                    // A send counts as busy only while its thread is alive and still holds a
                    // context.
                    if (mSendThread != null && mSendThread.IsAlive && mSenderContext != null)
                    {
                        result = (int)StatusRetMsg.ERR_OTHER;
                        return result;
                    }

                    if (mSenderContext == null)
                    {
                        BluetoothAddress addr = new BluetoothAddress(deviceSummary.ulmacAddress);
                        // For a device Windows already remembers, incoming-request notifications
                        // are turned off and an auto-confirming authentication handler is
                        // installed just for the Connect call. The finally block restores both
                        // even if Connect throws.
                        bool isRemembered = new BluetoothDeviceInfo(addr).Remembered;
                        try
                        {
                            if (isRemembered)
                            {
                                mBluetoothRegedit.DisableBluetoothNotify();
                                mBluetoothRegedit.AllowPairPin(addr);
                            }
                            mSenderContext = Connect(addr);
                        }
                        finally
                        {
                            if (isRemembered)
                            {
                                mBluetoothRegedit.EnableBluetoothNotify();
                                mBluetoothRegedit.DisposePairPin();
                            }
                        }
                        
                    }

                    if (mSenderContext == null)
                    {
                        result = (int)FileTransMsg.ERR_CONNECT_DEVICE_ERR;
                        return result;
                    }

                    mSendListener = pListener;
                    mSendThread = new Thread(new ParameterizedThreadStart(sendFile));
                    mSendThread.Start(files);
                }
                finally
                {
                    Trace.WriteLine("BluetoothFileTransfer Send OUT with output = " + result);
                }

                // Reached only when the send thread was started; each error path returned its own
                // code above.
                return (int)StatusRetMsg.NOR_SUCCESS;
            }

        }

        /// <summary>
        /// Thread body that snapshots mSenderContext so a concurrent Disconnect cannot clear it
        /// mid-call. If the context was already cleared, the listener gets ERR_NO_SEND_CONTEXT.
        /// Otherwise the connection is closed after StartSend returns, and NotifyStatus then
        /// receives its code.
        /// </summary>
        private void sendFile(Object files)
        {
            Trace.WriteLine("BluetoothFileTransfer sendFile thread IN");
            HwObexSenderContext context = mSenderContext;
            int retCode = (int)FileTransMsg.ERR_NO_SEND_CONTEXT;
            if (context != null)
            {
                retCode = context.StartSend(new HwObexSenderContextListenerImp(mSendListener), new List<string>((string[])files));
                Disconnect();
            }
            mSendListener.NotifyStatus(retCode);
            Trace.WriteLine("BluetoothFileTransfer sendFile thread OUT output = " + retCode);
        }

        /// <summary>
        /// Holds the lock while cancelling, so it cannot interleave with Send or Disconnect. The
        /// Disconnect that sendFile runs afterwards finds the connector already cleared.
        /// </summary>
        public void CancelSend()
        {
            lock(this)
            {
                Trace.WriteLine("BluetoothFileTransfer CancelSend IN");
                if (mSenderContext != null)
                {
                    mSenderContext.CancelSend();
                }
                Disconnect();
                Trace.WriteLine("BluetoothFileTransfer CancelSend OUT");
            }
        }

        /// <summary>
        /// Stores the listener first, then makes up to ten attempts 500 ms apart to create and
        /// start the Bluetooth OBEX listener, keeping an existing instance between attempts. If all
        /// ten fail, it returns ERR_OTHER after about 5 s and starts no thread. A receive thread is
        /// started only if none is running.
        /// </summary>
        public int RegisterRecvListener(IBluetoothTransReceiveListener pListener)
        {
            lock(this)
            {
                Trace.WriteLine("BluetoothFileTransfer RegisterRecvListener IN");
                mReceiveListener = pListener;
                int retCode = (int)StatusRetMsg.NOR_SUCCESS;
                int tryTime = MAX_REG_TRY_TIME;
                while (tryTime-- > 0)
                {
                    try
                    {
                        if (mObexListener == null)
                        {
                            mObexListener = new ObexListener(ObexTransport.Bluetooth);
                        }

                        if (!mObexListener.IsListening)
                        {
                            mObexListener.Start();
                        }
                        Trace.WriteLine("BluetoothFileTransfer RegisterRecvListener OK at time = " + (MAX_REG_TRY_TIME - tryTime));
                        retCode = (int)StatusRetMsg.NOR_SUCCESS;
                        break;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("BluetoothFileTransfer RegisterRecvListener " + e.Message);
                        retCode = (int)StatusRetMsg.ERR_OTHER;
                        Thread.Sleep(500);
                    }
                }

                if (retCode != (int)StatusRetMsg.NOR_SUCCESS)
                {
                    Trace.WriteLine("BluetoothFileTransfer RegisterRecvListener OUT with output = " + retCode);
                    return retCode;
                }

                if (mReceiveThread == null || !mReceiveThread.IsAlive)
                {
                    mReceiveThread = new Thread(new ThreadStart(receiveFile));
                    mReceiveThread.Start();
                }

                Trace.WriteLine("BluetoothFileTransfer RegisterRecvListener OUT with output = " + retCode);
                return retCode;
            }
        }

        /// <summary>
        /// Stops the OBEX listener if it is listening, traces any error, and nulls it so that
        /// receiveFile's loop condition fails. It then waits up to 1 s for the receive thread.
        /// ERR_OTHER is returned only if Join throws, and the thread reference is cleared either
        /// way.
        /// </summary>
        public int UnRegisterRecvListener()
        {
            lock(this)
            {
                Trace.WriteLine("BluetoothFileTransfer UnRegisterRecvListener IN");
                int result = (int)StatusRetMsg.NOR_SUCCESS;

                try
                {
                    if (mObexListener == null)
                    {
                        mObexListener = new ObexListener(ObexTransport.Bluetooth);
                    }

                    if (mObexListener.IsListening)
                    {
                        mObexListener.Stop();
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("BluetoothFileTransfer UnRegisterRecvListener " + e.Message);
                }

                mObexListener = null;

                try
                {
                    if (mReceiveThread != null && mReceiveThread.IsAlive)
                    {
                        mReceiveThread.Join(1000);
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("BluetoothFileTransfer UnRegisterRecvListener mReceiveThread.Join " + e.Message);
                    result = (int)StatusRetMsg.ERR_OTHER;
                }


                mReceiveThread = null;
                Trace.WriteLine("BluetoothFileTransfer UnRegisterRecvListener OUT with output = " + result);
                return result;
            }
        }


        /// <summary>
        /// Runs without the lock and acts only on the session most recently stored by receiveFile.
        /// </summary>
        public int CancelRecv()
        {
            if (mReceiverContext != null)
            {
                mReceiverContext.CancelReceive();
            }
            return (int)StatusRetMsg.NOR_SUCCESS;
        }


        /// <summary>
        /// Forwards sender progress to the public listener, casting each value to uint; remainTimes
        /// is narrowed from long.
        /// </summary>
        private class HwObexSenderContextListenerImp : IHwObexSenderContextListener
        {
            IBluetoothTransProgressListener mListener = null;
            public HwObexSenderContextListenerImp(IBluetoothTransProgressListener listener)
            {
                mListener = listener;
            }
            void IHwObexSenderContextListener.NotifyProgress(int fileIndex, int fileCount, int percent, long remainTimes, int speed)
            {
                mListener.NotifyProgress((uint)fileIndex, (uint)fileCount, (uint)percent, (uint)remainTimes, (uint)speed);
            }
        }

        /// <summary>
        /// Adapts OBEX receive callbacks to the public receive listener and owns the file stream of
        /// each accepted file.
        /// </summary>
        private class BluetoothObexReceiveListenerImp : IBluetoothObexReceiveListener
        {
            IBluetoothTransReceiveListener mListener = null;
            public BluetoothObexReceiveListenerImp(IBluetoothTransReceiveListener listener)
            {
                mListener = listener;
            }

            void IBluetoothObexReceiveListener.NotifyProgress(int fileIndex, int fileCount, int percent, long remainTimes, int speed)
            {
                mListener.NotifyProgress((uint)fileIndex, (uint)fileCount, (uint)percent, (uint)remainTimes, (uint)speed);
            }

            /// <summary>
            /// Builds a summary carrying only the remote name, so its address is 0 and its devType
            /// is the enum's zero value, PHONE. Returning false with a null stream refuses the
            /// file: the caller declined the first file, or supplied an empty path or one that
            /// fails the pattern.
            /// </summary>
            bool IBluetoothObexReceiveListener.OnFileReceiveStart(string remoteDeviceName, int fileCount, int fileIndex, string fileName, long fileSize, out Stream fileIOStream)
            {
                BluetoothDeviceSummary deviceSummary = default(BluetoothDeviceSummary);
                deviceSummary.strDevName = remoteDeviceName;
                BluetoothTransFileInfo fileInfo = default(BluetoothTransFileInfo);
                fileInfo.fileName = fileName;
                fileInfo.size = (uint)fileSize;
                // Only the first file of a session asks for consent; later files go straight to
                // NotifyFileRecieve.
                if (fileIndex == 0)
                {
                    if (!mListener.RequestReceive(deviceSummary, fileCount, fileInfo))
                    {
                        fileIOStream = null;
                        return false;
                    }
                }
                mListener.NotifyFileRecieve(deviceSummary, fileIndex, fileCount, ref fileInfo);
                if (string.IsNullOrWhiteSpace(fileInfo.saveFilePath))
                {
                    File.AppendAllText(RECEIVE_LOG_PATH, "Save Path is empty" + Environment.NewLine);
                    fileIOStream = null;
                    return false;
                }
                // Requires a drive root and an alphanumeric extension, with subfolders allowed and
                // / : * ? " < > | and commas excluded. For example, D:\Downloads\photo.jpg passes,
                // while D:\Downloads\photo fails. FileMode.Create below overwrites an existing
                // file.
                Regex regex = new Regex("^([a-zA-Z]:\\\\)[^\\/\\:\\*\\?\\\"\\<\\>\\|\\,]+\\.[a-zA-Z0-9]+$");
                if (!regex.Match(fileInfo.saveFilePath).Success)
                {
                    File.AppendAllText(RECEIVE_LOG_PATH, "Save Path not match" + Environment.NewLine);
                    fileIOStream = null;
                    return false;
                }
                fileIOStream = new FileStream(fileInfo.saveFilePath, FileMode.Create);
                return true;
            }

            /// <summary>
            /// Expects the FileStream opened by OnFileReceiveStart; its path is read before Close
            /// so that a failed file can be deleted.
            /// </summary>
            void IBluetoothObexReceiveListener.OnFileReceiveEnd(bool isSuccess, Stream fileIOStream)
            {
                string name = ((FileStream)fileIOStream).Name;
                fileIOStream.Close();
                if (!isSuccess)
                {
                    File.Delete(name);
                }
            }
        }

        /// <summary>
        /// Receive thread: each pass takes the next incoming session from the listener and
        /// publishes it in mReceiverContext for CancelRecv. It then runs StartReceive with a fresh
        /// adapter and reports the code through NotifyStatus. An exception or a null context ends
        /// the thread, as does the listener being stopped or nulled by UnRegisterRecvListener.
        /// </summary>
        private void receiveFile()
        {
            Trace.WriteLine("BluetoothFileTransfer receiveFile Thread IN");
            while (mObexListener != null && mObexListener.IsListening)
            {
                HwObexReceiverContext obxReceiveContext = null;
                try
                {
                    obxReceiveContext = mObexListener.GetHwContext();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("BluetoothFileTransfer receiveFile " + e.Message);
                    break;
                }

                if (obxReceiveContext == null)
                {
                    break;
                }

                mReceiverContext = obxReceiveContext;

                Trace.WriteLine("BluetoothFileTransfer StartReceive begin");
                int ret = mReceiverContext.StartReceive(new BluetoothObexReceiveListenerImp(mReceiveListener));
                Trace.WriteLine("BluetoothFileTransfer StartReceive end with output = " + ret);
                mReceiveListener.NotifyStatus(ret);
            }
            Trace.WriteLine("BluetoothFileTransfer receiveFile Thread OUT");
        }
    }
}
