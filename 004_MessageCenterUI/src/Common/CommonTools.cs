using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using MessageCenterUI.Ipc;

namespace MessageCenterUI.Common
{
    /// <summary>
    /// Registry helpers, the replies to the service (one pipe line each, see IPCHelper), and the
    /// chart bitmap.
    /// </summary>
    public static class CommonTools
    {
        #region 注册表
        /// <summary>
        /// Paths are relative to HKCU, so a leading backslash is stripped. value is left unchanged
        /// when the key or value is missing or is not a DWORD; a QWORD reads as long and also gives
        /// false.
        /// </summary>
        public static bool GetCurUserRegistInt(string subKey, string valueName, ref int value)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey.TrimStart('\\')))
            {
                object data = key?.GetValue(valueName);
                if (!(data is int))
                {
                    return false;
                }
                value = (int)data;
                return true;
            }
        }

        public static bool SetCurUserRegistInt(string subKey, string valueName, int value)
        {
            try
            {
                // Creates any missing part of the path. Failures such as denied access are logged
                // and give false.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey.TrimStart('\\')))
                {
                    key.SetValue(valueName, value, RegistryValueKind.DWord);
                    return true;
                }
            }
            catch (Exception e)
            {
                LogTools.LOGGER_ERROR("SetCurUserRegistInt " + valueName + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies a string value as NUL-terminated UTF-16 into buffer; false when missing or too long.
        /// </summary>
        public static bool GetCurUserRegistValue(string subKey, string valueName, byte[] buffer, uint size)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey.TrimStart('\\')))
            {
                string data = key?.GetValue(valueName) as string;
                if (data == null)
                {
                    return false;
                }
                // The NUL is added so the reader gets a terminated string. UTF-16 uses 2 bytes per
                // char, so "abc" needs 8 bytes.
                byte[] bytes = Encoding.Unicode.GetBytes(data + "\0");
                // Both the stated size and the real array length must fit. On failure the buffer
                // is left untouched.
                if (bytes.Length > size || bytes.Length > buffer.Length)
                {
                    return false;
                }
                Array.Copy(bytes, buffer, bytes.Length);
                return true;
            }
        }
        #endregion

        #region 发送给服务
        private static void Reply(string msg, int reply_event, string para, string guid = null)
        {
            // Nothing is sent while the pipe is not connected; IPCHelper.Send logs and drops it.
            IPCHelper.GetInstance().Send(msg, new IpcReply { Guid = guid, Event = reply_event, Para = para });
        }

        public static void SendUIReply(string guid, ConstDefine.REPLY_EVENT reply_event, string para)
        {
            // Only UIReply carries a guid. The other replies leave Guid null.
            Reply("UIReply", (int)reply_event, para, guid);
        }

        public static void SendNewFuncReply(ConstDefine.NEW_FUNC_REPLY_EVENT reply_event, string key)
        {
            Reply("NewFuncReply", (int)reply_event, key);
        }

        public static void SendClipboardReply(ConstDefine.CLIPBOARD_REPLY_EVENT reply_event, string para)
        {
            Reply("ClipboardReply", (int)reply_event, para);
        }

        public static void SendDocReply(ConstDefine.DOC_REPLY_EVENT reply_event, string para)
        {
            Reply("DocReply", (int)reply_event, para);
        }

        public static void SendSyncRequire(ConstDefine.PHONE_REPLY_EVENT reply_event, string para)
        {
            Reply("SyncRequire", (int)reply_event, para);
        }

        public static void SendToolsReply(ConstDefine.TOOLS_REPLY_EVENT reply_event, string para)
        {
            Reply("ToolsReply", (int)reply_event, para);
        }

        public static void SendUICloseTips(string guid)
        {
            // Wrapped so the data is an object with a Value member, as the service expects.
            IPCHelper.GetInstance().Send("UICloseTips", new IpcValue<string> { Value = guid });
        }

        public static void SendUIStatusChange(bool shown)
        {
            IPCHelper.GetInstance().Send("UIStatusChange", new IpcValue<bool> { Value = shown });
        }

        public static void SendUILayoutSync(ConstDefine.UILayoutStatus_IPC status)
        {
            IPCHelper.GetInstance().Send("UILayoutSync", status);
        }

        public static void PostModeIPCMessage(int mode)
        {
            IPCHelper.GetInstance().Send("ModeChange", new IpcValue<int> { Value = mode });
        }

        public static void PostAudioIPCMessage(int device)
        {
            // Per the protocol, -2 asks the service for the current device instead of setting one.
            IPCHelper.GetInstance().Send("AudioDevice", new IpcValue<int> { Value = device });
        }

        public static void DataReport(string code, string value)
        {
            IPCHelper.GetInstance().Send("DataReport", new IpcReport { Code = code, Value = value });
        }
        #endregion

        #region 图表
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Draws the chart (grid every IntervalX/IntervalY when DrawLine, then the values scaled
        /// Min..Max from the left) and returns an HBITMAP the caller frees with DeleteObject.
        /// lastX/lastY get the pixel position of the last value.
        /// </summary>
        public static IntPtr GetPowerChartImage(float[] values, int count, ConstDefine.ChartInfo info, ref int lastX, ref int lastY)
        {
            // Bitmap cannot be created with a zero or negative size. Callers must treat Zero as
            // "no image".
            if (info.Width <= 0 || info.Height <= 0)
            {
                return IntPtr.Zero;
            }
            using (var bitmap = new Bitmap(info.Width, info.Height))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                if (info.DrawLine)
                {
                    using (var grid = new Pen(Color.FromArgb(25, 0, 0, 0)))
                    {
                        // The IntervalX > 0 test sits in the loop condition, so a zero step cannot
                        // loop forever.
                        for (int x = 0; info.IntervalX > 0 && x < info.Width; x += info.IntervalX)
                        {
                            g.DrawLine(grid, x, 0, x, info.Height);
                        }
                        // Counted up from the bottom row, so the bottom line is always drawn.
                        // Height 100 with IntervalY 25 draws rows 99, 74, 49 and 24.
                        for (int y = info.Height - 1; info.IntervalY > 0 && y >= 0; y -= info.IntervalY)
                        {
                            g.DrawLine(grid, 0, y, info.Width, y);
                        }
                    }
                }
                // A line needs at least two points. With fewer, lastX and lastY keep the caller's
                // values. values must hold at least count items.
                if (values != null && count > 1)
                {
                    float range = info.Max - info.Min;
                    var points = new PointF[count];
                    for (int i = 0; i < count; i++)
                    {
                        // A range of zero or less puts every value on the bottom row. Values
                        // outside Min..Max are clamped to the edges.
                        float ratio = range > 0 ? (values[i] - info.Min) / range : 0;
                        ratio = Math.Max(0, Math.Min(1, ratio));
                        // Points are spaced IntervalX apart, like the vertical grid, and any
                        // beyond Width are clipped. Example: Min 0, Max 100, Height 101, value 25
                        // gives ratio 0.25 and y = 100 * 0.75 = 75.
                        points[i] = new PointF(i * info.IntervalX, (info.Height - 1) * (1 - ratio));
                    }
                    using (var area = new GraphicsPath())
                    using (var fill = new SolidBrush(Color.FromArgb(40, 10, 89, 247)))
                    using (var line = new Pen(Color.FromArgb(255, 10, 89, 247), 2))
                    {
                        area.AddLines(points);
                        // Closes the shape down to the bottom edge and back to x = 0, where the
                        // first point sits, so only the area under the curve is filled.
                        area.AddLine(points[count - 1].X, info.Height, 0, info.Height);
                        g.FillPath(fill, area);
                        g.DrawLines(line, points);
                    }
                    lastX = (int)Math.Round(points[count - 1].X);
                    lastY = (int)Math.Round(points[count - 1].Y);
                }
                // GetHbitmap makes a separate GDI bitmap that outlives the disposed Bitmap. The
                // caller owns it and must free it with DeleteObject.
                return bitmap.GetHbitmap(Color.FromArgb(0, 0, 0, 0));
            }
        }
        #endregion

        /// <summary>
        /// Fills the template (each "%d" takes the next number) into out_text as
        /// NUL-terminated UTF-16; false when it does not fit.
        /// </summary>
        public static bool GetMultiVarStrForDotnet(string template, int[] args, int arg_count, string lang, byte[] out_text, int out_size)
        {
            if (template == null)
            {
                return false;
            }
            int next = 0;
            // Placeholders are filled in order. Once args run out, a "%d" stays as written, and
            // other codes such as "%s" are never touched. "%d of %d" with [3] gives "3 of %d".
            string text = Regex.Replace(template, "%d", m => next < arg_count ? args[next++].ToString() : m.Value);
            // The same NUL-terminated UTF-16 layout and size rule as GetCurUserRegistValue.
            byte[] bytes = Encoding.Unicode.GetBytes(text + "\0");
            if (bytes.Length > out_size || bytes.Length > out_text.Length)
            {
                return false;
            }
            Array.Copy(bytes, out_text, bytes.Length);
            return true;
        }
    }
}
