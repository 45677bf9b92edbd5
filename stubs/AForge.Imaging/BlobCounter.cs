// Stand-in for AForge.Imaging's BlobCounter: finds 8-connected regions of non-black pixels and their bounding rectangles.
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Imaging
{
    /// <summary>
    /// Counts blobs: regions of non-black pixels joined through any of their eight neighbours.
    /// </summary>
    public class BlobCounter
    {
        private readonly List<Rectangle> _rectangles = new List<Rectangle>();

        /// <summary>
        /// Finds the blobs of the image, replacing those of any earlier image.
        /// </summary>
        public void ProcessImage(Bitmap image)
        {
            _rectangles.Clear();
            int width = image.Width;
            int height = image.Height;
            var isObject = new bool[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color color = image.GetPixel(x, y);
                    isObject[x, y] = color.R != 0 || color.G != 0 || color.B != 0;
                }
            }

            var stack = new Stack<Point>();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (!isObject[x, y])
                    {
                        continue;
                    }

                    // Flood fill from this pixel, clearing what it visits and widening the bounds.
                    int left = x, top = y, right = x, bottom = y;
                    isObject[x, y] = false;
                    stack.Push(new Point(x, y));
                    while (stack.Count > 0)
                    {
                        Point p = stack.Pop();
                        left = System.Math.Min(left, p.X);
                        right = System.Math.Max(right, p.X);
                        top = System.Math.Min(top, p.Y);
                        bottom = System.Math.Max(bottom, p.Y);
                        for (int ny = p.Y - 1; ny <= p.Y + 1; ny++)
                        {
                            for (int nx = p.X - 1; nx <= p.X + 1; nx++)
                            {
                                if (nx >= 0 && ny >= 0 && nx < width && ny < height && isObject[nx, ny])
                                {
                                    isObject[nx, ny] = false;
                                    stack.Push(new Point(nx, ny));
                                }
                            }
                        }
                    }

                    _rectangles.Add(new Rectangle(left, top, right - left + 1, bottom - top + 1));
                }
            }
        }

        /// <summary>
        /// Gives the bounding rectangle of each blob found by the last ProcessImage.
        /// </summary>
        public Rectangle[] GetObjectsRectangles()
        {
            return _rectangles.ToArray();
        }
    }
}
