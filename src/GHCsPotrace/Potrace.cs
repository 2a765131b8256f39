/*
 * Traces a black-and-white reading of a bitmap into closed outlines made of lines and cubic
 * Beziers. Potrace_Trace thresholds the pixels and walks each outline along pixel edges into the
 * static pathlist. It then runs every path through straight-run detection, a fewest-segment
 * polygon, vertex adjustment, reversal of holes, smoothing and, when curveoptimizing is set,
 * merging of curve runs, and appends each outline's Curve segments to the caller's list. The
 * tuning fields, width, height and pathlist are static and shared by every caller; pathlist keeps
 * growing across traces until Clear is called. getSVG and getPoints write out what is in it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace GHCsPotrace
{
    /// <summary>One segment of a traced outline: a straight line or a cubic Bezier from A to B.</summary>
    public class Curve
    {
        /// <summary>
        /// Line or Bezier.
        /// </summary>
        public CurveKind Kind;
        /// <summary>
        /// For a Line the control points repeat the ends: ControlPointA equals A and ControlPointB
        /// equals B.
        /// </summary>
        public PointF A, ControlPointA, ControlPointB, B;

        public Curve(CurveKind kind, PointF a, PointF controlPointA, PointF controlPointB, PointF b)
        {
            Kind = kind;
            A = a;
            ControlPointA = controlPointA;
            ControlPointB = controlPointB;
            B = b;
        }
    }

    /// <summary>Potrace (Peter Selinger's bitmap tracing): the bitmap is thresholded, decomposed into outline paths,
    /// each path becomes an optimal polygon whose corners are smoothed into Bezier curves (corners by alphamax),
    /// and consecutive curves are optionally joined within opttolerance.</summary>
    public static class Potrace
    {
        /// <summary>
        /// Settles the ambiguous turn where the pixel ahead-right is black and the one ahead-left
        /// is white. right turns right; black and white choose by the path's colour; majority and
        /// minority choose by the surrounding pixels; any other value turns left.
        /// </summary>
        public static TurnPolicy turnpolicy = TurnPolicy.minority;
        /// <summary>
        /// Only paths with Area greater than this are kept: with 2, paths of area 1 or 2 are
        /// dropped and a path of area 3 is kept.
        /// </summary>
        public static int turdsize = 2;
        /// <summary>
        /// A vertex whose alpha reaches this becomes a corner, so raising it gives fewer corners.
        /// Alpha is at most 4/3, so a value above that leaves no corners.
        /// </summary>
        public static double alphamax = 1.0;
        public static bool curveoptimizing = true;
        /// <summary>
        /// The largest distance, in pixels, that a merged Bezier may stray in OptiPenalty's checks
        /// against the polygon and the old curves.
        /// </summary>
        public static double opttolerance = 0.2;
        /// <summary>
        /// A fraction of full brightness: pixels darker than Treshold * 255 count as black.
        /// </summary>
        public static double Treshold = 0.5;

        /// <summary>
        /// A point in double precision, used by the geometry stages.
        /// </summary>
        private struct P
        {
            public double X, Y;
            public P(double x, double y) { X = x; Y = y; }
        }

        /// <summary>
        /// Running sums of the coordinates and their products, used for least-squares fits over any
        /// range of points.
        /// </summary>
        private class Sum
        {
            public double X, Y, XY, X2, Y2;
        }

        /// <summary>
        /// Holds, per vertex, a Corner flag, an Alpha, the adjusted Vertex and three entries in C.
        /// C[3j+2] is the end of segment j (the midpoint of vertices j and j+1), and C[3j] and
        /// C[3j+1] are its Bezier controls; for a corner, C[3j+1] is the vertex itself. Segment j
        /// thus runs from C[3(j-1)+2] to C[3j+2].
        /// </summary>
        private class TraceCurve
        {
            public int N;
            public bool[] Corner;
            public P[] C, Vertex;
            public double[] Alpha;

            public TraceCurve(int n)
            {
                N = n;
                Corner = new bool[n];
                C = new P[n * 3];
                Vertex = new P[n];
                Alpha = new double[n];
            }
        }

        /// <summary>
        /// Pt holds the outline's lattice points one unit step apart, and Len counts them. Positive
        /// tells whether the traced pixel was black in the original image (an outer outline) or
        /// white (a hole). Sums has Len + 1 prefix entries relative to X0, Y0. Lon and Po come from
        /// CalcLon and BestPolygon, and M is Po's length.
        /// </summary>
        private class TracePath
        {
            public int Area, Len, X0, Y0, M, MaxX;
            public bool Positive;
            public List<(int X, int Y)> Pt = new List<(int X, int Y)>();
            public Sum[] Sums;
            public int[] Lon, Po;
            public TraceCurve Curve;
        }

        /// <summary>
        /// The result of one OptiPenalty trial: the penalty, the two new control points, their
        /// alpha, and S, the fraction along which the merged vertex lies.
        /// </summary>
        private class Opti
        {
            public double Pen, S, Alpha;
            public P[] C = new P[2];
        }

        /// <summary>
        /// Shared by every trace: the paths of all traces since the last Clear, and the size of the
        /// last bitmap, which getSVG writes out.
        /// </summary>
        private static readonly List<TracePath> pathlist = new List<TracePath>();
        private static int width, height;

        /// <summary>
        /// Empties the shared paths and size; call it between traces so earlier outlines are not
        /// processed and returned again.
        /// </summary>
        public static void Clear()
        {
            pathlist.Clear();
            width = height = 0;
        }

        /// <summary>Traces the bitmap; every outline is added to the list as its segments.</summary>
        public static void Potrace_Trace(Bitmap bitmap, List<List<Curve>> ListOfCurveArrays)
        {
            // width and height must be set first, because Threshold and At read them.
            width = bitmap.Width;
            height = bitmap.Height;
            var bm = Threshold(bitmap);
            BitmapToPathlist(bm);
            foreach (var path in pathlist)
            {
                CalcSums(path);
                CalcLon(path);
                BestPolygon(path);
                AdjustVertices(path);
                // Holes get their vertex order reversed, so their curves run opposite to the outer
                // outlines.
                if (!path.Positive) Reverse(path.Curve);
                Smooth(path.Curve);
                // Merging runs after Smooth because it reads the corner flags, alphas and segment
                // ends that Smooth writes.
                if (curveoptimizing) OptiCurve(path);
                ListOfCurveArrays.Add(Segments(path.Curve));
            }
        }

        /// <summary>A pixel is black (1) when its luminance is under Treshold.</summary>
        private static bool[] Threshold(Bitmap bitmap)
        {
            // Asks for 32-bit ARGB, so each pixel is four bytes in blue, green, red, alpha order
            // whatever the source format. Alpha is ignored, so a transparent pixel counts by its
            // colour alone.
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // Copies whole rows including their padding; Stride can exceed width * 4, which is why
            // rows are indexed by Stride.
            var bytes = new byte[data.Stride * height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            bitmap.UnlockBits(data);
            var bm = new bool[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = y * data.Stride + x * 4;
                    // Compares a weighted sum of red, green and blue with Treshold * 255. The
                    // weights add up to 1, so a grey of 100 with Treshold 0.5 gives 100 < 127.5
                    // and counts as black.
                    bm[y * width + x] = bytes[i + 2] * 0.2126 + bytes[i + 1] * 0.7153 + bytes[i] * 0.0721 < Treshold * 255;
                }
            return bm;
        }

        /// <summary>
        /// Pixels outside the image read as white, so outlines that touch the border still close.
        /// </summary>
        private static bool At(bool[] bm, int x, int y) => x >= 0 && x < width && y >= 0 && y < height && bm[width * y + x];

        private static void BitmapToPathlist(bool[] bm)
        {
            // bm1 is a working copy that XorPath flips as paths are taken out; bm stays the
            // original and supplies each path's colour.
            var bm1 = (bool[])bm.Clone();
            int start = 0;
            while (true)
            {
                while (start < bm1.Length && !bm1[start]) start++;
                if (start >= bm1.Length) break;
                // start is the first remaining black pixel in row order, split here into column
                // and row.
                var path = FindPath(bm, bm1, start % width, start / width);
                // Every found path is erased, including those too small to keep; otherwise the
                // same start would be found again and the loop would not end.
                XorPath(bm1, path);
                if (path.Area > turdsize) pathlist.Add(path);
            }
        }

        /// <summary>
        /// Looks at square rings of half-size 2, 3 and 4 around the lattice point, adding 1 for
        /// each black pixel and subtracting 1 for each white one on the ring's four sides. The
        /// first ring with more of one colour decides; if all three rings tie, the result is false.
        /// </summary>
        private static bool Majority(bool[] bm1, int x, int y)
        {
            for (int i = 2; i < 5; i++)
            {
                int ct = 0;
                for (int a = -i + 1; a <= i - 1; a++)
                {
                    ct += At(bm1, x + a - 1, y + i - 1) ? 1 : -1;
                    ct += At(bm1, x + i - 1, y + a - 1) ? 1 : -1;
                    ct += At(bm1, x + a - 1, y - i) ? 1 : -1;
                    ct += At(bm1, x - i, y + a - 1) ? 1 : -1;
                }
                if (ct > 0) return true;
                if (ct < 0) return false;
            }
            return false;
        }

        /// <summary>Walks the outline from a corner of the first black pixel; ambiguous turns follow the turn policy.</summary>
        private static TracePath FindPath(bool[] bm, bool[] bm1, int x0, int y0)
        {
            // Starts at the top-left corner of pixel (x0, y0), heading down (dirx 0, diry 1); y
            // grows downward.
            var path = new TracePath { Positive = At(bm, x0, y0) };
            int x = x0, y = y0, dirx = 0, diry = 1, tmp;
            while (true)
            {
                // Each unit step records its starting lattice point, and MaxX bounds the rows that
                // XorPath flips.
                path.Pt.Add((x, y));
                path.MaxX = Math.Max(path.MaxX, x);
                path.Len++;
                x += dirx;
                y += diry;
                // Area accumulates from vertical steps only, as a shoelace sum over the outline.
                path.Area -= x * diry;
                if (x == x0 && y == y0) break;
                // l and r are the pixels ahead-left and ahead-right of the new position. Right
                // black with left white is the ambiguous case the policy settles. Right black
                // otherwise turns right, so heading (0,1) becomes (-1,0). Both white turns left,
                // so (0,1) becomes (1,0). Left black with right white goes straight.
                bool l = At(bm1, x + (dirx + diry - 1) / 2, y + (diry - dirx - 1) / 2);
                bool r = At(bm1, x + (dirx - diry - 1) / 2, y + (diry + dirx - 1) / 2);
                if (r && !l)
                {
                    if (turnpolicy == TurnPolicy.right || (turnpolicy == TurnPolicy.black && path.Positive) || (turnpolicy == TurnPolicy.white && !path.Positive)
                        || (turnpolicy == TurnPolicy.majority && Majority(bm1, x, y)) || (turnpolicy == TurnPolicy.minority && !Majority(bm1, x, y)))
                    { tmp = dirx; dirx = -diry; diry = tmp; }
                    else
                    { tmp = dirx; dirx = diry; diry = -tmp; }
                }
                else if (r) { tmp = dirx; dirx = -diry; diry = tmp; }
                else if (!l) { tmp = dirx; dirx = diry; diry = -tmp; }
            }
            return path;
        }

        /// <summary>Inverts the inside of the path, so that holes and islands are found next.</summary>
        private static void XorPath(bool[] bm1, TracePath path)
        {
            // For each vertical step, flips the pixels of that step's upper row from its x up to
            // MaxX - 1, so pixels inside the outline flip an odd number of times and those outside
            // an even number. For the one-pixel path (3,2),(3,3),(4,3),(4,2) with MaxX 4, the step
            // down at x 3 flips pixel (3,2) and the step up at x 4 flips nothing, which clears the
            // pixel.
            int y1 = path.Pt[0].Y;
            for (int i = 1; i < path.Len; i++)
            {
                int x = path.Pt[i].X, y = path.Pt[i].Y;
                if (y == y1) continue;
                int minY = Math.Min(y1, y);
                for (int j = x; j < path.MaxX; j++) bm1[width * minY + j] = !bm1[width * minY + j];
                y1 = y;
            }
        }

        /// <summary>
        /// Non-negative remainder for n &gt; 0: Mod(-1, 5) = 4, Mod(-6, 5) = 4, Mod(7, 5) = 2.
        /// </summary>
        private static int Mod(int a, int n) => a >= n ? a % n : a >= 0 ? a : n - 1 - (-1 - a) % n;
        private static int Sign(double i) => i > 0 ? 1 : i < 0 ? -1 : 0;
        private static double Xprod(P p1, P p2) => p1.X * p2.Y - p1.Y * p2.X;
        /// <summary>
        /// Whether b lies in the cyclic half-open range from a up to c. Cyclic(8, 1, 3) is true
        /// because the range wraps past the end; a == c gives an empty range.
        /// </summary>
        private static bool Cyclic(int a, int b, int c) => a <= c ? a <= b && b < c : a <= b || b < c;
        /// <summary>
        /// Linear interpolation: 0 gives a, 1 gives b, 0.5 the midpoint.
        /// </summary>
        private static P Interval(double lambda, P a, P b) => new P(a.X + lambda * (b.X - a.X), a.Y + lambda * (b.Y - a.Y));
        /// <summary>
        /// The cross product of p1 - p0 and p2 - p0, which is twice the signed triangle area; its
        /// sign tells on which side of p0→p1 the point p2 lies.
        /// </summary>
        private static double Dpara(P p0, P p1, P p2) => (p1.X - p0.X) * (p2.Y - p0.Y) - (p2.X - p0.X) * (p1.Y - p0.Y);
        /// <summary>
        /// The cross product of the vectors p0→p1 and p2→p3; Iprod and Iprod1 are the matching dot
        /// products.
        /// </summary>
        private static double Cprod(P p0, P p1, P p2, P p3) => (p1.X - p0.X) * (p3.Y - p2.Y) - (p3.X - p2.X) * (p1.Y - p0.Y);
        private static double Iprod(P p0, P p1, P p2) => (p1.X - p0.X) * (p2.X - p0.X) + (p1.Y - p0.Y) * (p2.Y - p0.Y);
        private static double Iprod1(P p0, P p1, P p2, P p3) => (p1.X - p0.X) * (p3.X - p2.X) + (p1.Y - p0.Y) * (p3.Y - p2.Y);
        private static double Ddist(P p, P q) => Math.Sqrt((p.X - q.X) * (p.X - q.X) + (p.Y - q.Y) * (p.Y - q.Y));

        private static double Ddenom(P p0, P p2)
        {
            // ry * dx - rx * dy equals |dx| + |dy|: from (0,0) to (3,1) it gives 3 + 1 = 4. It is
            // zero only when the two points coincide.
            double rx = -Sign(p2.Y - p0.Y), ry = Sign(p2.X - p0.X);
            return ry * (p2.X - p0.X) - rx * (p2.Y - p0.Y);
        }

        private static P Bezier(double t, P p0, P p1, P p2, P p3)
        {
            double s = 1 - t;
            // Bernstein form: t = 0 gives p0 and t = 1 gives p3.
            return new P(s * s * s * p0.X + 3 * (s * s * t) * p1.X + 3 * (t * t * s) * p2.X + t * t * t * p3.X,
                s * s * s * p0.Y + 3 * (s * s * t) * p1.Y + 3 * (t * t * s) * p2.Y + t * t * t * p3.Y);
        }

        private static double Tangent(P p0, P p1, P p2, P p3, P q0, P q1)
        {
            // A, B and C are the cross products of the control polygon's three legs with q0→q1.
            // The Bezier's tangent is parallel to q0→q1 where a t² + b t + c = 0.
            double A = Cprod(p0, p1, q0, q1), B = Cprod(p1, p2, q0, q1), C = Cprod(p2, p3, q0, q1);
            double a = A - 2 * B + C, b = -2 * A + 2 * B, c = A, d = b * b - 4 * a * c;
            // A zero leading coefficient or a negative discriminant returns -1, which callers
            // treat as failure (t < -0.5). Otherwise the first root inside [0, 1] wins, and with
            // none -1 is returned.
            if (a == 0 || d < 0) return -1.0;
            double s = Math.Sqrt(d), r1 = (-b + s) / (2 * a), r2 = (-b - s) / (2 * a);
            if (r1 >= 0 && r1 <= 1) return r1;
            if (r2 >= 0 && r2 <= 1) return r2;
            return -1.0;
        }

        private static void CalcSums(TracePath path)
        {
            // Sums are taken relative to the first point, which keeps the products small. s[i]
            // covers points 0 to i-1, so s[0] is zero and any range i..j is s[j+1] - s[i].
            path.X0 = path.Pt[0].X;
            path.Y0 = path.Pt[0].Y;
            path.Sums = new Sum[path.Len + 1];
            var s = path.Sums;
            s[0] = new Sum();
            for (int i = 0; i < path.Len; i++)
            {
                double x = path.Pt[i].X - path.X0, y = path.Pt[i].Y - path.Y0;
                s[i + 1] = new Sum { X = s[i].X + x, Y = s[i].Y + y, XY = s[i].XY + x * y, X2 = s[i].X2 + x * x, Y2 = s[i].Y2 + y * y };
            }
        }

        private static P Pt(TracePath path, int i) => new P(path.Pt[i].X, path.Pt[i].Y);

        /// <summary>For each point, the furthest point such that the path between them is straight.</summary>
        private static void CalcLon(TracePath path)
        {
            // pivk[i] becomes the last point that the path from i reaches while it passes the
            // straightness test below; Lon is a cleaned-up form of pivk.
            int n = path.Len, k = 0;
            var pivk = new int[n];
            var nc = new int[n];
            var ct = new int[4];
            path.Lon = new int[n];
            // Walking backwards, nc[i] keeps the current k unless point i differs from point k in
            // both x and y, in which case k becomes i + 1. k starts at 0, so the last points look
            // ahead past the wrap. The loop below jumps from i to nc[i] instead of moving point by
            // point.
            for (int i = n - 1; i >= 0; i--)
            {
                if (path.Pt[i].X != path.Pt[k].X && path.Pt[i].Y != path.Pt[k].Y) k = i + 1;
                nc[i] = k;
            }
            for (int i = n - 1; i >= 0; i--)
            {
                ct[0] = ct[1] = ct[2] = ct[3] = 0;
                // (3 + 3 dx + dy) / 2 maps a unit step to 0..3: (-1,0) gives 0, (0,-1) gives 1,
                // (0,1) gives 2 and (1,0) gives 3.
                int dir = (3 + 3 * (path.Pt[Mod(i + 1, n)].X - path.Pt[i].X) + (path.Pt[Mod(i + 1, n)].Y - path.Pt[i].Y)) / 2;
                ct[dir]++;
                P c0 = new P(0, 0), c1 = new P(0, 0);
                k = nc[i];
                int k1 = i;
                bool foundk = false;
                while (true)
                {
                    // Sign lets a longer jump between nc indices count as one direction.
                    dir = (3 + 3 * Sign(path.Pt[k].X - path.Pt[k1].X) + Sign(path.Pt[k].Y - path.Pt[k1].Y)) / 2;
                    ct[dir]++;
                    // Once all four directions occur, the path has turned back on itself, so the
                    // straight part ends at k1.
                    if (ct[0] != 0 && ct[1] != 0 && ct[2] != 0 && ct[3] != 0) { pivk[i] = k1; foundk = true; break; }
                    var cur = new P(path.Pt[k].X - path.Pt[i].X, path.Pt[k].Y - path.Pt[i].Y);
                    // c0 and c1 bound a cone of allowed directions from point i; a point outside
                    // the cone ends the run.
                    if (Xprod(c0, cur) < 0 || Xprod(c1, cur) > 0) break;
                    // Points within one unit of i in both coordinates do not narrow the cone.
                    if (Math.Abs(cur.X) > 1 || Math.Abs(cur.Y) > 1)
                    {
                        // Narrows the cone to pass cur shifted by one unit to either side, c0 on
                        // one side and c1 on the other, each kept only when it tightens its bound.
                        var off = new P(cur.X + (cur.Y >= 0 && (cur.Y > 0 || cur.X < 0) ? 1 : -1), cur.Y + (cur.X <= 0 && (cur.X < 0 || cur.Y < 0) ? 1 : -1));
                        if (Xprod(c0, off) >= 0) c0 = off;
                        off = new P(cur.X + (cur.Y <= 0 && (cur.Y < 0 || cur.X < 0) ? 1 : -1), cur.Y + (cur.X >= 0 && (cur.X > 0 || cur.Y < 0) ? 1 : -1));
                        if (Xprod(c1, off) <= 0) c1 = off;
                    }
                    k1 = k;
                    k = nc[k1];
                    // Stops when the next index would pass i again, meaning the run has covered
                    // the whole path.
                    if (!Cyclic(k, i, k1)) break;
                }
                // The run broke between k1 and k. j is the number of further unit steps along dk
                // from k1 that keep the point inside both bounds, from solving a + j·b ≥ 0 and c +
                // j·d ≤ 0; the large start value survives only when neither bound limits j.
                if (!foundk)
                {
                    var dk = new P(Sign(path.Pt[k].X - path.Pt[k1].X), Sign(path.Pt[k].Y - path.Pt[k1].Y));
                    var cur = new P(path.Pt[k1].X - path.Pt[i].X, path.Pt[k1].Y - path.Pt[i].Y);
                    double a = Xprod(c0, cur), b = Xprod(c0, dk), c = Xprod(c1, cur), d = Xprod(c1, dk);
                    int j = 10000000;
                    if (b < 0) j = (int)Math.Floor(a / -b);
                    if (d > 0) j = Math.Min(j, (int)Math.Floor(-c / d));
                    pivk[i] = Mod(k1 + j, n);
                }
            }
            // Makes pivk monotone: walking backwards, jj takes pivk[i] when it falls cyclically
            // between i + 1 and the current jj. The last loop carries the wrapped jj back over the
            // final entries, which the first pass saw before jj was known.
            int jj = pivk[n - 1];
            path.Lon[n - 1] = jj;
            for (int i = n - 2; i >= 0; i--)
            {
                if (Cyclic(i + 1, pivk[i], jj)) jj = pivk[i];
                path.Lon[i] = jj;
            }
            for (int i = n - 1; Cyclic(Mod(i + 1, n), jj, path.Lon[i]); i--) path.Lon[i] = jj;
        }

        /// <summary>The sums of x, y, x², xy and y² over the points i..j (wrapping r times past the end), and their count k.</summary>
        private static Sum RangeSums(TracePath path, int i, int j, int r, out double k)
        {
            int n = path.Len;
            var s = path.Sums;
            // r counts the full turns added: with n 10, i 8, j 1 and r 1, k = 1 + 1 - 8 + 10 = 4
            // points (8, 9, 0, 1), and X = s[2] - s[8] + s[10], likewise for the other sums.
            k = j + 1 - i + r * n;
            return new Sum
            {
                X = s[j + 1].X - s[i].X + r * s[n].X, Y = s[j + 1].Y - s[i].Y + r * s[n].Y,
                X2 = s[j + 1].X2 - s[i].X2 + r * s[n].X2, XY = s[j + 1].XY - s[i].XY + r * s[n].XY, Y2 = s[j + 1].Y2 - s[i].Y2 + r * s[n].Y2
            };
        }

        private static double Penalty3(TracePath path, int i, int j)
        {
            int n = path.Len, r = 0;
            // An end index past the last point wraps once, while i stays in 0..n-1.
            if (j >= n) { j -= n; r = 1; }
            var m = RangeSums(path, i, j, r, out double k);
            double x = m.X, y = m.Y, x2 = m.X2, xy = m.XY, y2 = m.Y2;
            // The segment's midpoint, relative to Pt[0], the origin of the sums.
            double px = (path.Pt[i].X + path.Pt[j].X) / 2.0 - path.Pt[0].X, py = (path.Pt[i].Y + path.Pt[j].Y) / 2.0 - path.Pt[0].Y;
            // (ex, ey) is the segment's normal, with the segment's own length.
            double ey = path.Pt[j].X - path.Pt[i].X, ex = -(path.Pt[j].Y - path.Pt[i].Y);
            // a, b and c are the second moments of the points about the midpoint, per point.
            double a = (x2 - 2 * x * px) / k + px * px, b = (xy - x * py - y * px) / k + px * py, c = (y2 - 2 * y * py) / k + py * py;
            // The square root of e'Me: the segment's length times the root-mean-square distance of
            // points i..j from the line through the segment. Points on that line give 0.
            return Math.Sqrt(ex * ex * a + 2 * ex * ey * b + ey * ey * c);
        }

        /// <summary>The polygon with the fewest segments (then the least penalty) that stays within the straight runs.</summary>
        private static void BestPolygon(TracePath path)
        {
            int n = path.Len, i, j, m;
            var pen = new double[n + 1];
            var prev = new int[n + 1];
            var clip0 = new int[n];
            var clip1 = new int[n + 1];
            var seg0 = new int[n + 1];
            var seg1 = new int[n + 1];
            for (i = 0; i < n; i++)
            {
                // clip0[i] is the furthest index a straight segment from i may reach, one short of
                // Lon of the point before. A result equal to i itself moves on by one, and a wrap
                // past the end becomes n.
                int c = Mod(path.Lon[Mod(i - 1, n)] - 1, n);
                if (c == i) c = Mod(i + 1, n);
                clip0[i] = c < i ? n : c;
            }
            j = 1;
            // clip1[j] is the first i whose clip0 reaches j, the earliest start of a segment that
            // can end at j.
            for (i = 0; i < n; i++)
                while (j <= clip0[i]) { clip1[j] = i; j++; }
            i = 0;
            // seg0[j] is how far j greedy segments from 0 get, and m, the number of jumps needed
            // to reach n, is the fewest segments any polygon needs. For the clip0 chain 0 → 4 → 7
            // → 10 with n 10, seg0 is 0, 4, 7, 10 and m is 3.
            for (j = 0; i < n; j++) { seg0[j] = i; i = clip0[i]; }
            seg0[j] = n;
            m = j;
            i = n;
            // seg1[j] is the smallest index that can still end segment j on a polygon of m
            // segments, found backwards from n.
            for (j = m; j > 0; j--) { seg1[j] = i; i = clip1[i]; }
            seg1[0] = 0;
            pen[0] = 0;
            // Dynamic programming over the segment count: for each end i allowed as the j-th
            // vertex, the allowed start k with the least total Penalty3 is kept in pen and prev.
            for (j = 1; j <= m; j++)
                for (i = seg1[j]; i <= seg0[j]; i++)
                {
                    double best = -1;
                    for (int k = seg0[j - 1]; k >= clip1[i]; k--)
                    {
                        double thispen = Penalty3(path, k, i) + pen[k];
                        if (best < 0 || thispen < best) { prev[i] = k; best = thispen; }
                    }
                    pen[i] = best;
                }
            path.M = m;
            path.Po = new int[m];
            // Vertex indices are read back from n through prev; the chain ends at point 0, the
            // first vertex.
            for (i = n, j = m - 1; i > 0; j--) { i = prev[i]; path.Po[j] = i; }
        }

        private static void PointSlope(TracePath path, int i, int j, out P ctr, out P dir)
        {
            int n = path.Len, r = 0;
            // Both indices are brought into 0..n-1 while r counts the turns between them, so a
            // range may run past the end.
            while (j >= n) { j -= n; r += 1; }
            while (i >= n) { i -= n; r -= 1; }
            while (j < 0) { j += n; r -= 1; }
            while (i < 0) { i += n; r += 1; }
            var m = RangeSums(path, i, j, r, out double k);
            double x = m.X, y = m.Y, x2 = m.X2, xy = m.XY, y2 = m.Y2;
            // The best-fit line passes through the mean of the points.
            ctr = new P(x / k, y / k);
            double a = (x2 - x * x / k) / k, b = (xy - x * y / k) / k, c = (y2 - y * y / k) / k;
            // lambda2 is the larger eigenvalue of the covariance [a b; b c], and the direction is
            // its eigenvector, read from whichever row of the shifted matrix has the larger
            // diagonal entry. If all points coincide, dir stays (0, 0).
            double lambda2 = (a + c + Math.Sqrt((a - c) * (a - c) + 4 * b * b)) / 2, l;
            a -= lambda2;
            c -= lambda2;
            dir = new P(0, 0);
            if (Math.Abs(a) >= Math.Abs(c))
            {
                l = Math.Sqrt(a * a + b * b);
                if (l != 0) dir = new P(-b / l, a / l);
            }
            else
            {
                l = Math.Sqrt(c * c + b * b);
                if (l != 0) dir = new P(-c / l, b / l);
            }
        }

        private static double QuadForm(double[] q, P w)
        {
            // v'Qv for v = (x, y, 1). With Q built from unit line normals, this is the sum of
            // squared distances from (x, y) to those lines.
            var v = new[] { w.X, w.Y, 1 };
            double sum = 0;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) sum += v[i] * q[i * 3 + j] * v[j];
            return sum;
        }

        /// <summary>Places each polygon vertex where the two neighbouring least-squares lines meet, within its pixel.</summary>
        private static void AdjustVertices(TracePath path)
        {
            int m = path.M, n = path.Len;
            var po = path.Po;
            var ctr = new P[m];
            var dir = new P[m];
            var q = new double[m][];
            path.Curve = new TraceCurve(m);
            for (int i = 0; i < m; i++)
            {
                // The edge from vertex i runs to vertex i + 1. j is lifted to at least po[i], so a
                // wrapping edge is one forward range.
                int j = po[Mod(i + 1, m)];
                j = Mod(j - po[i], n) + po[i];
                PointSlope(path, po[i], j, out ctr[i], out dir[i]);
            }
            for (int i = 0; i < m; i++)
            {
                q[i] = new double[9];
                // d is the direction's squared length, 1 for a fitted line; a zero direction
                // leaves this edge's form at zero.
                double d = dir[i].X * dir[i].X + dir[i].Y * dir[i].Y;
                if (d == 0.0) continue;
                // v holds the line's normal and offset, so (v·(x, y, 1))² / d is the squared
                // distance from (x, y) to the fitted line. Coordinates are relative to X0, Y0,
                // like the sums.
                var v = new[] { dir[i].Y, -dir[i].X, 0.0 };
                v[2] = -v[1] * ctr[i].Y - v[0] * ctr[i].X;
                for (int l = 0; l < 3; l++)
                    for (int k = 0; k < 3; k++) q[i][l * 3 + k] = v[l] * v[k] / d;
            }
            for (int i = 0; i < m; i++)
            {
                var Q = new double[9];
                // s is the vertex's own lattice point, relative to X0, Y0.
                var s = new P(path.Pt[po[i]].X - path.X0, path.Pt[po[i]].Y - path.Y0);
                int j = Mod(i - 1, m);
                // Vertex i joins edge i - 1 and edge i, so its form adds both lines.
                for (int l = 0; l < 9; l++) Q[l] = q[j][l] + q[i][l];
                P w;
                while (true)
                {
                    // Setting the form's gradient to zero gives a 2 by 2 system; a nonzero
                    // determinant gives its single minimum w.
                    double det = Q[0] * Q[4] - Q[1] * Q[3];
                    if (det != 0.0)
                    {
                        w = new P((-Q[2] * Q[4] + Q[5] * Q[1]) / det, (Q[2] * Q[3] - Q[5] * Q[0]) / det);
                        break;
                    }
                    // Parallel lines leave no single minimum, so a line through s, with a
                    // direction taken from the form's entries, is added and the solve is retried.
                    var v = Q[0] > Q[4] ? new[] { -Q[1], Q[0], 0 } : Q[4] != 0 ? new[] { -Q[4], Q[3], 0 } : new[] { 1.0, 0, 0 };
                    double d = v[0] * v[0] + v[1] * v[1];
                    v[2] = -v[1] * s.Y - v[0] * s.X;
                    for (int l = 0; l < 3; l++)
                        for (int k = 0; k < 3; k++) Q[l * 3 + k] += v[l] * v[k] / d;
                }
                // A minimum within half a unit of s on both axes is taken as it is.
                if (Math.Abs(w.X - s.X) <= 0.5 && Math.Abs(w.Y - s.Y) <= 0.5)
                {
                    path.Curve.Vertex[i] = new P(w.X + path.X0, w.Y + path.Y0);
                    continue;
                }
                // Otherwise the best point of the unit square around s is searched for, starting
                // from s itself: the minimum along each of the two horizontal and two vertical
                // sides, then the four corners.
                double min = QuadForm(Q, s), xmin = s.X, ymin = s.Y, cand;
                if (Q[0] != 0.0)
                    for (int z = 0; z < 2; z++)
                    {
                        double wy = s.Y - 0.5 + z;
                        // On the side y = wy the form is least where Q[0]·x + Q[1]·wy + Q[2] = 0;
                        // the point counts only if x stays within the square.
                        w = new P(-(Q[1] * wy + Q[2]) / Q[0], wy);
                        cand = QuadForm(Q, w);
                        if (Math.Abs(w.X - s.X) <= 0.5 && cand < min) { min = cand; xmin = w.X; ymin = w.Y; }
                    }
                if (Q[4] != 0.0)
                    for (int z = 0; z < 2; z++)
                    {
                        double wx = s.X - 0.5 + z;
                        w = new P(wx, -(Q[3] * wx + Q[5]) / Q[4]);
                        cand = QuadForm(Q, w);
                        if (Math.Abs(w.Y - s.Y) <= 0.5 && cand < min) { min = cand; xmin = w.X; ymin = w.Y; }
                    }
                for (int l = 0; l < 2; l++)
                    for (int k = 0; k < 2; k++)
                    {
                        w = new P(s.X - 0.5 + l, s.Y - 0.5 + k);
                        cand = QuadForm(Q, w);
                        if (cand < min) { min = cand; xmin = w.X; ymin = w.Y; }
                    }
                // Stored back in image coordinates.
                path.Curve.Vertex[i] = new P(xmin + path.X0, ymin + path.Y0);
            }
        }

        private static void Reverse(TraceCurve curve)
        {
            // Only the vertex order is swapped; Smooth fills the other arrays afterwards.
            for (int i = 0, j = curve.N - 1; i < j; i++, j--)
            {
                var tmp = curve.Vertex[i];
                curve.Vertex[i] = curve.Vertex[j];
                curve.Vertex[j] = tmp;
            }
        }

        /// <summary>Each vertex becomes a corner when its alpha reaches alphamax, else a Bezier curve.</summary>
        private static void Smooth(TraceCurve curve)
        {
            int m = curve.N;
            for (int i = 0; i < m; i++)
            {
                // i, j and k are three consecutive vertices; the values computed here belong to
                // the middle one, j.
                int j = Mod(i + 1, m), k = Mod(i + 2, m);
                // p4, the midpoint of j and k, is where segment j ends and segment j + 1 begins.
                var p4 = Interval(1 / 2.0, curve.Vertex[k], curve.Vertex[j]);
                // dd is the parallelogram area of i, j, k divided by |dx| + |dy| from i to k. For
                // i (0,0), j (2,2), k (4,0) it is |-8| / 4 = 2, so alpha is (1 - 1/2) / 0.75 ≈
                // 0.667, under the default alphamax of 1, and j is smooth. When i and k coincide
                // the denominator is 0 and alpha is 4/3.
                double denom = Ddenom(curve.Vertex[i], curve.Vertex[k]), alpha;
                if (denom != 0.0)
                {
                    double dd = Math.Abs(Dpara(curve.Vertex[i], curve.Vertex[j], curve.Vertex[k]) / denom);
                    alpha = (dd > 1 ? 1 - 1.0 / dd : 0) / 0.75;
                }
                else alpha = 4 / 3.0;
                if (alpha >= alphamax)
                {
                    // A corner keeps the vertex as its only control point, so two straight lines
                    // meet there.
                    curve.Corner[j] = true;
                    curve.C[3 * j + 1] = curve.Vertex[j];
                    curve.C[3 * j + 2] = p4;
                }
                else
                {
                    // Alpha is clamped to 0.55..1 before the controls are placed. In the example,
                    // 0.667 puts them 0.833 of the way from i to j, at (1.667, 1.667), and from k
                    // to j, at (2.333, 1.667).
                    alpha = Math.Max(0.55, Math.Min(1, alpha));
                    curve.Corner[j] = false;
                    curve.C[3 * j + 0] = Interval(0.5 + 0.5 * alpha, curve.Vertex[i], curve.Vertex[j]);
                    curve.C[3 * j + 1] = Interval(0.5 + 0.5 * alpha, curve.Vertex[k], curve.Vertex[j]);
                    curve.C[3 * j + 2] = p4;
                }
                // A smooth vertex stores its clamped alpha.
                curve.Alpha[j] = alpha;
            }
        }

        /// <summary>0 when the curves i+1..j can be joined into one Bezier within opttolerance (penalty in res), else 1.</summary>
        private static int OptiPenalty(TraceCurve curve, int i, int j, Opti res, int[] convc, double[] areac)
        {
            int m = curve.N, k, k1, k2;
            var vertex = curve.Vertex;
            // A trial merge of the segments after i, up to and including j, into one Bezier from
            // the end of segment i to the end of segment j.
            if (i == j) return 1;
            k = i;
            int i1 = Mod(i + 1, m);
            k1 = Mod(k + 1, m);
            int conv = convc[k1];
            // convc is 0 at corners and the turn sign elsewhere, so the run must start at a smooth
            // vertex.
            if (conv == 0) return 1;
            double d = Ddist(vertex[i], vertex[i1]);
            for (k = k1; k != j; k = k1)
            {
                k1 = Mod(k + 1, m);
                k2 = Mod(k + 2, m);
                // Every vertex in the run must turn the same way, and each edge must stay on the
                // same side of the first edge. A third test compares each edge's dot product with
                // the first edge against the product of their lengths.
                if (convc[k1] != conv) return 1;
                if (Sign(Cprod(vertex[i], vertex[i1], vertex[k1], vertex[k2])) != conv) return 1;
                if (Iprod1(vertex[i], vertex[i1], vertex[k1], vertex[k2]) < d * Ddist(vertex[k1], vertex[k2]) * -0.999847695156) return 1;
            }
            // p0 and p3 are the merged curve's ends; p1 and p2 are the polygon vertices that bound
            // its control legs.
            P p0 = curve.C[Mod(i, m) * 3 + 2], p1 = vertex[Mod(i + 1, m)], p2 = vertex[Mod(j, m)], p3 = curve.C[Mod(j, m) * 3 + 2];
            // area is what the old curves enclose between p0 and p3, taken from the prefix sums in
            // areac less the fan triangle from vertex 0. A run that wraps past the end adds the
            // total.
            double area = areac[j] - areac[i];
            area -= Dpara(vertex[0], curve.C[i * 3 + 2], curve.C[j * 3 + 2]) / 2;
            if (i >= j) area += areac[m];
            double A1 = Dpara(p0, p1, p2), A2 = Dpara(p0, p1, p3), A3 = Dpara(p0, p2, p3), A4 = A1 + A3 - A2;
            if (A2 == A1) return 1;
            // t and s place the tips of the new legs along p0→p1 and p3→p2, and A is the triangle
            // area from the tangent lines. R, the old area divided by A, sets alpha, which scales
            // both legs.
            double t = A3 / (A3 - A4), s = A2 / (A2 - A1), A = A2 * t / 2.0;
            if (A == 0.0) return 1;
            double R = area / A, alpha = 2 - Math.Sqrt(4 - R / 0.3);
            res.C[0] = Interval(t * alpha, p0, p1);
            res.C[1] = Interval(s * alpha, p3, p2);
            res.Alpha = alpha;
            res.S = s;
            p1 = res.C[0];
            p2 = res.C[1];
            res.Pen = 0;
            // Each polygon edge inside the run needs a tangent point on the new curve within
            // opttolerance of its line and between its ends. The squared distances add to the
            // penalty.
            for (k = Mod(i + 1, m); k != j; k = k1)
            {
                k1 = Mod(k + 1, m);
                t = Tangent(p0, p1, p2, p3, vertex[k], vertex[k1]);
                if (t < -0.5) return 1;
                var pt = Bezier(t, p0, p1, p2, p3);
                d = Ddist(vertex[k], vertex[k1]);
                if (d == 0.0) return 1;
                double d1 = Dpara(vertex[k], vertex[k1], pt) / d;
                if (Math.Abs(d1) > opttolerance) return 1;
                if (Iprod(vertex[k], vertex[k1], pt) < 0 || Iprod(vertex[k1], vertex[k], pt) < 0) return 1;
                res.Pen += d1 * d1;
            }
            // For each old chord, d2 is how far the old curve bulges from it, scaled by its alpha,
            // and d1 is how far the new curve's parallel tangent point lies. Falling short by more
            // than opttolerance rejects the merge; a smaller shortfall adds its square to the
            // penalty.
            for (k = i; k != j; k = k1)
            {
                k1 = Mod(k + 1, m);
                t = Tangent(p0, p1, p2, p3, curve.C[k * 3 + 2], curve.C[k1 * 3 + 2]);
                if (t < -0.5) return 1;
                var pt = Bezier(t, p0, p1, p2, p3);
                d = Ddist(curve.C[k * 3 + 2], curve.C[k1 * 3 + 2]);
                if (d == 0.0) return 1;
                double d1 = Dpara(curve.C[k * 3 + 2], curve.C[k1 * 3 + 2], pt) / d;
                double d2 = Dpara(curve.C[k * 3 + 2], curve.C[k1 * 3 + 2], vertex[k1]) / d * 0.75 * curve.Alpha[k1];
                if (d2 < 0) { d1 = -d1; d2 = -d2; }
                if (d1 < d2 - opttolerance) return 1;
                if (d1 < d2) res.Pen += (d1 - d2) * (d1 - d2);
            }
            // 0 means the merge fits, with its results in res.
            return 0;
        }

        /// <summary>Joins runs of curves into single Beziers where they stay within opttolerance.</summary>
        private static void OptiCurve(TracePath path)
        {
            var curve = path.Curve;
            int m = curve.N;
            var vert = curve.Vertex;
            var pt = new int[m + 1];
            var pen = new double[m + 1];
            var len = new int[m + 1];
            var opt = new Opti[m + 1];
            var o = new Opti();
            var convc = new int[m];
            var areac = new double[m + 1];
            // Stores each vertex's turn direction, 0 at corners, so OptiPenalty can require one
            // direction through a run.
            for (int i = 0; i < m; i++)
                convc[i] = curve.Corner[i] ? 0 : Sign(Dpara(vert[Mod(i - 1, m)], vert[i], vert[Mod(i + 1, m)]));
            double area = 0.0;
            var p0 = curve.Vertex[0];
            // areac[i + 1] is the area up to segment i. Each smooth segment adds its curve's bulge
            // over the chord plus the fan triangle from vertex 0 to that chord; corner segments
            // add nothing.
            for (int i = 0; i < m; i++)
            {
                int i1 = Mod(i + 1, m);
                if (!curve.Corner[i1])
                {
                    double alpha = curve.Alpha[i1];
                    area += 0.3 * alpha * (4 - alpha) * Dpara(curve.C[i * 3 + 2], vert[i1], curve.C[i1 * 3 + 2]) / 2;
                    area += Dpara(p0, curve.C[i * 3 + 2], curve.C[i1 * 3 + 2]) / 2;
                }
                areac[i + 1] = area;
            }
            // Dynamic programming over ends j = 1..m: pt[j] is the previous break, len[j] the
            // segment count so far and pen[j] its penalty. By default, segment j stays as it is.
            pt[0] = -1;
            for (int j = 1; j <= m; j++)
            {
                pt[j] = j - 1;
                pen[j] = pen[j - 1];
                len[j] = len[j - 1] + 1;
                // Longer merges are tried by moving i back, and the first failure ends the search
                // for this j.
                for (int i = j - 2; i >= 0; i--)
                {
                    if (OptiPenalty(curve, i, Mod(j, m), o, convc, areac) != 0) break;
                    // Fewer segments win; among equal counts, the lower penalty wins.
                    if (len[j] > len[i] + 1 || (len[j] == len[i] + 1 && pen[j] > pen[i] + o.Pen))
                    {
                        pt[j] = i;
                        pen[j] = pen[i] + o.Pen;
                        len[j] = len[i] + 1;
                        // The stored Opti is kept and a fresh one is made, so later trials do not
                        // overwrite it.
                        opt[j] = o;
                        o = new Opti();
                    }
                }
            }
            // om segments remain. They are read back from m along pt, with j = m standing for
            // segment 0 through Mod.
            int om = len[m];
            var ocurve = new TraceCurve(om);
            for (int i = om - 1, j = m; i >= 0; i--, j = pt[j])
            {
                int jm = Mod(j, m);
                // An unmerged segment is copied unchanged.
                if (pt[j] == j - 1)
                {
                    ocurve.Corner[i] = curve.Corner[jm];
                    for (int c = 0; c < 3; c++) ocurve.C[i * 3 + c] = curve.C[jm * 3 + c];
                    ocurve.Vertex[i] = curve.Vertex[jm];
                    ocurve.Alpha[i] = curve.Alpha[jm];
                }
                else
                {
                    ocurve.Corner[i] = false;
                    ocurve.C[i * 3 + 0] = opt[j].C[0];
                    ocurve.C[i * 3 + 1] = opt[j].C[1];
                    ocurve.C[i * 3 + 2] = curve.C[jm * 3 + 2];
                    // The merged segment's vertex lies at S along the line from its end to the old
                    // vertex jm.
                    ocurve.Vertex[i] = Interval(opt[j].S, curve.C[jm * 3 + 2], vert[jm]);
                    ocurve.Alpha[i] = opt[j].Alpha;
                }
            }
            // Replaces the curve, so Segments, getSVG and getPoints see the merged one.
            path.Curve = ocurve;
        }

        /// <summary>
        /// Converts to float points for the public Curve type.
        /// </summary>
        private static PointF F(P p) => new PointF((float)p.X, (float)p.Y);

        /// <summary>The outline as its segments, each from the end of the one before.</summary>
        private static List<Curve> Segments(TraceCurve curve)
        {
            var list = new List<Curve>();
            // Outlines are closed: the first segment starts where the last one ends.
            var start = curve.C[(curve.N - 1) * 3 + 2];
            for (int i = 0; i < curve.N; i++)
            {
                var end = curve.C[i * 3 + 2];
                if (curve.Corner[i])
                {
                    // A corner gives two Line records, start to vertex and vertex to end, so m
                    // corners give 2m records.
                    list.Add(new Curve(CurveKind.Line, F(start), F(start), F(curve.Vertex[i]), F(curve.Vertex[i])));
                    list.Add(new Curve(CurveKind.Line, F(curve.Vertex[i]), F(curve.Vertex[i]), F(end), F(end)));
                }
                else list.Add(new Curve(CurveKind.Bezier, F(start), F(curve.C[i * 3]), F(curve.C[i * 3 + 1]), F(end)));
                start = end;
            }
            return list;
        }

        /// <summary>
        /// At most three decimals in the invariant culture, without trailing zeros: 1.23456 gives
        /// "1.235" and 3.0 gives "3".
        /// </summary>
        private static string N(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>The traced outlines as an SVG document: filled black (even-odd) or stroked black.</summary>
        public static string getSVG(bool fill)
        {
            var svg = new StringBuilder();
            // The size comes from the last traced bitmap.
            svg.Append($"<svg id=\"svg\" version=\"1.1\" width=\"{width}\" height=\"{height}\" xmlns=\"http://www.w3.org/2000/svg\">");
            // Every outline goes into one path element as a subpath; with even-odd fill, holes
            // stay empty.
            svg.Append("<path d=\"");
            foreach (var path in pathlist)
            {
                var c = path.Curve;
                svg.Append($"M{N(c.C[(c.N - 1) * 3 + 2].X)} {N(c.C[(c.N - 1) * 3 + 2].Y)} ");
                for (int i = 0; i < c.N; i++)
                {
                    // A corner writes "L" with two point pairs, the vertex and the segment end;
                    // SVG reads the second pair as another line.
                    if (c.Corner[i])
                        svg.Append($"L {N(c.C[i * 3 + 1].X)} {N(c.C[i * 3 + 1].Y)} {N(c.C[i * 3 + 2].X)} {N(c.C[i * 3 + 2].Y)} ");
                    else
                        svg.Append($"C {N(c.C[i * 3].X)} {N(c.C[i * 3].Y)}, {N(c.C[i * 3 + 1].X)} {N(c.C[i * 3 + 1].Y)}, {N(c.C[i * 3 + 2].X)} {N(c.C[i * 3 + 2].Y)} ");
                }
            }
            svg.Append(fill ? "\" stroke=\"none\" fill=\"black\" fill-rule=\"evenodd\"/></svg>" : "\" stroke=\"black\" fill=\"none\"/></svg>");
            return svg.ToString();
        }

        /// <summary>Each outline as an "M" line followed by its points, one "{x,y,0}" a line (y up, so the image's top
        /// row is at 0 and the rows below are negative); Bezier segments are sampled eight times.</summary>
        public static string getPoints()
        {
            var points = new StringBuilder();
            // y is negated, so image rows below the top get negative values.
            void Add(P p) => points.Append("{").Append(N(p.X)).Append(",").Append(N(-p.Y)).Append(",0}\n");
            foreach (var path in pathlist)
            {
                var c = path.Curve;
                // Each outline starts at its last segment's end.
                var start = c.C[(c.N - 1) * 3 + 2];
                points.Append("M\n");
                Add(start);
                for (int i = 0; i < c.N; i++)
                {
                    var end = c.C[i * 3 + 2];
                    // A corner adds its vertex and its end; a curve adds eight samples at t = 1/8
                    // up to 1, the last being its end. An outline of four corners gives 1 + 8
                    // points, the last repeating the first.
                    if (c.Corner[i])
                    {
                        Add(c.Vertex[i]);
                        Add(end);
                    }
                    else
                        for (int k = 1; k <= 8; k++) Add(Bezier(k / 8.0, start, c.C[i * 3], c.C[i * 3 + 1], end));
                    start = end;
                }
            }
            return points.ToString();
        }
    }
}
