using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace BRILERO.CYREVOGraphics
{
    /// <summary>
    /// The Sobel operator is used in image processing, particularly within edge detection 
    /// algorithms. Technically, it is a discrete differentiation operator, computing an 
    /// approximation of the gradient of the image intensity function.
    /// </summary>
    public class SobelFilter
    {
        // Pixelcolors for algorithm
        private Bitmap b;

        /// <summary>
        /// Key color and margin are used only by IsKeyColor; Apply and Gray ignore them.
        /// </summary>
        private readonly Color _keyColor;
        private readonly byte _margin;
        public Rectangle _imageRectangle;
        private bool _isMonoChrome;

        /// <summary>
        /// Initializes a new instance of the <see cref="SobelFilter"/> class.
        /// </summary>
        /// <param name="imageRectangle">A rectangle covering the image.</param>
        /// <param name="keyColor">Color of the key.</param>
        /// <param name="margin">The margin.</param>
        public SobelFilter(Rectangle imageRectangle, Color keyColor, byte margin, bool isMonoChrome)
        {
            _imageRectangle = imageRectangle;
            _keyColor = keyColor;
            _margin = margin;
            _isMonoChrome = isMonoChrome;
        }

        /// <summary>
        /// Applies the Sobel filter to the specified bitmap.
        /// </summary>
        /// <param name="im">The Image to appyl the filter to.</param>
        /// <returns>Returns an image with the SObel filter applied.</returns>
        public Image Apply(Image im)
        {
            //----Sobelfilter-----   
            int[,] gx = { { -1, 0, 1 }, { -2, 0, 2 }, { -1, 0, 1 } };
            // Sobel kernels: gx measures horizontal change, gy vertical change, indexed [row,
            // column].
            int[,] gy = { { 1, 2, 1 }, { 0, 0, 0 }, { -1, -2, -1 } };
            // Convert Image to Bitmap
            b = (Bitmap)im;

            // Output is a copy, so the one-pixel border keeps the source colors while inner pixels
            // become black or white.
            Bitmap temp = new Bitmap(im);

            // Edge pixels are skipped because the 3x3 window would read outside the bitmap.
            for (int j = 1; j < b.Height - 1; j++)
            {
                for (int i = 1; i < b.Width - 1; i++)
                {
                    float X = 0.0f;
                    float Y = 0.0f;
                    for (int filter_y = -1; filter_y < 2; filter_y++)
                    {
                        for (int filter_x = -1; filter_x < 2; filter_x++)
                        {
                            // Calculate sum of the two convolutions
                            Color hh = b.GetPixel(i + filter_x, j + filter_y);
                            // Intensity is the plain average of R, G and B in integer division,
                            // range 0 to 255.
                            float c = (hh.B + b.GetPixel(i + filter_x, j + filter_y).R + b.GetPixel(i + filter_x, j + filter_y).G) / 3;
                            X = X + gx[filter_y + 1, filter_x + 1] * c;
                            Y = Y + gy[filter_y + 1, filter_x + 1] * c;
                        }
                    }
                    // Squared magnitude against 16384 avoids a square root: gradient above 128
                    // becomes white.
                    if (X * X + Y * Y > 16384)   // This is a threshold
                    {
                        temp.SetPixel(i, j, Color.White);
                    }
                    else
                    {
                        temp.SetPixel(i, j, Color.Black);
                    }
                }
            }

            // Convert Bitmap to Image
            return temp;
        }

        /// <summary>
        /// Covenrts an image to grayscale image.
        /// </summary>
        /// <param name="Im">The image to convert.</param>
        /// <returns>The grayscale image.</returns>
        public Image Gray(Image Im)
        {// Convert Image to Bitmap
            Bitmap b = (Bitmap)Im;
            // Only the area of _imageRectangle is copied; it must lie inside the source or Clone
            // throws.
            Bitmap Image1 = b.Clone(_imageRectangle, b.PixelFormat);
            for (int i = 0; i < Image1.Height; i++)
            {
                for (int j = 0; j < Image1.Width; j++)
                {
                    Color cc = Image1.GetPixel(j, i);
                    // Alpha is dropped: every output pixel is opaque with R = G = B = channel
                    // average.
                    Image1.SetPixel(j, i, Color.FromArgb((cc.R + cc.G + cc.B) / 3,
                        (cc.R + cc.G + cc.B) / 3, (cc.R + cc.G + cc.B) / 3));
                }
            }

            return Image1;
        }



        /// <summary>
        /// Determines whether [is key color] [the specified pixel].
        /// </summary>
        /// <param name="pixel">The pixel.</param>
        /// <returns>
        ///   <c>true</c> if [is key color] [the specified pixel]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsKeyColor(Color pixel)
        {
            if (_isMonoChrome)
            {
                // In monochrome mode only gray pixels count, compared on the red channel alone.
                return (pixel.R == pixel.G && pixel.R == pixel.B && IsInRange(pixel.R, _keyColor.R));
            }
            if (!IsInRange(pixel.R, _keyColor.R) || !IsInRange(pixel.G, _keyColor.G) ||
                !IsInRange(pixel.B, _keyColor.B))
            {
                return false;
            }
            return true;
        }




        /// <summary>
        /// Determines whether [is in range] [the specified val].
        /// </summary>
        /// <param name="val">The val.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        ///   <c>true</c> if [is in range] [the specified val]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsInRange(byte val, byte key)
        {
            // Byte arithmetic wraps, e.g. key 3 and margin 10 give min 249; the checks below clamp
            // that to 0 and 255.
            var min = (byte)(key - _margin);
            var max = (byte)(key + _margin);

            if (min > key)
            {
                min = 0;
            }

            if (max < key)
            {
                max = 255;
            }

            if ((val >= min && val <= max))
            {
                return true;
            }

            return false;
        }
    }
}
