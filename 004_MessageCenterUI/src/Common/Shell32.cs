/*
 * Declares interop for reading file icons from the shell's system image list. SHGetFileInfo with
 * SHGFI_SYSICONINDEX fills SHFILEINFO.iIcon with a system icon index. SHGetImageList returns the
 * IImageList for a size such as SHIL_JUMBO, and its GetIcon turns that index into an icon handle
 * the caller must free with DestroyIcon.
 */
using System;
using System.Runtime.InteropServices;

namespace MessageCenterUI.Common
{
    /// <summary>
    /// Unicode layout with fixed 260 and 80 character buffers makes the managed size, passed as
    /// cbFileInfo, match the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    [Flags]
    public enum SHGFI : uint
    {
        /// <summary>
        /// With USEFILEATTRIBUTES the path need not exist, because the icon is chosen from its
        /// extension and the given attributes.
        /// </summary>
        SHGFI_USEFILEATTRIBUTES = 0x10,
        SHGFI_SYSICONINDEX = 0x4000
    }

    public enum SHIL
    {
        SHIL_JUMBO = 4
    }

    [Flags]
    public enum ILD
    {
        ILD_TRANSPARENT = 0x1,
        ILD_IMAGE = 0x20
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct IMAGELISTDRAWPARAMS
    {
        public int cbSize;
        public IntPtr himl;
        public int i;
        public IntPtr hdcDst;
        public int x, y, cx, cy, xBitmap, yBitmap, rgbBk, rgbFg, fStyle, dwRop, fState, Frame, crEffect;
    }

    /// <summary>
    /// IImageList, declared in vtable order up to GetIcon (the only method called).
    /// </summary>
    [ComImport, Guid("46EB5926-582E-4017-9FDF-E8998DAA0950"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImageList
    {
        /// <summary>
        /// Members must stay in this order because COM calls them by vtable slot, and PreserveSig
        /// returns each HRESULT instead of throwing.
        /// </summary>
        [PreserveSig] int Add(IntPtr hbmImage, IntPtr hbmMask, ref int pi);
        [PreserveSig] int ReplaceIcon(int i, IntPtr hicon, ref int pi);
        [PreserveSig] int SetOverlayImage(int iImage, int iOverlay);
        [PreserveSig] int Replace(int i, IntPtr hbmImage, IntPtr hbmMask);
        [PreserveSig] int AddMasked(IntPtr hbmImage, int crMask, ref int pi);
        [PreserveSig] int Draw(ref IMAGELISTDRAWPARAMS pimldp);
        [PreserveSig] int Remove(int i);
        [PreserveSig] int GetIcon(int i, int flags, ref IntPtr picon);
    }

    public static class Shell32
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Imported by ordinal rather than by name.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#727")]
        public static extern int SHGetImageList(int iImageList, ref Guid riid, ref IImageList ppv);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }
}
