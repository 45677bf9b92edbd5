/*
 * Compares two same-sized bitmaps and groups their differing pixels into boxes. ProcessDifference
 * first fills a map of changed pixels. It then starts a box at each changed pixel not already
 * inside one, measures it downward with scan_down, and widens it with scan_left and then
 * scan_right, which can also deepen it. Runs of fewer than BORDER unchanged lines are bridged.
 * Boxes are kept as CornerInfo entries in ci, and BestCandidate picks the largest.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BRILERO.CYREVOGraphics
{
    /// <summary>
    /// One box found by ProcessDifference: inclusive corners (X1, Y1) to (X2, Y2), its pixel area
    /// in Size, and whether that area is at most 40 by 40.
    /// </summary>
    public class CornerInfo
    {
        public CornerInfo(bool isToSmall, int x1, int y1, int x2, int y2, int size)
        {
            IsToSmall = isToSmall;
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            Size = size;
        }

        public bool IsToSmall { get; private set; }
        public int X1 { get; private set; }
        public int Y1 { get; private set; }
        public int X2 { get; private set; }
        public int Y2 { get; private set; }
        public int Size { get; private set; }

        public Rectangle Rectangle
        {
            // Width is X2 - X1, one less than the inclusive span counted in Size; columns 10 to 19
            // give width 9, while Size counts 10 columns.
            get { return new Rectangle(X1, Y1, X2 - X1, Y2 - Y1); }
        }
    }

    public class RecordRectangle
    {
        /// <summary>
        /// Number of consecutive unchanged rows or columns that ends a scan; up to BORDER - 1
        /// unchanged lines inside a region are bridged into one box.
        /// </summary>
        public const int BORDER = 5;

        private Bitmap bitmap1;
        private Bitmap bitmap2;

        private bool xcor;
        private bool ycor;

        /// <summary>
        /// Per-pixel flag, indexed [x, y], set by ProcessDifference where the two bitmaps differ;
        /// the scans read only this map.
        /// </summary>
        private bool[,] map;

        /// <summary>
        /// Boxes found so far; never cleared, so a second ProcessDifference call keeps the earlier
        /// boxes and skips pixels inside them.
        /// </summary>
        public List<CornerInfo> ci { get; private set; }

        private int ci_index
        {
            get { return ci.Count; }
        }

        public CornerInfo BestCandidate
        {
            get
            {
                if (ci.Count == 0)
                {
                    return null;
                }

                // Largest Size wins; OrderByDescending is stable, so among equal sizes the box
                // added first is returned.
                return ci.OrderByDescending(c => c.Size).First();
            }
        }

        public RecordRectangle(Bitmap Bitmap1, Bitmap Bitmap2)
        {
            // The map and all scans index both bitmaps with the same coordinates, so mismatched
            // sizes are rejected here.
            if (Bitmap1.Size != Bitmap2.Size)
            {
                throw new Exception("Bitmap have to be the same sive!");
            }

            bitmap1 = Bitmap1;
            bitmap2 = Bitmap2;

            map = new bool[bitmap1.Width, bitmap1.Height];

            ci = new List<CornerInfo>();
        }

        public bool IsDifferent2()
        {
            int width = bitmap1.Width;
            int heigt = bitmap1.Height;
            Color color1, color2;
            int y = heigt / 2;

            for (int i = 0; i < width; i++)
            {
                color1 = bitmap1.GetPixel(i, y);
                color2 = bitmap2.GetPixel(i, y);

                if (color1 != color2)
                {
                    ycor = true;
                }
            }
            if (ycor == true)
            {
                int x = width / 2;
                for (int i = 0; i < heigt; i++)
                {
                    color1 = bitmap1.GetPixel(x, i);
                    color2 = bitmap2.GetPixel(x, i);

                    if (color1 != color2)
                    {
                        xcor = true;
                    }
                }
            }

            return false;
        }

        public bool IsDifferent()
        {
            int width = bitmap1.Width;
            int heigt = bitmap1.Height;
            Color color1, color2;

            for (int i = 0; i < heigt; i++)
            {
                for (int f = 0; f < width; f++)
                {
                    color1 = bitmap1.GetPixel(f, i);
                    color2 = bitmap2.GetPixel(f, i);

                    if (color1 != color2)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void ProcessDifference()
        {
            int width = bitmap1.Width;
            int heigt = bitmap1.Height;
            int b_row_count, b_col_count, x_start, x_end, y_start, y_end;

            b_row_count = 0;

            for (int i = 0; i < heigt; i++)
            {
                for (int f = 0; f < width; f++)
                {
                    map[f, i] = bitmap1.GetPixel(f, i) != bitmap2.GetPixel(f, i);
                }
            }

            for (int y = 0; y < heigt; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // A pixel inside any earlier box is skipped; the ci_index test only saves
                    // walking an empty list.
                    if (ci_index == 0 || !inBox(x, y))
                    {
                        if (map[x, y])
                        {
                            // Order matters: scan_down sets the starting height, scan_left may
                            // grow it through b_row_count, and scan_right starts from that grown
                            // height. The box top stays at y.
                            b_row_count = scan_down(x, y, width, heigt, map);
                            b_col_count = scan_left(x, y, width, heigt, map, ref b_row_count);

                            x_start = x - b_col_count;
                            y_start = y;
                            y_end = y;

                            b_col_count = scan_right(x, y, width, heigt, map, ref b_row_count);

                            x_end = x + b_col_count;
                            y_end += b_row_count - 1;

                            var size = (x_end - x_start + 1) * (y_end - y_start + 1);

                            // Area is inclusive: x 5 to 14 and y 2 to 5 give 10 * 4 = 40; any area
                            // up to 1600 is marked too small.
                            ci.Add(new CornerInfo(size <= 40 * 40, x_start, y_start, x_end, y_end, size));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks left from x. A column counts if it has a change in the current rows or a change
        /// continuing below them, which also deepens the box. Returns how many columns left of x
        /// the box reaches.
        /// </summary>
        private int scan_left(int x, int y, int width, int height, bool[,] map, ref int b_row_count)
        {
            int errors = 0;
            // 1 when the scan reaches column 0, also when x is already 0 and the loop never runs.
            int deltax = 1;
            int xv;
            int res = 0;

            //scan left
            int i;
            for (i = x - 1; i >= 0; i--)
            {
                if (y + b_row_count > height)
                {
                    b_row_count = height - y;
                }

                deltax = 1;
                res = 0;
                //check column
                for (int j = 0; j < b_row_count; j++)
                {
                    res += map[i, y + j] ? 1 : 0;
                }
                //check extras under border

                xv = scan_down(i, y + b_row_count, width, height, map);

                // An empty column only adds to errors; any hit resets the count, so short gaps are
                // bridged.
                if (res != 0 || xv != 0)
                {
                    b_row_count += xv;
                    errors = 0;
                }
                else
                {
                    errors += 1;
                    if (errors >= BORDER)
                    {
                        deltax = 0;
                        break;
                    }
                }
            }

            // Example: x 20, column 19 empty, 18 and 17 changed, 16 to 12 empty: the loop breaks
            // at i 12 with errors 5, giving 20 - 12 - 5 - 0 = 3, so the box starts at column 17.
            return x - i - errors - deltax;
        }

        private bool inBox(int x, int y)
        {
            foreach (CornerInfo corner in ci)
            {
                if (corner.X1 <= x && x <= corner.X2 && corner.Y1 <= y && y <= corner.Y2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts rows from y down to the last changed pixel in column x, bridging fewer than
        /// BORDER unchanged rows; returns 0 when no row is changed before the scan stops.
        /// </summary>
        private int scan_down(int x, int y, int width, int height, bool[,] map)
        {
            int errors = 0;
            // 1 when the scan reaches the last row, also when y is already past it and the loop
            // never runs.
            int deltay = 1;

            //scan down
            int i;
            for (i = y; i < height; i++)
            {
                deltay = 1;
                if (map[x, i])
                {
                    errors = 0;
                }
                else
                {
                    errors += 1;
                    if (errors >= BORDER)
                    {
                        deltay = 0;
                        break;
                    }
                }
            }
            // Example: y 10, rows 10 to 12 changed, 13 to 17 unchanged: the break at i 17 gives 17
            // - 5 - 9 - 0 = 3 rows.
            return i - errors - (y - 1) - deltay;
        }

        /// <summary>
        /// Mirror of scan_left toward the right edge, starting from the height scan_left left in
        /// b_row_count.
        /// </summary>
        private int scan_right(int x, int y, int width, int height, bool[,] map, ref int b_row_count)
        {
            int errors = 0;
            // 1 when the scan reaches the last column, also when x is already there and the loop
            // never runs.
            int deltax = 1;
            int xv;
            int res = 0;

            {
                int i;
                for (i = x + 1; i < width; i++)
                {
                    if (y + b_row_count > height)
                    {
                        b_row_count = height - y;
                    }
                    deltax = 1;
                    res = 0;
                    for (int j = 0; j < b_row_count; j++)
                    {
                        res += map[i, y + j] ? 1 : 0;
                    }
                    xv = scan_down(i, y + b_row_count, width, height, map);

                    if (res != 0 || xv != 0)
                    {
                        b_row_count += xv;
                        errors = 0;
                    }
                    else
                    {
                        errors += 1;
                        if (errors >= BORDER)
                        {
                            deltax = 0;
                            break;
                        }
                    }
                }
                // Example: x 20, columns 21 and 22 changed, 23 to 27 unchanged: the break at i 27
                // gives 27 - 20 - 5 - 0 = 2, so the box ends at column 22.
                return i - x - errors - deltax;
            }
        }
    }
}
