using System.Drawing;

namespace BRILERO.CYREVOGraphics
{
    /// <summary>
    /// Defines a static screenshot library.
    /// </summary>
    public class ScreenShotImage
    {
        /// <summary>
        /// Creates a screenshot.
        /// </summary>
        /// <param name="size">size of image</param>
        /// <param name="screenPt">location on screen to begin scan from.</param>
        /// <returns></returns>
        public static Bitmap WindowScreenShot(Size size, Point screenPt)
        {
            // 32-bit ARGB bitmap sized to the capture area; the caller owns and must dispose it.
            var window = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Graphics gfxWindow = Graphics.FromImage(window);
            // Copies size pixels from screenPt on the desktop to the bitmap origin.
            gfxWindow.CopyFromScreen(screenPt.X, screenPt.Y, 0, 0, size, CopyPixelOperation.SourceCopy);
            gfxWindow.Dispose();

            return window;
        }

        private static int screenNo = 1;

    }
}
