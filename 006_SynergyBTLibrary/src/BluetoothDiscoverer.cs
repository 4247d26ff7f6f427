/*
 * Finds nearby phones and computers through the primary Bluetooth radio and reports each new one
 * to a listener. It also pairs and unpairs devices and changes the radio's name and discoverable
 * mode. StartDiscovery clears the found-device list, arms a timeout timer and starts an
 * asynchronous inquiry. Each completed inquiry starts another after a short pause, so scanning
 * repeats until StopDiscovery or the timer clears mIsDiscovering. Progress events pass through
 * FilterDevices and MapBluetoothDeviceInfo2Summary, and only summaries not already in mBTDevices
 * reach OnDeviceFound; discovery state is guarded by the instance lock, while Pair and UnPair
 * serialize on the BluetoothRegedit instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Timers;
using System.Diagnostics;
using System.Threading;

using InTheHand.Net;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;

namespace SynergyBTLibrary
{
    /// <summary>
    /// Callback surface for scans: OnDeviceFound receives each newly seen summary, and
    /// OnStatusChange receives STATUS_SEARCH with a timeout or failure reason.
    /// </summary>
    public interface IBluetoothDiscoveryListener
    {
        void OnDeviceFound(BluetoothDeviceSummary deviceSummary);
        void OnDeviceDisappeared(BluetoothDeviceSummary deviceSummary);
        void OnStatusChange(int status, int reason);
    }

    public class BluetoothDiscoverer
    {
        /// <summary>
        /// Both are replaced on every DoDiscovery call, including each automatic restart from
        /// DiscoverCompleted.
        /// </summary>
        private BluetoothClient mClient = null;
        private BluetoothComponent mComponent = null;
        private IBluetoothDiscoveryListener mListener = null;
        /// <summary>
        /// Summaries already reported in the current scan. Contains uses the struct's
        /// field-by-field equality, so the same address with a different name counts as a new
        /// device and is reported again.
        /// </summary>
        private List<BluetoothDeviceSummary> mBTDevices = new List<BluetoothDeviceSummary>();
        /// <summary>
        /// True from StartDiscovery until StopDiscovery or the timeout; both event handlers return
        /// at once while it is false.
        /// </summary>
        private bool mIsDiscovering = false;
        private BluetoothRegedit mBluetoothRegedit = new BluetoothRegedit();
        private const string TAG = "BTDiscoverer";
        private System.Timers.Timer mTimer = null;
        /// <summary>
        /// Default scan length in seconds: 240 becomes a 240000 ms timer interval in
        /// StartDiscovery.
        /// </summary>
        private const uint TIMEOUT_DEFAULT_SEC = 240;
        /// <summary>
        /// Number of attempts, 500 ms apart, that EnableDiscoverable makes to obtain the radio.
        /// </summary>
        private const int MAX_REG_TRY_TIME = 10;
        /// <summary>
        /// Minor device value under the Computer major class that MapBluetoothDeviceInfo2Summary
        /// reports as PHONE instead of COMPUTER.
        /// </summary>
        private const int MOBILE_PDA_DEVICE_CLASS = 284;

        public BluetoothDiscoverer()
        {
        }

        /// <summary>
        /// Returns the primary radio, or null when the lookup throws; each radio operation here
        /// calls it afresh instead of keeping a radio.
        /// </summary>
        private BluetoothRadio initRadio()
        {
            BluetoothRadio result = null;

            try
            {
                result = BluetoothRadio.PrimaryRadio;
            }
            catch (Exception e)
            {
                Trace.TraceError("BTDiscoverer initRadio " + e.Message);
                result = null;
            }

            return result;
        }

        public int StartDiscovery(IBluetoothDiscoveryListener listener, int nScanType)
        {
            return StartDiscovery(listener, nScanType, TIMEOUT_DEFAULT_SEC);
        }

        /// <summary>
        /// Restarts scanning from scratch: any earlier timer is stopped and disposed before the new
        /// one is armed, so only the latest timeout can fire. The return value covers only starting
        /// the first inquiry; later failures and the timeout reach the listener through
        /// OnStatusChange.
        /// </summary>
        public int StartDiscovery(IBluetoothDiscoveryListener listener, int nScanType, uint secondsTimeout)
        {
            lock(this)
            {
                Trace.WriteLine("BTDiscoverer StartDiscovery IN");
                int errorType = (int)ScanErrMsg.NOR_SEARCH_SUCCESS;

                mListener = listener;
                mBTDevices.Clear();

                if (mTimer != null)
                {
                    mTimer.Stop();
                    mTimer.Dispose();
                }
                mTimer = new System.Timers.Timer();
                mTimer.Enabled = true;
                mTimer.Interval = secondsTimeout * 1000;
                // Runs on a timer thread without taking the lock. Clearing the flag turns the next
                // progress or completion event into a no-op, and stopping the timer keeps it from
                // firing again.
                mTimer.Elapsed += delegate
                {
                    mIsDiscovering = false;
                    mListener.OnStatusChange((int)ConstantValue.STATUS_SEARCH, (int)ScanErrMsg.ERR_SEARCH_TIMEOUT);
                    mTimer.Stop();
                };
                mTimer.Start();

                // Must already be true when the inquiry's events are handled, otherwise both
                // handlers return without doing anything.
                mIsDiscovering = true;
                errorType = DoDiscovery();
                Trace.WriteLine("BTDiscoverer StartDiscovery OUT with result = " + errorType);
                return errorType;
            }
        }

        /// <summary>
        /// Creates a fresh client and component, subscribes both handlers and starts an
        /// asynchronous inquiry for up to 255 devices. Any exception is traced and mapped to
        /// StatusRetMsg.ERR_OTHER; otherwise NOR_SEARCH_SUCCESS is returned at once, before any
        /// device is found.
        /// </summary>
        private int DoDiscovery()
        {
            try
            {
                mClient = new BluetoothClient();
                mComponent = new BluetoothComponent(mClient);

                if (mClient == null || mComponent == null)
                {
                    throw new Exception("Bluetooth device exception.");
                }

                mComponent.DiscoverDevicesProgress += new EventHandler<DiscoverDevicesEventArgs>(this.DiscoverProgress);
                mComponent.DiscoverDevicesComplete += new EventHandler<DiscoverDevicesEventArgs>(this.DiscoverCompleted);
                mComponent.DiscoverDevicesAsync(byte.MaxValue, true, true, true, true, null);
            }
            catch (Exception e)
            {
                Trace.TraceError("BTDiscoverer DoDiscovery Exception " + e.Message);
                Trace.Write(e);
                return (int)StatusRetMsg.ERR_OTHER;
            }

            return (int)ScanErrMsg.NOR_SEARCH_SUCCESS;
        }

        /// <summary>
        /// Only clears the flag and stops the timer. An inquiry already running still completes,
        /// but its handlers then return without reporting or restarting.
        /// </summary>
        public int StopDiscovery()
        {
            lock(this)
            {
                Trace.WriteLine("BTDiscoverer StopDiscovery IN");
                mIsDiscovering = false;

                if (mTimer != null)
                {
                    mTimer.Stop();
                }

                Trace.WriteLine("BTDiscoverer StopDiscovery OUT");
                return (int)ScanErrMsg.NOR_SEARCH_SUCCESS;
            }
        }

        /// <summary>
        /// Handles each progress event while holding the instance lock, so OnDeviceFound runs under
        /// that lock and a concurrent StartDiscovery or StopDiscovery waits for it.
        /// </summary>
        public void DiscoverProgress(Object sender, DiscoverDevicesEventArgs e)
        {
            lock(this)
            {
                if (!mIsDiscovering)
                {
                    return;
                }
                List<BluetoothDeviceInfo> matchDevices = FilterDevices(e.Devices);
                foreach (BluetoothDeviceSummary devSummary in MapBluetoothDeviceInfo2Summary(matchDevices))
                {
                    if (!mBTDevices.Contains(devSummary))
                    {
                        mBTDevices.Add(devSummary);
                        mListener.OnDeviceFound(devSummary);
                    }
                }
            }
        }

        /// <summary>
        /// Chains inquiries: while still discovering, it pauses 300 ms under the lock and starts a
        /// new DoDiscovery. Only a failure to start that inquiry is reported, as ERR_SEARCH_FAIL.
        /// </summary>
        public void DiscoverCompleted(Object sender, DiscoverDevicesEventArgs e)
        {
            lock (this)
            {
                if (!mIsDiscovering)
                {
                    return;
                }
                Thread.Sleep(300);
                if (DoDiscovery() != (int)ScanErrMsg.NOR_SEARCH_SUCCESS)
                {
                    mListener.OnStatusChange((int)ConstantValue.STATUS_SEARCH, (int)ScanErrMsg.ERR_SEARCH_FAIL);
                }
            }

        }

        /// <summary>
        /// True when the reported name is just the device's own address in colon form, compared
        /// ignoring case; a null or empty name gives false.
        /// </summary>
        private bool IsDeviceNameAsMac(BluetoothDeviceInfo d)
        {
            if (!string.IsNullOrEmpty(d.DeviceName) && d.DeviceName.ToLower() == d.DeviceAddress.ToString("C").ToLower())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops devices whose name is only their address, then keeps those whose major class is
        /// Computer or Phone. A device with an empty name passes if its class matches.
        /// </summary>
        private List<BluetoothDeviceInfo> FilterDevices(BluetoothDeviceInfo[] allDevices)
        {             
            List<BluetoothDeviceInfo> matchDevices = new List<BluetoothDeviceInfo>();
            foreach (BluetoothDeviceInfo currDevice in allDevices)
            {
                if (IsDeviceNameAsMac(currDevice))
                {
                    continue;
                }
                if (currDevice.ClassOfDevice.MajorDevice == DeviceClass.Computer ||
                    currDevice.ClassOfDevice.MajorDevice == DeviceClass.Phone)
                {
                    matchDevices.Add(currDevice);
                }
            }
            return matchDevices; 
        }

        /// <summary>
        /// Builds one summary per info with name, 64-bit address and type; IsAuthenticated is left
        /// false. Computer maps to COMPUTER, Phone maps to PHONE, and any other class maps to
        /// UNKNOWN.
        /// </summary>
        public List<BluetoothDeviceSummary> MapBluetoothDeviceInfo2Summary(List<BluetoothDeviceInfo> listDeviceInfos)
        {
            List<BluetoothDeviceSummary> listDevices = new List<BluetoothDeviceSummary>();

            foreach (BluetoothDeviceInfo deviceInfo in listDeviceInfos)
            {
                BluetoothDeviceSummary tempDevice = default(BluetoothDeviceSummary);
                tempDevice.strDevName = deviceInfo.DeviceName;
                tempDevice.ulmacAddress = deviceInfo.DeviceAddress.ToUInt64();
                switch (deviceInfo.ClassOfDevice.MajorDevice)
                {
                    case DeviceClass.Computer:
                        tempDevice.devType = DeviceTppe.COMPUTER;

                        // A Computer-class device whose minor value equals MOBILE_PDA_DEVICE_CLASS
                        // is reported as a phone.
                        if ((int)deviceInfo.ClassOfDevice.Device == MOBILE_PDA_DEVICE_CLASS)
                        {
                            tempDevice.devType = DeviceTppe.PHONE;
                        }

                        break;
                    case DeviceClass.Phone:
                        tempDevice.devType = DeviceTppe.PHONE;
                        break;
                    default:
                        tempDevice.devType = DeviceTppe.UNKNOWN;
                        break;
                }
                listDevices.Add(tempDevice);
            }

            return listDevices;
        }

        /// <summary>
        /// The getter returns null when there is no radio; the setter silently does nothing in that
        /// case.
        /// </summary>
        public string RadioName
        {
            get {
                BluetoothRadio radio = initRadio();

                if (radio == null)
                {
                    return null;
                }

                return radio.Name; 
            }
            set {
                Trace.WriteLine("BTDiscoverer RadioName SET NAME IN " + value);
                BluetoothRadio radio = initRadio();
                if (radio != null)
                {
                    radio.Name = value;
                }
                Trace.WriteLine("BTDiscoverer RadioName SET NAME OUT");
            }
        }

        /// <summary>
        /// Waits for the radio with ten attempts, each failure followed by a 500 ms sleep, so with
        /// no radio the call returns ERR_OTHER after about 5 s. Otherwise it switches the radio to
        /// discoverable and returns SET_BT_SUCCESS.
        /// </summary>
        public int EnableDiscoverable()
        {
            Trace.WriteLine("BTDiscoverer EnableDiscoverable IN ");
            int result = (int)SetBTModeMsg.SET_BT_SUCCESS;

            BluetoothRadio radio = null;
            int tryTime = MAX_REG_TRY_TIME;
            while (tryTime-- > 0)
            {
                radio = initRadio();
                if (radio != null)
                {
                    break;
                }
                else
                {
                    Thread.Sleep(500);
                }
            }
            if (radio != null)
            {
                radio.Mode = RadioMode.Discoverable;
                result = (int)SetBTModeMsg.SET_BT_SUCCESS;
            }
            else
            {
                result = (int)StatusRetMsg.ERR_OTHER;
            }

            Trace.WriteLine("BTDiscoverer EnableDiscoverable OUT with " + result);
            return result;
        }

        /// <summary>
        /// Makes a single attempt, unlike EnableDiscoverable, and sets the radio back to
        /// connectable-only mode.
        /// </summary>
        public int DisableDiscoverable()
        {
            Trace.WriteLine("BTDiscoverer DisableDiscoverable IN ");
            int result = (int)SetBTModeMsg.SET_BT_SUCCESS;

            BluetoothRadio radio = initRadio();
            if (radio != null)
            {
                radio.Mode = RadioMode.Connectable;
                result = (int)SetBTModeMsg.SET_BT_SUCCESS;
            }
            else
            {
                result = (int)StatusRetMsg.ERR_OTHER;
            }

            Trace.WriteLine("BTDiscoverer DisableDiscoverable OUT with " + result);
            return result;
        }

        /// <summary>
        /// RevokePairPin runs before the lock and waits for any pairing currently holding the
        /// BluetoothRegedit lock. The lock then keeps Pair and UnPair on this discoverer from
        /// overlapping.
        /// </summary>
        public int Pair(BluetoothDeviceSummary deviceSummary)
        {
            mBluetoothRegedit.RevokePairPin();
            lock (mBluetoothRegedit)
            {
                Trace.WriteLine("BTDiscoverer Pair IN ");
                int result = DoPair(deviceSummary);
                Trace.WriteLine("BTDiscoverer Pair OUT with" + result);
                return result;
            }
        }

        /// <summary>
        /// Installs an authentication handler for this address that confirms every request, then
        /// asks Windows to pair with a null PIN. The handler is removed in finally even when
        /// PairRequest throws, and the exception still propagates to Pair.
        /// </summary>
        private int DoPair(BluetoothDeviceSummary deviceSummary)
        {
            try
            {
                BluetoothAddress addr = new BluetoothAddress(deviceSummary.ulmacAddress);
                mBluetoothRegedit.AllowPairPin(addr);
                Boolean isSuccess = BluetoothSecurity.PairRequest(addr, null);
                return isSuccess ? (int)PairBTMsg.PAIR_BT_SUCCESS : (int)StatusRetMsg.ERR_OTHER;
            }
            finally
            {
                mBluetoothRegedit.DisposePairPin();
            }
        }

        /// <summary>
        /// RemoveDevice success maps to PAIR_BT_SUCCESS and failure to ERR_OTHER. The 2.5 s wait
        /// happens only on success and while the lock is still held.
        /// </summary>
        public int UnPair(BluetoothDeviceSummary deviceSummary)
        {
            mBluetoothRegedit.RevokePairPin();

            lock(mBluetoothRegedit)
            {
                Trace.WriteLine("BTDiscoverer UnPair IN ");
                int retCode = BluetoothSecurity.RemoveDevice(new BluetoothAddress(deviceSummary.ulmacAddress)) ? (int)PairBTMsg.PAIR_BT_SUCCESS : (int)StatusRetMsg.ERR_OTHER;

                if (retCode == (int)PairBTMsg.PAIR_BT_SUCCESS)
                {
                    //after unpair the first pair when the first pair handle shake no response
                    Thread.Sleep(2500);
                }
                Trace.WriteLine("BTDiscoverer UnPair OUT with" + retCode);
                return retCode;
            }
        }
    }
}
