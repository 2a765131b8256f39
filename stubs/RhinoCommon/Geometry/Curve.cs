// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): geometry objects and curves. Every curve is handled
// through its polyline form (exact for lines and polylines, finely sampled for arcs and NURBS curves).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;

namespace Rhino.Geometry
{
    public abstract class GeometryBase
    {
        public abstract BoundingBox GetBoundingBox(bool accurate);
        /// <summary>
        /// This stub transforms the axis-aligned box of the untransformed geometry and refits it,
        /// so a rotation gives a looser box. Rhino bounds the transformed geometry itself.
        /// </summary>
        public BoundingBox GetBoundingBox(Transform xform)
        {
            var box = GetBoundingBox(true);
            box.Transform(xform);
            return box;
        }
        public abstract bool Transform(Transform xform);
        public abstract GeometryBase Duplicate();
        public bool Translate(Vector3d translationVector) => Transform(Rhino.Geometry.Transform.Translation(translationVector));
        public bool Translate(double x, double y, double z) => Translate(new Vector3d(x, y, z));
        public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) => Transform(Rhino.Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));
        public bool Scale(double scaleFactor) => Transform(Rhino.Geometry.Transform.Scale(Point3d.Origin, scaleFactor));
        /// <summary>
        /// This is always true in this stub, whereas Rhino checks the object's data and can report
        /// false.
        /// </summary>
        public virtual bool IsValid => true;

        /// <summary>Whether two curves run through the same points, in the same order, as the same type.</summary>
        public static bool GeometryEquals(GeometryBase first, GeometryBase second) =>
            first == second || first is Curve a && second is Curve b && a.GetType() == b.GetType() && a.Points().SequenceEqual(b.Points());
    }

    public enum PointContainment { Unset, Inside, Outside, Coincident }
    public enum CurveKnotStyle { Uniform, Chord, ChordSquareRoot, UniformPeriodic, ChordPeriodic, ChordSquareRootPeriodic }

    public enum CurveOrientation { Undefined = 0, Clockwise = -1, CounterClockwise = 1 }
    [Flags] public enum CurveEnd { None = 0, Start = 1, End = 2, Both = 3 }
    public enum CurveExtensionStyle { Line = 0, Arc = 1, Smooth = 2 }
    public enum CurveOffsetCornerStyle { None = 0, Sharp = 1, Round = 2, Smooth = 3, Chamfer = 4 }

    public abstract class Curve : GeometryBase
    {
        /// <summary>The curve's polyline form: points with their curve parameters.</summary>
        internal abstract List<KeyValuePair<double, Point3d>> Samples();

        public abstract Interval Domain { get; }
        public abstract Point3d PointAt(double t);
        public Point3d PointAtStart => PointAt(Domain.T0);
        public Point3d PointAtEnd => PointAt(Domain.T1);
        public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) < 1e-9 && GetLength() > 0;

        /// <summary>Closes a curve whose ends lie within the tolerance (any gap when it is not positive).</summary>
        public virtual bool MakeClosed(double tolerance) => IsClosed;

        internal List<Point3d> Points() => Samples().Select(s => s.Value).ToList();

        /// <summary>
        /// The length is summed over the sampled polyline form, so for arcs and NURBS curves above
        /// degree 1 it comes out slightly shorter than Rhino's measured length. A full circle, for
        /// example, is measured as 128 chords.
        /// </summary>
        public double GetLength()
        {
            var pts = Points();
            double length = 0;
            for (int i = 1; i < pts.Count; i++) length += pts[i - 1].DistanceTo(pts[i]);
            return length;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points());

        /// <summary>
        /// The tangent is estimated from points a millionth of the domain either side of t. At a
        /// polyline corner it therefore points between the two segments, not along either one as
        /// Rhino's evaluated derivative does.
        /// </summary>
        public Vector3d TangentAt(double t)
        {
            var d = Domain;
            double h = Math.Max(1e-9, Math.Abs(d.Length) * 1e-6);
            var a = PointAt(Math.Max(d.Min, t - h));
            var b = PointAt(Math.Min(d.Max, t + h));
            var v = b - a;
            v.Unitize();
            return v;
        }

        /// <summary>The parameter at a given arc length from the start.</summary>
        public double ParameterAtLength(double length) => ParameterAtLength(Samples(), length);

        private static double ParameterAtLength(List<KeyValuePair<double, Point3d>> s, double length)
        {
            double run = 0;
            for (int i = 1; i < s.Count; i++)
            {
                double seg = s[i - 1].Value.DistanceTo(s[i].Value);
                if (run + seg >= length && seg > 0)
                    return s[i - 1].Key + (s[i].Key - s[i - 1].Key) * (length - run) / seg;
                run += seg;
            }
            return s[s.Count - 1].Key;
        }

        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1) return null;
            var samples = Samples();
            double length = GetLength();
            int last = includeEnds && !IsClosed ? segmentCount : segmentCount - 1;
            var result = new List<double>();
            for (int i = includeEnds ? 0 : 1; i <= last; i++) result.Add(ParameterAtLength(samples, length * i / segmentCount));
            return result.ToArray();
        }

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            var s = Samples();
            t = s[0].Key;
            double best = double.MaxValue;
            for (int i = 1; i < s.Count; i++)
            {
                var seg = new Line(s[i - 1].Value, s[i].Value);
                double u = Math.Max(0, Math.Min(1, seg.ClosestParameter(testPoint)));
                double d = seg.PointAt(u).DistanceTo(testPoint);
                if (d < best)
                {
                    best = d;
                    t = s[i - 1].Key + (s[i].Key - s[i - 1].Key) * u;
                }
            }
            if (s.Count == 1) t = s[0].Key;
            return true;
        }

        public bool TryGetPolyline(out Polyline polyline)
        {
            // Only PolylineCurve and LineCurve count here. Rhino also returns a polyline for other
            // curves of polyline shape, such as a degree 1 NurbsCurve, which this stub reports as
            // false.
            polyline = this is PolylineCurve || this is LineCurve ? new Polyline(Points()) : null;
            return polyline != null;
        }

        public Polyline ToPolyline() => new Polyline(Points());

        public bool IsPolyline() => this is PolylineCurve || this is LineCurve || (this is NurbsCurve n && n.Degree == 1);

        /// <summary>The straight segments of a polyline-like curve; for other curves the curve itself.</summary>
        public Curve[] DuplicateSegments() => IsPolyline()
            ? ToPolyline().GetSegments().Where(l => l.Length > 0).Select(l => (Curve)new LineCurve(l)).ToArray()
            : new[] { DuplicateCurve() };

        /// <summary>The bounded faces that the curves' polyline forms cut the plane into, each one region (an
        /// arrangement of the segments split where they cross); combined regions are not merged.</summary>
        public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, bool combineRegions, double tolerance)
        {
            var segments = curves.Where(c => c != null).SelectMany(c => c.ToPolyline().GetSegments()).Where(l => l.Length > tolerance)
                .Select(l => new Line(plane.ClosestPoint(l.From), plane.ClosestPoint(l.To))).ToList();
            var nodes = new List<Point3d>();
            int Node(Point3d p)
            {
                int i = nodes.FindIndex(n => n.DistanceTo(p) <= tolerance);
                if (i < 0) { nodes.Add(p); i = nodes.Count - 1; }
                return i;
            }
            var edges = new HashSet<(int, int)>();
            foreach (var seg in segments)
            {
                var cuts = new List<double> { 0, 1 };
                foreach (var other in segments)
                    if (Intersect.Intersection.LineLine(seg, other, out double a, out double b) && a > 0 && a < 1 && b >= -1e-9 && b <= 1 + 1e-9
                        && seg.PointAt(a).DistanceTo(other.PointAt(b)) <= tolerance)
                        cuts.Add(a);
                var ids = cuts.OrderBy(t => t).Select(t => Node(seg.PointAt(t))).ToList();
                for (int k = 1; k < ids.Count; k++)
                    if (ids[k] != ids[k - 1]) { edges.Add((ids[k - 1], ids[k])); edges.Add((ids[k], ids[k - 1])); }
            }
            double Angle(int from, int to)
            {
                plane.ClosestParameter(nodes[to], out double u, out double v);
                plane.ClosestParameter(nodes[from], out double u0, out double v0);
                return Math.Atan2(v - v0, u - u0);
            }
            var outgoing = edges.GroupBy(e => e.Item1).ToDictionary(g => g.Key, g => g.Select(e => e.Item2).OrderBy(t => Angle(g.Key, t)).ToList());
            var used = new HashSet<(int, int)>();
            var result = new CurveBooleanRegions();
            foreach (var start in edges)
            {
                if (used.Contains(start)) continue;
                var loop = new List<int>();
                var e = start;
                while (used.Add(e))
                {
                    loop.Add(e.Item1);
                    var around = outgoing[e.Item2];
                    int back = around.IndexOf(e.Item1);
                    e = (e.Item2, around[(back - 1 + around.Count) % around.Count]);
                }
                if (e != start || loop.Count < 3) continue;
                var outline = new Polyline(loop.Select(i => nodes[i])) { nodes[loop[0]] };
                if (new PolylineCurve(outline).SignedArea(plane) > tolerance * tolerance) result.Add(new PolylineCurve(outline));
            }
            return result;
        }
        /// <summary>
        /// This stub ignores all four arguments and always returns the sampled polyline form. Rhino
        /// uses them to set how finely the curve is divided.
        /// </summary>
        public PolylineCurve ToPolyline(int mainSegmentCount, double angleTolerance, double minimumLength, double maximumLength) => new PolylineCurve(Points());

        /// <summary>The curve's polyline form (the stand-in's sampling stands for the given tolerances).</summary>
        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength) => new PolylineCurve(Points());

        public bool IsLinear(double tolerance)
        {
            var pts = Points();
            var chord = new Line(pts[0], pts[pts.Count - 1]);
            return chord.Length > tolerance && pts.All(p => chord.DistanceTo(p, false) <= tolerance);
        }

        public bool IsPlanar() => IsPlanar(1e-6);
        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, 1e-6);

        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            var pts = Points();
            plane = Plane.WorldXY;
            if (pts.Count < 2) return false;
            var origin = pts[0];
            Vector3d normal = Vector3d.Zero;
            for (int i = 1; i + 1 < pts.Count; i++) normal += Vector3d.CrossProduct(pts[i] - origin, pts[i + 1] - origin);
            if (normal.Length < 1e-12)
            {
                var dir = pts[pts.Count - 1] - origin;
                normal = Math.Abs(dir.Z) < 1e-12 ? Vector3d.ZAxis : Vector3d.CrossProduct(dir, Math.Abs(dir.X) < 0.9 ? Vector3d.XAxis : Vector3d.YAxis);
            }
            plane = new Plane(origin, normal);
            var p = plane;
            return pts.All(q => Math.Abs(p.DistanceTo(q)) <= tolerance);
        }

        /// <summary>The signed area of a closed planar curve, in its own plane (counter-clockwise positive about Z).</summary>
        internal double SignedArea(Plane plane)
        {
            var pts = Points();
            double area = 0;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                plane.ClosestParameter(pts[i], out double u0, out double v0);
                plane.ClosestParameter(pts[i + 1], out double u1, out double v1);
                area += u0 * v1 - u1 * v0;
            }
            return area / 2;
        }

        public PointContainment Contains(Point3d testPoint) => Contains(testPoint, Plane.WorldXY, 1e-6);

        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed) return PointContainment.Unset;
            var pts = Points().Select(p => { plane.ClosestParameter(p, out double u, out double v); return new Point2d(u, v); }).ToList();
            plane.ClosestParameter(testPoint, out double x, out double y);
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                var seg = new Line(new Point3d(pts[j].X, pts[j].Y, 0), new Point3d(pts[i].X, pts[i].Y, 0));
                if (seg.DistanceTo(new Point3d(x, y, 0), true) <= tolerance) return PointContainment.Coincident;
                if ((pts[i].Y > y) != (pts[j].Y > y) && x < (pts[j].X - pts[i].X) * (y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
                    inside = !inside;
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        public Curve DuplicateCurve() => (Curve)Duplicate();

        /// <summary>The pieces between the given parameters, as polylines.</summary>
        public Curve[] Split(IEnumerable<double> t)
        {
            var samples = Samples();
            var cuts = t.Where(x => x > Domain.Min && x < Domain.Max).Distinct().OrderBy(x => x).Concat(new[] { Domain.Max }).ToList();
            var pieces = new List<Curve>();
            double from = Domain.Min;
            foreach (var to in cuts)
            {
                var pts = new List<Point3d> { PointAt(from) };
                pts.AddRange(samples.Where(s => s.Key > from && s.Key < to).Select(s => s.Value));
                pts.Add(PointAt(to));
                pieces.Add(new PolylineCurve(pts));
                from = to;
            }
            return pieces.ToArray();
        }

        /// <summary>The curve's polyline form (the stand-in's sampling stands for the given tolerances).</summary>
        public PolylineCurve ToPolyline(int mainSegmentCount, int subSegmentCount, double maxAngleRadians, double maxChordLengthRatio,
            double maxAspectRatio, double tolerance, double minEdgeLength, double maxEdgeLength, bool keepStartPoint) => new PolylineCurve(Points());

        /// <summary>The division points, as well as their parameters.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            var t = DivideByCount(segmentCount, includeEnds);
            points = t?.Select(PointAt).ToArray();
            return t;
        }

        /// <summary>The winding of a closed curve seen from the plane's Z axis: the sign of its area in the plane.</summary>
        public CurveOrientation ClosedCurveOrientation(Vector3d upDirection) => ClosedCurveOrientation(new Plane(Point3d.Origin, upDirection));

        public CurveOrientation ClosedCurveOrientation(Plane plane)
        {
            if (!IsClosed) return CurveOrientation.Undefined;
            var pts = Points().Select(p => { plane.ClosestParameter(p, out double u, out double v); return new Point2d(u, v); }).ToList();
            double area = 0;
            for (int i = 0; i < pts.Count - 1; i++) area += pts[i].X * pts[i + 1].Y - pts[i + 1].X * pts[i].Y;
            return area > 0 ? CurveOrientation.CounterClockwise : area < 0 ? CurveOrientation.Clockwise : CurveOrientation.Undefined;
        }

        /// <summary>
        /// The base gives false, so in this stub ArcCurve and NurbsCurve are never reversed. Rhino
        /// reverses the direction of any curve.
        /// </summary>
        public virtual bool Reverse() => false;

        /// <summary>The curve as a NURBS curve: its polyline form as a degree 1 curve (NURBS curves stay as they are).</summary>
        public NurbsCurve ToNurbsCurve() => this is NurbsCurve ? (NurbsCurve)Duplicate() : NurbsCurve.Create(false, 1, Points());

        /// <summary>The curve less the given length at the chosen ends, as a polyline; null when nothing is left.</summary>
        public Curve Trim(CurveEnd side, double length)
        {
            double total = GetLength();
            double from = (side & CurveEnd.Start) != 0 ? length : 0, to = (side & CurveEnd.End) != 0 ? total - length : total;
            if (to - from <= 1e-12) return null;
            var samples = Samples();
            return Trim(samples, ParameterAtLength(samples, from), ParameterAtLength(samples, to));
        }

        /// <summary>The part of the curve between two parameters, as a polyline; null when nothing is left.</summary>
        public Curve Trim(double t0, double t1) => Trim(Samples(), t0, t1);

        private Curve Trim(List<KeyValuePair<double, Point3d>> samples, double t0, double t1)
        {
            if (t1 - t0 <= 1e-12) return null;
            var pts = new List<Point3d> { PointAt(t0) };
            pts.AddRange(samples.Where(s => s.Key > t0 && s.Key < t1).Select(s => s.Value));
            pts.Add(PointAt(t1));
            return new PolylineCurve(pts);
        }

        /// <summary>The curve lengthened at the chosen ends along its end tangents (straight extensions), as a polyline.</summary>
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            var pts = Points();
            // In this stub the Arc and Smooth styles, and curves with fewer than two points, give
            // null. Rhino also extends with the Arc and Smooth styles.
            if (pts.Count < 2 || style != CurveExtensionStyle.Line) return null;
            Point3d MovedOut(Point3d end, Point3d inner)
            {
                var dir = end - inner;
                dir.Unitize();
                return end + dir * length;
            }
            if ((side & CurveEnd.Start) != 0) pts[0] = MovedOut(pts[0], pts[1]);
            if ((side & CurveEnd.End) != 0) pts[pts.Count - 1] = MovedOut(pts[pts.Count - 1], pts[pts.Count - 2]);
            return new PolylineCurve(pts);
        }

        /// <summary>The polyline form offset in the plane by the distance (positive to the right of the curve's direction,
        /// i.e. outward for a counter-clockwise loop), with sharp corners; other corner styles need the CAD kernel.</summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            if (cornerStyle != CurveOffsetCornerStyle.Sharp) return null;
            var pts = Points().Select(p => { plane.ClosestParameter(p, out double u, out double v); return new Point2d(u, v); }).ToList();
            bool closed = IsClosed;
            int n = pts.Count - 1;
            if (n < 1) return null;
            // each segment moved sideways: (a, b) with its direction d
            var moved = Enumerable.Range(0, n).Select(i =>
            {
                double dx = pts[i + 1].X - pts[i].X, dy = pts[i + 1].Y - pts[i].Y, l = Math.Sqrt(dx * dx + dy * dy);
                double ox = l == 0 ? 0 : dy / l * distance, oy = l == 0 ? 0 : -dx / l * distance;
                return new[] { new Point2d(pts[i].X + ox, pts[i].Y + oy), new Point2d(pts[i + 1].X + ox, pts[i + 1].Y + oy) };
            }).ToList();
            Point2d Corner(Point2d[] s0, Point2d[] s1)
            {
                double d0x = s0[1].X - s0[0].X, d0y = s0[1].Y - s0[0].Y, d1x = s1[1].X - s1[0].X, d1y = s1[1].Y - s1[0].Y;
                double den = d0x * d1y - d0y * d1x;
                if (Math.Abs(den) < 1e-12) return s1[0];
                double t = ((s1[0].X - s0[0].X) * d1y - (s1[0].Y - s0[0].Y) * d1x) / den;
                return new Point2d(s0[0].X + d0x * t, s0[0].Y + d0y * t);
            }
            var result = new List<Point2d> { closed ? Corner(moved[n - 1], moved[0]) : moved[0][0] };
            for (int i = 1; i < n; i++) result.Add(Corner(moved[i - 1], moved[i]));
            result.Add(closed ? result[0] : moved[n - 1][1]);
            return new Curve[] { new PolylineCurve(result.Select(p => plane.PointAt(p.X, p.Y))) };
        }

        /// <summary>Joins curves whose ends meet within the tolerance into polylines.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 1e-6);

        /// <summary>
        /// preserveDirection is ignored here, and the join may reverse pieces to chain them. When
        /// it is true, Rhino keeps each input's direction.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection) => JoinCurves(inputCurves, joinTolerance);

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            var pieces = inputCurves.Where(c => c != null).Select(c => c.Points()).Where(p => p.Count > 1).ToList();
            var result = new List<Curve>();
            while (pieces.Count > 0)
            {
                var chain = pieces[0];
                pieces.RemoveAt(0);
                bool grown = true;
                while (grown && chain[0].DistanceTo(chain[chain.Count - 1]) > joinTolerance)
                {
                    grown = false;
                    for (int i = 0; i < pieces.Count; i++)
                    {
                        var p = pieces[i];
                        var start = chain[0];
                        var end = chain[chain.Count - 1];
                        if (end.DistanceTo(p[0]) <= joinTolerance) chain.AddRange(p.Skip(1));
                        else if (end.DistanceTo(p[p.Count - 1]) <= joinTolerance) chain.AddRange(Enumerable.Reverse(p).Skip(1));
                        else if (start.DistanceTo(p[p.Count - 1]) <= joinTolerance) chain.InsertRange(0, p.Take(p.Count - 1));
                        else if (start.DistanceTo(p[0]) <= joinTolerance) chain.InsertRange(0, Enumerable.Reverse(p).Take(p.Count - 1));
                        else continue;
                        pieces.RemoveAt(i);
                        grown = true;
                        break;
                    }
                }
                result.Add(new PolylineCurve(chain));
            }
            return result.ToArray();
        }

        /// <summary>A curve through the points; the stand-in joins them with straight segments.</summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => new PolylineCurve(points);

        /// <summary>The glyph outlines of a text as polylines on the plane (System.Drawing's flattened font paths; a missing
        /// font falls back to the default sans-serif). Open outlines when closeLoops is false.</summary>
        public static Curve[] CreateTextOutlines(string text, string font, double textHeight, int textStyle, bool closeLoops, Plane plane, double smallCapsScale, double tolerance)
        {
            var result = new List<Curve>();
            if (string.IsNullOrEmpty(text)) return result.ToArray();
            var family = System.Drawing.FontFamily.Families.FirstOrDefault(f => string.Equals(f.Name, font, StringComparison.OrdinalIgnoreCase)) ?? System.Drawing.FontFamily.GenericSansSerif;
            using (var path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                path.AddString(text, family, textStyle & 3, 100f, new System.Drawing.PointF(0, 0), System.Drawing.StringFormat.GenericTypographic);
                path.Flatten();
                if (path.PointCount == 0) return result.ToArray();
                var points = path.PathPoints;
                var types = path.PathTypes;
                double scale = textHeight / 100.0 * family.GetEmHeight(System.Drawing.FontStyle.Regular) / family.GetCellAscent(System.Drawing.FontStyle.Regular);
                double baseline = 100.0 * family.GetCellAscent(System.Drawing.FontStyle.Regular) / family.GetEmHeight(System.Drawing.FontStyle.Regular);
                var figure = new Polyline();
                for (int i = 0; i < points.Length; i++)
                {
                    if ((types[i] & 7) == 0 && figure.Count > 0) { AddOutline(result, figure, closeLoops); figure = new Polyline(); }
                    figure.Add(plane.PointAt(points[i].X * scale, (baseline - points[i].Y) * scale));
                    if ((types[i] & 0x80) != 0) { AddOutline(result, figure, closeLoops); figure = new Polyline(); }
                }
                if (figure.Count > 0) AddOutline(result, figure, closeLoops);
            }
            return result.ToArray();
        }

        private static void AddOutline(List<Curve> outlines, Polyline figure, bool close)
        {
            if (close && figure.Count > 1 && figure[0].DistanceTo(figure[figure.Count - 1]) > 1e-9) figure.Add(figure[0]);
            if (figure.Count > 1) outlines.Add(new PolylineCurve(figure));
        }
        /// <summary>
        /// The degree and knot style are ignored, and the points are joined by straight segments.
        /// Rhino fits a smooth curve of the given degree through the points.
        /// </summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots) => new PolylineCurve(points);
    }

    public class CurveBooleanRegions
    {
        private readonly List<Curve[]> _regions = new List<Curve[]>();
        internal void Add(Curve region) => _regions.Add(new[] { region });
        public int RegionCount => _regions.Count;
        public Curve[] RegionCurves(int regionIndex) => _regions[regionIndex];
    }

    public class PolylineCurve : Curve
    {
        private readonly List<Point3d> _points;

        public PolylineCurve() { _points = new List<Point3d>(); }
        public PolylineCurve(IEnumerable<Point3d> points) { _points = points.ToList(); }

        public int PointCount => _points.Count;
        public Point3d Point(int index) => _points[index];

        internal override List<KeyValuePair<double, Point3d>> Samples() => _points.Select((p, i) => new KeyValuePair<double, Point3d>(i, p)).ToList();
        public override Interval Domain => new Interval(0, Math.Max(0, _points.Count - 1));

        public override Point3d PointAt(double t)
        {
            if (_points.Count == 0) return Point3d.Unset;
            t = Math.Max(0, Math.Min(_points.Count - 1, t));
            int i = Math.Min((int)Math.Floor(t), _points.Count - 2);
            if (i < 0) return _points[0];
            return new Line(_points[i], _points[i + 1]).PointAt(t - i);
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < _points.Count; i++) _points[i] = xform * _points[i];
            return true;
        }

        public override bool Reverse()
        {
            _points.Reverse();
            return true;
        }

        public override GeometryBase Duplicate() => new PolylineCurve(_points);

        public override bool MakeClosed(double tolerance)
        {
            if (IsClosed) return true;
            if (_points.Count < 3) return false;
            if (tolerance > 0 && _points[0].DistanceTo(_points[_points.Count - 1]) > tolerance) return false;
            _points[_points.Count - 1] = _points[0];
            return true;
        }

        internal void SetPoints(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            _points.Clear();
            _points.AddRange(list);
        }
    }

    public class LineCurve : Curve
    {
        public LineCurve(Line line) { Line = line; }
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }

        public Line Line { get; set; }

        internal override List<KeyValuePair<double, Point3d>> Samples() => new List<KeyValuePair<double, Point3d>>
        {
            new KeyValuePair<double, Point3d>(0, Line.From), new KeyValuePair<double, Point3d>(Line.Length, Line.To)
        };

        public override Interval Domain => new Interval(0, Line.Length);
        public override Point3d PointAt(double t) => Line.Length == 0 ? Line.From : Line.PointAt(t / Line.Length);

        public override bool Transform(Transform xform)
        {
            var l = Line;
            l.Transform(xform);
            Line = l;
            return true;
        }

        public override bool Reverse()
        {
            Line = new Line(Line.To, Line.From);
            return true;
        }

        public override GeometryBase Duplicate() => new LineCurve(Line);
    }

    public class ArcCurve : Curve
    {
        public ArcCurve(Arc arc) { Arc = arc; }
        public ArcCurve(Circle circle) { Arc = new Arc(circle, new Interval(0, 2 * Math.PI)); IsCompleteCircle = true; }

        public Arc Arc { get; private set; }
        public bool IsCompleteCircle { get; }
        public double Radius => Arc.Radius;

        public override Interval Domain => Arc.AngleDomain;
        public override Point3d PointAt(double t) => Arc.PointAt(t);

        internal override List<KeyValuePair<double, Point3d>> Samples()
        {
            int n = Math.Max(8, (int)Math.Ceiling(Math.Abs(Arc.Angle) / (2 * Math.PI) * 128));
            return Enumerable.Range(0, n + 1).Select(i => Domain.ParameterAt((double)i / n)).Select(t => new KeyValuePair<double, Point3d>(t, PointAt(t))).ToList();
        }

        public override bool Transform(Transform xform)
        {
            var a = Arc;
            a.Transform(xform);
            Arc = a;
            return true;
        }

        public override GeometryBase Duplicate() => IsCompleteCircle ? new ArcCurve(new Circle(Arc.Plane, Arc.Radius)) : new ArcCurve(Arc);
    }

    /// <summary>A clamped B-spline, evaluated for real (de Boor) and handled through fine samples.</summary>
    public class NurbsCurve : Curve
    {
        private readonly List<Point3d> _points;
        private readonly int _degree;

        private NurbsCurve(List<Point3d> points, int degree)
        {
            _points = points;
            _degree = Math.Max(1, Math.Min(degree, points.Count - 1));
        }

        public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points)
        {
            var pts = points.ToList();
            // A periodic request is built here by repeating the first degree points and making a
            // clamped curve. For degree 2 and above, the result is not periodic and need not come
            // back to its start point. Rhino makes a truly periodic curve.
            if (periodic && pts.Count > 1)
                for (int i = 0; i < degree; i++) pts.Add(pts[i]);
            return pts.Count < 2 ? null : new NurbsCurve(pts, degree);
        }

        public int Degree => _degree;
        public override Interval Domain => new Interval(0, 1);

        public override Point3d PointAt(double t)
        {
            int n = _points.Count - 1, p = _degree;
            var knots = new double[n + p + 2];
            for (int i = 0; i < knots.Length; i++)
                knots[i] = i <= p ? 0 : i > n ? 1 : (double)(i - p) / (n - p + 1);
            t = Math.Max(0, Math.Min(1, t));
            int k = p;
            while (k < n && t >= knots[k + 1]) k++;
            var d = new Point3d[p + 1];
            for (int j = 0; j <= p; j++) d[j] = _points[j + k - p];
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    double denom = knots[j + 1 + k - r] - knots[j + k - p];
                    double alpha = denom == 0 ? 0 : (t - knots[j + k - p]) / denom;
                    d[j] = d[j - 1] * (1 - alpha) + d[j] * alpha;
                }
            return d[p];
        }

        internal override List<KeyValuePair<double, Point3d>> Samples()
        {
            int n = _degree == 1 ? _points.Count - 1 : Math.Max(32, _points.Count * 16);
            if (_degree == 1) return _points.Select((q, i) => new KeyValuePair<double, Point3d>((double)i / n, q)).ToList();
            return Enumerable.Range(0, n + 1).Select(i => new KeyValuePair<double, Point3d>((double)i / n, PointAt((double)i / n))).ToList();
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < _points.Count; i++) _points[i] = xform * _points[i];
            return true;
        }

        public override GeometryBase Duplicate() => new NurbsCurve(_points.ToList(), _degree);

        internal void MoveControlPoints(Func<Point3d, Point3d> move)
        {
            for (int i = 0; i < _points.Count; i++) _points[i] = move(_points[i]);
        }
    }

    public class Polyline : Point3dList
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
        public Polyline(int capacity) : base(capacity) { }

        public bool IsValid => Count >= 2;
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) < 1e-12;
        public int SegmentCount => Math.Max(0, Count - 1);

        public double Length
        {
            get
            {
                double l = 0;
                for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]);
                return l;
            }
        }

        public Line SegmentAt(int index) => new Line(this[index], this[index + 1]);
        public Line[] GetSegments() => Enumerable.Range(0, SegmentCount).Select(SegmentAt).ToArray();
        public Point3d PointAt(double t) => new PolylineCurve(this).PointAt(t);
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
        /// <summary>
        /// This stub returns a PolylineCurve here, while Rhino's Polyline.ToNurbsCurve returns a
        /// NurbsCurve.
        /// </summary>
        public PolylineCurve ToNurbsCurve() => new PolylineCurve(this);
        public Point3d CenterPoint() => Count == 0 ? Point3d.Unset : new Point3d(this.Average(p => p.X), this.Average(p => p.Y), this.Average(p => p.Z));
        public Polyline Duplicate() => new Polyline(this);

        public void Transform(Transform xform)
        {
            for (int i = 0; i < Count; i++) this[i] = xform * this[i];
        }
    }
}

namespace Rhino.Collections
{
    using Rhino.Geometry;

    public class Point3dList : List<Point3d>
    {
        public Point3dList() { }
        public Point3dList(int capacity) : base(capacity) { }
        public Point3dList(IEnumerable<Point3d> points) : base(points) { }

        public void Add(double x, double y, double z) => Add(new Point3d(x, y, z));
        public BoundingBox BoundingBox => new BoundingBox(this);

        public static int ClosestIndexInList(IList<Point3d> list, Point3d testPoint) => new Point3dList(list).ClosestIndex(testPoint);

        public int ClosestIndex(Point3d testPoint)
        {
            int best = -1;
            double d = double.MaxValue;
            for (int i = 0; i < Count; i++)
            {
                double di = this[i].DistanceTo(testPoint);
                if (di < d) { d = di; best = i; }
            }
            return best;
        }
    }
}
