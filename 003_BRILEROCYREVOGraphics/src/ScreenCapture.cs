// Screen capture of a window's area, as EndOfVideoMonitor calls it; hands on to ScreenShotImage.
using System;
using System.Drawing;

namespace BRILERO.CYREVOGraphics
{
    /// <summary>
    /// Captures an area of the screen.
    /// </summary>
    public class ScreenCapture
    {
        /// <summary>
        /// Captures size pixels of the screen from point; the window handle is not used.
        /// </summary>
        public Bitmap CaptureWindowRect(IntPtr hwnd, Size size, Point point)
        {
            return ScreenShotImage.WindowScreenShot(size, point);
        }
    }
}
