/*
 * Lets pairing and connecting proceed without user prompts. AllowPairPin installs a Windows
 * authentication callback for one address that confirms every request, and DisposePairPin removes
 * it, so callers wrap a single operation between the two. DisableBluetoothNotify and
 * EnableBluetoothNotify write 0 or 1 to AcceptIncomingRequests under the current user's
 * BluetoothAuthenticationAgent key, creating the key if it is absent. The callback fields are
 * guarded by the instance lock, on which RevokePairPin only waits.
 */
using System;
using System.Text;
using Microsoft.Win32;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;
using System.Diagnostics;

namespace SynergyBTLibrary
{
    class BluetoothRegedit
    {
        private const string mBTRegistryPath = "SOFTWARE\\Microsoft\\BluetoothAuthenticationAgent";
        private const string mKeyValueName = "AcceptIncomingRequests"; //0 or 1
        private RegistryKey mRegistryKey = Registry.CurrentUser;
        /// <summary>
        /// Non-null only between AllowPairPin and DisposePairPin; disposing it unregisters the
        /// callback.
        /// </summary>
        private BluetoothWin32Authentication mAuth = null;
        private EventHandler<BluetoothWin32AuthenticationEventArgs> mHandler = null;

        /// <summary>
        /// Reads every field of the request inside try, so a property that throws is traced instead
        /// of aborting the handler. Confirm is set to true afterwards in either case, which accepts
        /// the request.
        /// </summary>
        private void HandleRequests(Object sender, BluetoothWin32AuthenticationEventArgs e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("AttemptNumber:{0}", e.AttemptNumber));
                sb.AppendLine(string.Format("BluetoothAuthenticationMethod:{0}", e.AuthenticationMethod));
                sb.AppendLine(string.Format("BluetoothAuthenticationRequirementss:{0}", e.AuthenticationRequirements));
                sb.AppendLine(string.Format("CallbackWithResults:{0}", e.CallbackWithResult));
                sb.AppendLine(string.Format("CannotSendAnotherResponse:{0}", e.CannotSendAnotherResponse));
                sb.AppendLine(string.Format("Confirms:{0}", e.Confirm));
                sb.AppendLine(string.Format("BluetoothDeviceInfo:{0}", e.Device.DeviceName));
                sb.AppendLine(string.Format("BluetoothIoCapability:{0}", e.IoCapability));
                sb.AppendLine(string.Format("JustWorksNumericComparison:{0}", e.JustWorksNumericComparison));
                sb.AppendLine(string.Format("NumberOrPasskey:{0}", e.NumberOrPasskey));
                sb.AppendLine(string.Format("NumberOrPasskeyAsString:{0}", e.NumberOrPasskeyAsString));
                sb.AppendLine(string.Format("Pin:{0}", e.Pin));
                sb.AppendLine(string.Format("PreviousNativeErrorCode:{0}", e.PreviousNativeErrorCode));
                sb.AppendLine(string.Format("PreviousNativeErrorCodeAsUnsigned:{0}", e.PreviousNativeErrorCodeAsUnsigned));
                sb.AppendLine(string.Format("ResponseNumberOrPasskey:{0}", e.ResponseNumberOrPasskey));

            }
            catch(Exception ex)
            {
                Trace.TraceError("ControlChannel:HandleRequests" + ex.ToString());
            }

            e.Confirm = true;
        }

        /// <summary>
        /// Does nothing more while a registration exists: a second call, even for another address,
        /// keeps the first registration until DisposePairPin.
        /// </summary>
        public void AllowPairPin(BluetoothAddress address)
        {
            lock(this)
            {
                if (mHandler == null)
                {
                    mHandler = HandleRequests;
                }
                if (mAuth == null)
                {
                    mAuth = new BluetoothWin32Authentication(mHandler, address);
                }
            }
        }

        /// <summary>
        /// Disposes and clears the registration and handler; calling it with nothing registered
        /// changes nothing.
        /// </summary>
        public void DisposePairPin()
        {
            lock (this)
            {
                if (mAuth != null)
                {
                    mAuth.Dispose();
                    mAuth = null;
                }

                if (mHandler != null)
                {
                    mHandler = null;
                }
            }
        }

        /// <summary>
        /// Takes and releases the instance lock. It therefore returns only once no other thread is
        /// inside AllowPairPin or DisposePairPin, or inside a caller's lock on this object such as
        /// Pair or UnPair.
        /// </summary>
        public void RevokePairPin()
        {
            lock (this)
            {
            }
        }

        /// <summary>
        /// The string "0" is stored as a DWord. Failures are traced and swallowed, so callers
        /// cannot tell whether the value was written.
        /// </summary>
        public void DisableBluetoothNotify()
        {
            try
            {
                RegistryKey btRk = mRegistryKey.OpenSubKey(mBTRegistryPath, true);
                if (btRk == null)
                {
                    btRk = Registry.CurrentUser.CreateSubKey(mBTRegistryPath);
                }
                btRk.SetValue(mKeyValueName, "0", RegistryValueKind.DWord);
                btRk.Close();
            }
            catch (Exception e)
            {
                Trace.TraceError("DisableBluetoothNotify BluetoothRegedit error:" + e.Message);
            }
        }

        public void EnableBluetoothNotify()
        {
            try
            {
                RegistryKey btRk = mRegistryKey.OpenSubKey(mBTRegistryPath, true);
                if (btRk == null)
                {
                    btRk = Registry.CurrentUser.CreateSubKey(mBTRegistryPath);
                }
                btRk.SetValue(mKeyValueName, "1", RegistryValueKind.DWord);
                btRk.Close();
            }
            catch (Exception e)
            {
                Trace.TraceError("EnableBluetoothNotify error:" + e.Message);
            }
        }
    }
}
