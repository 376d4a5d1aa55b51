using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Generics.Utils
{
    /// <summary>
    /// Screens and the mouse in physical pixels, and their conversion to the WPF window's
    /// device-independent points (1/96 inch) at the display's DPI.
    /// </summary>
    public static class ScreenUtil
    {
        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        public static System.Drawing.Point MousePositionPixels => Control.MousePosition;

        /// <summary>
        /// The primary screen without the task bar.
        /// </summary>
        public static Rectangle WorkingAreaPixels => Screen.PrimaryScreen.WorkingArea;

        public static double HorizontalPixelsToPoints(int pixels) => pixels * 96.0 / GetDpi().Width;

        public static double VerticalPixelsToPoints(int pixels) => pixels * 96.0 / GetDpi().Height;

        public static Screen FindCurrentScreen(System.Drawing.Point pixels) => Screen.FromPoint(pixels);

        /// <summary>
        /// The size in pixels of the largest part of the window (left, top, width, height in
        /// points, as the window stores them) that lies on a single screen; empty when the window
        /// is on none, e.g. after its monitor was removed.
        /// </summary>
        public static Size CalculateMostOverlappingScreenRegion(int left, int top, int width, int height)
        {
            SizeF dpi = GetDpi();
            var window = new Rectangle((int)(left * dpi.Width / 96), (int)(top * dpi.Height / 96),
                (int)(width * dpi.Width / 96), (int)(height * dpi.Height / 96));

            Size largest = Size.Empty;
            foreach (Screen screen in Screen.AllScreens)
            {
                Rectangle overlap = Rectangle.Intersect(screen.Bounds, window);
                if (overlap.Width * overlap.Height > largest.Width * largest.Height)
                {
                    largest = overlap.Size;
                }
            }

            return largest;
        }

        /// <summary>
        /// A maximized window without system caption covers its whole screen, task bar included;
        /// this fits it to the working area of the screen it is on.
        /// </summary>
        public static void FixMaximizedWindowLocation(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }

            Rectangle area = Screen.FromHandle(handle).WorkingArea;
            MoveWindow(handle, area.Left, area.Top, area.Width, area.Height, true);
        }

        private static SizeF GetDpi()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return new SizeF(graphics.DpiX, graphics.DpiY);
            }
        }
    }
}
