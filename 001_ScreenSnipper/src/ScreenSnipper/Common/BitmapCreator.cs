using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace ScreenSnipper.Common
{
    /// <summary>
    /// Holds the screenshot the overlay shows and crops. It is taken on first use, which is
    /// GetResolution in the MainWindow constructor, so before the overlay is shown; in touch mode
    /// the picture the host passed (App.tempPicPath) is used when it exists.
    /// </summary>
    public static class BitmapCreator
    {
        private const int DESKTOPVERTRES = 117, DESKTOPHORZRES = 118;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private static Bitmap screen;
        private static ImageSource screenSource;

        static BitmapCreator()
        {
            if (App.tempPicPath != "" && File.Exists(App.tempPicPath))
            {
                // Copied so the file is not locked and can be deleted at exit.
                using (Bitmap pic = new Bitmap(App.tempPicPath))
                {
                    screen = new Bitmap(pic);
                }
            }
            else
            {
                TakeScreenShot();
            }
        }

        //主屏幕物理像素分辨率
        public static void GetResolution(ref int width, ref int height)
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            width = GetDeviceCaps(hdc, DESKTOPHORZRES);
            height = GetDeviceCaps(hdc, DESKTOPVERTRES);
            ReleaseDC(IntPtr.Zero, hdc);
        }

        /// <summary>
        /// The held screenshot; refresh takes a new one of the screen first.
        /// </summary>
        public static ImageSource GetFullScreenImage(bool refresh)
        {
            if (refresh)
            {
                TakeScreenShot();
            }
            if (screenSource == null)
            {
                IntPtr hBitmap = screen.GetHbitmap();
                screenSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
            }
            return screenSource;
        }

        /// <summary>
        /// Saves the rectangle (screenshot pixels, clipped to the screenshot) to the path.
        /// </summary>
        public static void SaveBitmapImageIntoFile(string path, int x, int y, int width, int height)
        {
            Rectangle rect = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(0, 0, screen.Width, screen.Height));
            using (Bitmap part = screen.Clone(rect, screen.PixelFormat))
            {
                Save(part, path);
            }
        }

        /// <summary>
        /// Draws the screenshot inside the polygon (given relative to the box) onto a
        /// transparent picture of the box and saves it.
        /// </summary>
        internal static void SavePolygon(System.Drawing.Point[] polygon, Rectangle box, string path)
        {
            using (Bitmap part = new Bitmap(box.Width, box.Height, PixelFormat.Format32bppArgb))
            using (Graphics g = Graphics.FromImage(part))
            using (System.Drawing.Drawing2D.GraphicsPath clip = new System.Drawing.Drawing2D.GraphicsPath())
            {
                clip.AddPolygon(polygon);
                g.SetClip(clip);
                g.DrawImage(screen, new Rectangle(0, 0, box.Width, box.Height), box, GraphicsUnit.Pixel);
                Save(part, path);
            }
        }

        private static void TakeScreenShot()
        {
            int width = 0, height = 0;
            GetResolution(ref width, ref height);
            Bitmap shot = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(shot))
            {
                g.CopyFromScreen(0, 0, 0, 0, new System.Drawing.Size(width, height));
            }
            screen?.Dispose();
            screen = shot;
            screenSource = null;
        }

        //按扩展名选择格式，默认 BMP
        private static void Save(Bitmap bmp, string path)
        {
            string ext = Path.GetExtension(path).ToLower();
            ImageFormat format = ext == ".png" ? ImageFormat.Png : (ext == ".jpg" || ext == ".jpeg") ? ImageFormat.Jpeg : ImageFormat.Bmp;
            bmp.Save(path, format);
        }
    }
}
