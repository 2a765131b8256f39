/*
 * Lays out a squarified treemap. Areas are scaled to sum to width × height, then placed in rows
 * along the shorter side of the space still free. A row keeps taking the next area while Worst,
 * its largest aspect ratio, does not rise. The row then cuts a strip off the free rectangle.
 * Values are not sorted here, and the output keeps the input order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NorriNex
{
    /// <summary>Squarified treemap layout: rectangles with areas proportional to the values, in the values' order.</summary>
    public static class TreeMap
    {
        public static RectangleF[] GetRectangles(double[] sortedValues, int width, int height)
        {
            var result = new RectangleF[sortedValues.Length];
            double total = sortedValues.Sum();
            // A non-positive total, width or height returns all-empty rectangles.
            if (total <= 0 || width <= 0 || height <= 0) return result;
            double scale = (double)width * height / total;
            // Negative values count as zero. Example: 100 × 50 with {3, 1} gives scale 1250 and
            // areas 3750 and 1250.
            var areas = sortedValues.Select(v => Math.Max(0, v) * scale).ToArray();

            double x = 0, y = 0, w = width, h = height;
            int start = 0;
            while (start < areas.Length)
            {
                // When w >= h, the shorter side is the height and the row is a vertical strip at
                // the left. In the example, area 3750 on side 50 becomes (0, 0, 75, 50), leaving
                // 25 × 50 for (75, 0, 25, 50).
                double side = Math.Min(w, h);
                // A row holds at least one area, and ties in Worst let it grow.
                int end = start + 1;
                while (end < areas.Length && Worst(areas, start, end + 1, side) <= Worst(areas, start, end, side)) end++;

                double rowArea = 0;
                for (int i = start; i < end; i++) rowArea += areas[i];
                // A zero side or thickness gives zero-sized rectangles instead of dividing by
                // zero.
                double thickness = side > 0 ? rowArea / side : 0;
                double offset = 0;
                for (int i = start; i < end; i++)
                {
                    double length = thickness > 0 ? areas[i] / thickness : 0;
                    result[i] = w >= h
                        ? new RectangleF((float)x, (float)(y + offset), (float)thickness, (float)length)
                        : new RectangleF((float)(x + offset), (float)y, (float)length, (float)thickness);
                    offset += length;
                }
                if (w >= h) { x += thickness; w -= thickness; }
                else { y += thickness; h -= thickness; }
                start = end;
            }
            return result;
        }

        /// <summary>The largest aspect ratio of a row of areas laid along a side.</summary>
        private static double Worst(double[] areas, int start, int end, double side)
        {
            double sum = 0, max = 0, min = double.MaxValue;
            for (int i = start; i < end; i++)
            {
                sum += areas[i];
                max = Math.Max(max, areas[i]);
                min = Math.Min(min, areas[i]);
            }
            // A row holding a zero area rates MaxValue. It never takes a zero area after positive
            // ones, but a row that starts with one grows to the end.
            if (sum <= 0 || min <= 0) return double.MaxValue;
            double s2 = side * side, sum2 = sum * sum;
            // Larger of side²·max/sum² and sum²/(side²·min); 1 means square. Area 3750 alone on
            // side 50 gives 1.5 (a 75 × 50 strip).
            return Math.Max(s2 * max / sum2, sum2 / (s2 * min));
        }
    }
}
