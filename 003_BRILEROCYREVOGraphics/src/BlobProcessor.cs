/*
 * Finds connected blobs in a bitmap with the AForge blob counter and returns the bounding
 * rectangle of each blob found.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using AForge.Imaging;

namespace BRILERO.CYREVOGraphics
{
    public class BlobProcessor
    {
        public static Rectangle[] GetImageRectangles(Bitmap bitmap)
        {
            var blobCounter = new BlobCounter();
            blobCounter.ProcessImage(bitmap);
            var contentBoundsList = blobCounter.GetObjectsRectangles();
            return contentBoundsList;
        }
    }
}
