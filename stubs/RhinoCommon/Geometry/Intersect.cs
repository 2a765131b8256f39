// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): Rhino.Geometry.Intersect, real for lines, planes, meshes and
// curves through their polyline form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    /// <summary>
    /// Finds line, plane, mesh and curve intersections directly from the geometry, but compares
    /// curves only through the straight segments of their sampled polyline forms.
    /// </summary>
    public class IntersectionEvent
    {
        /// <summary>
        /// This stub always gives true; in RhinoCommon it is false for overlap events, which this
        /// stub never produces.
        /// </summary>
        public bool IsPoint => true;
        public Point3d PointA { get; internal set; }
        public Point3d PointB { get; internal set; }
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> _events;
        internal CurveIntersections(List<IntersectionEvent> events) { _events = events; }
        public int Count => _events.Count;
        public IntersectionEvent this[int index] => _events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => _events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Intersection
    {
        /// <summary>The line's parameter where it meets the plane; false when they are parallel.</summary>
        public static bool LinePlane(Line line, Plane plane, out double lineParameter)
        {
            double denominator = line.Direction * plane.ZAxis;
            lineParameter = 0;
            if (Math.Abs(denominator) < 1e-12) return false;
            lineParameter = (plane.Origin - line.From) * plane.ZAxis / denominator;
            return true;
        }

        /// <summary>The parameters of the closest points of two infinite lines; false when they are parallel.</summary>
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
        {
            Vector3d u = lineA.Direction, v = lineB.Direction, w = lineA.From - lineB.From;
            double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w;
            double d = uu * vv - uv * uv;
            a = b = 0;
            if (Math.Abs(d) < 1e-12 * uu * vv) return false;
            a = (uv * vw - vv * uw) / d;
            b = (uu * vw - uv * uw) / d;
            return true;
        }

        /// <summary>The section of a mesh by a plane, its pieces chained into polylines.</summary>
        public static Polyline[] MeshPlane(Mesh mesh, Plane plane)
        {
            var pieces = new List<Curve>();
            foreach (var f in mesh.Faces)
                foreach (var tri in f.IsQuad ? new[] { new[] { f.A, f.B, f.C }, new[] { f.A, f.C, f.D } } : new[] { new[] { f.A, f.B, f.C } })
                {
                    var cut = new List<Point3d>();
                    for (int k = 0; k < 3; k++)
                    {
                        Point3d p = mesh.Vertices[tri[k]], q = mesh.Vertices[tri[(k + 1) % 3]];
                        double dp = plane.DistanceTo(p), dq = plane.DistanceTo(q);
                        if ((dp < 0) != (dq < 0)) cut.Add(p + (q - p) * (dp / (dp - dq)));
                    }
                    if (cut.Count == 2 && cut[0].DistanceTo(cut[1]) > 1e-12) pieces.Add(new LineCurve(cut[0], cut[1]));
                }
            return Curve.JoinCurves(pieces, 1e-6).Select(c => c.ToPolyline()).ToArray();
        }

        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance) =>
            CurveCurve(curve, new LineCurve(line), tolerance, overlapTolerance);

        /// <summary>Crossings of two curves' polyline forms (closest approach within the tolerance).</summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            // overlapTolerance is ignored and no overlap events are made, unlike RhinoCommon.
            // Crossings are found only between polyline segments, so a crossing on a curved span
            // lands at an approximate point and parameter.
            var a = curveA.Samples();
            var b = curveB.Samples();
            var events = new List<IntersectionEvent>();
            for (int i = 1; i < a.Count; i++)
                for (int j = 1; j < b.Count; j++)
                {
                    var la = new Line(a[i - 1].Value, a[i].Value);
                    var lb = new Line(b[j - 1].Value, b[j].Value);
                    if (!LineLine(la, lb, out double s, out double t)) continue;
                    if (s < -1e-9 || s > 1 + 1e-9 || t < -1e-9 || t > 1 + 1e-9) continue;
                    Point3d pa = la.PointAt(s), pb = lb.PointAt(t);
                    if (pa.DistanceTo(pb) > tolerance) continue;
                    if (events.Any(e => e.PointA.DistanceTo(pa) <= tolerance)) continue;
                    events.Add(new IntersectionEvent
                    {
                        PointA = pa, PointB = pb,
                        ParameterA = a[i - 1].Key + (a[i].Key - a[i - 1].Key) * s,
                        ParameterB = b[j - 1].Key + (b[j].Key - b[j - 1].Key) * t
                    });
                }
            return new CurveIntersections(events.OrderBy(e => e.ParameterA).ToList());
        }
    }
}
