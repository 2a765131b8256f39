// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): boundary representations, kept as planar faces with
// their outlines. Boxes and planar regions are real; anything that needs a NURBS kernel is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A planar Brep face; its Brep is a copy of the face alone.</summary>
    public class BrepFace : Surface
    {
        internal BrepFace(Brep brep, Polyline outline) { Brep = brep; Outline = outline; }

        public Brep Brep { get; }
        internal Polyline Outline { get; private set; }
        public Curve OuterLoopCurve => new PolylineCurve(Outline);

        /// <summary>The face's plane: origin at its first corner, X along its first edge (the U direction), Z its normal.</summary>
        public bool TryGetPlane(out Plane plane)
        {
            bool planar = OuterLoopCurve.TryGetPlane(out plane);
            var u = Outline[1] - Outline[0];
            plane = new Plane(Outline[0], u, Vector3d.CrossProduct(plane.ZAxis, u));
            return planar;
        }

        /// <summary>The curve of a four-sided face along U (direction 0, from the first corner to the second) or V (direction 1,
        /// from the first corner to the last) at the given distance along the other direction; null for other faces.</summary>
        public Curve IsoCurve(int direction, double constantParameter)
        {
            if (Outline.Count != 5) return null;
            Point3d Along(Point3d a, Point3d b) => a + (b - a) * (constantParameter / Math.Max(1e-12, a.DistanceTo(b)));
            return direction == 0
                ? new LineCurve(Along(Outline[0], Outline[3]), Along(Outline[1], Outline[2]))
                : new LineCurve(Along(Outline[0], Outline[1]), Along(Outline[3], Outline[2]));
        }

        public override bool Transform(Transform xform)
        {
            var o = Outline.Duplicate();
            o.Transform(xform);
            Outline = o;
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Outline);
        public override GeometryBase Duplicate() => ToBrep().Faces[0];

        public override Brep ToBrep()
        {
            var b = new Brep();
            b.AddFace(Outline.Duplicate());
            return b;
        }
    }

    /// <summary>A Brep edge: the stand-in's faces are planar polygons, so every edge is a line.</summary>
    public class BrepEdge : LineCurve
    {
        internal BrepEdge(Line line) : base(line) { }
    }

    public class BrepVertex
    {
        internal BrepVertex(Point3d location) { Location = location; }
        public Point3d Location { get; }
    }

    namespace Collections
    {
        public class BrepFaceList : List<BrepFace> { }
        public class BrepVertexList : List<BrepVertex> { }
        public class BrepEdgeList : List<BrepEdge> { }
    }

    public enum BrepLoopType { Unknown, Outer, Inner, Slit, CurveOnSurface, PointOnSurface }

    /// <summary>A face's boundary loop; the stand-in's faces hold their outer loop only.</summary>
    public class BrepLoop
    {
        internal BrepLoop(BrepFace face, BrepLoopType type) { Face = face; LoopType = type; }

        public BrepFace Face { get; }
        public BrepLoopType LoopType { get; }
        public Curve To3dCurve() => Face.OuterLoopCurve;
    }

    /// <summary>Surfaces other than planar Brep faces are not part of this stand-in; only faces convert to a Brep.</summary>
    public abstract class Surface : GeometryBase
    {
        public virtual Brep ToBrep() => null;
    }

    /// <summary>A planar profile swept straight along its plane's normal; its Brep has a planar face per side and the caps.</summary>
    public class Extrusion : Surface
    {
        private Polyline _profile;
        private Vector3d _path;
        private readonly bool _capped;

        private Extrusion(Polyline profile, Vector3d path, bool capped) { _profile = profile; _path = path; _capped = capped; }

        /// <summary>Extrudes a planar curve by the height along the normal its direction winds around; null when not planar.</summary>
        public static Extrusion Create(Curve planarCurve, double height, bool cap)
        {
            if (planarCurve == null || !planarCurve.TryGetPlane(out Plane plane)) return null;
            return new Extrusion(planarCurve.ToPolyline(), plane.ZAxis * height, cap && planarCurve.IsClosed);
        }

        public override Brep ToBrep()
        {
            var b = new Brep();
            var top = _profile.Duplicate();
            top.Transform(Rhino.Geometry.Transform.Translation(_path));
            for (int i = 0; i + 1 < _profile.Count; i++)
                b.AddFace(new Polyline(new[] { _profile[i], _profile[i + 1], top[i + 1], top[i], _profile[i] }));
            if (_capped)
            {
                b.AddFace(new Polyline(Enumerable.Reverse(_profile)));
                b.AddFace(top);
            }
            return b;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => ToBrep().GetBoundingBox(accurate);

        public override bool Transform(Transform xform)
        {
            _path = xform * (_profile[0] + _path) - xform * _profile[0];
            _profile.Transform(xform);
            return true;
        }

        public override GeometryBase Duplicate() => new Extrusion(_profile.Duplicate(), _path, _capped);
    }

    public class Brep : GeometryBase
    {
        private readonly Collections.BrepFaceList _faces = new Collections.BrepFaceList();

        public Collections.BrepFaceList Faces => _faces;

        /// <summary>The distinct corners of the faces' outlines, in the order the faces run through them.</summary>
        public Collections.BrepVertexList Vertices
        {
            get
            {
                var list = new Collections.BrepVertexList();
                foreach (var p in _faces.SelectMany(f => f.Outline.Take(f.Outline.Count - 1)))
                    if (!list.Any(v => v.Location.DistanceTo(p) < 1e-9)) list.Add(new BrepVertex(p));
                return list;
            }
        }
        /// <summary>The distinct sides of the faces' outlines; a box's in Rhino's order: bottom, top, then upright edges.</summary>
        public Collections.BrepEdgeList Edges
        {
            get
            {
                var list = new Collections.BrepEdgeList();
                if (_boxCorners != null)
                {
                    for (int i = 0; i < 12; i++)
                        list.Add(new BrepEdge(i < 8 ? new Line(_boxCorners[i], _boxCorners[i / 4 * 4 + (i + 1) % 4]) : new Line(_boxCorners[i - 8], _boxCorners[i - 4])));
                    return list;
                }
                foreach (var e in _faces.SelectMany(f => f.Outline.GetSegments()))
                    if (!list.Any(o => Same(o.Line, e))) list.Add(new BrepEdge(e));
                return list;
            }
        }

        /// <summary>A box's corners (Box.GetCorners order) while the Brep is one.</summary>
        private Point3d[] _boxCorners;

        public IList<BrepLoop> Loops => _faces.Select(f => new BrepLoop(f, BrepLoopType.Outer)).ToList();

        /// <summary>The outline edges that belong to one face only, joined into curves.</summary>
        public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner)
        {
            if (!nakedOuter) return new Curve[0];
            var edges = _faces.SelectMany(f => f.Outline.GetSegments()).ToList();
            var naked = edges.Where(e => edges.Count(o => Same(o, e)) == 1).Select(e => (Curve)new LineCurve(e)).ToList();
            return naked.Count == 0 ? new Curve[0] : Curve.JoinCurves(naked);
        }

        /// <summary>Whether two segments join the same points, in either direction.</summary>
        private static bool Same(Line a, Line b) =>
            (a.From.DistanceTo(b.From) < 1e-9 && a.To.DistanceTo(b.To) < 1e-9) || (a.From.DistanceTo(b.To) < 1e-9 && a.To.DistanceTo(b.From) < 1e-9);

        internal void AddFace(Polyline outline) => _faces.Add(new BrepFace(this, outline));

        /// <summary>Each face's outline filled as a mesh.</summary>
        internal IEnumerable<Mesh> Meshes() => _faces.Select(f => Mesh.CreateFromClosedPolyline(f.Outline)).Where(m => m != null);

        public static Brep CreateFromBox(Box box) => CreateFromBox(box.GetCorners());

        /// <summary>Faces in Rhino's order: front, right, back, left, bottom, top.</summary>
        public static Brep CreateFromBox(IEnumerable<Point3d> corners)
        {
            var c = corners.ToArray();
            var b = new Brep { _boxCorners = c };
            foreach (var f in new[] { new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 }, new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 } })
                b.AddFace(new Polyline(f.Select(i => c[i]).Concat(new[] { c[f[0]] })));
            return b;
        }

        public static Brep CreateFromBox(BoundingBox box) => CreateFromBox(box.GetCorners());

        /// <summary>One planar face per closed planar curve.</summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var result = new List<Brep>();
            foreach (var c in inputLoops)
            {
                if (c == null || !c.IsClosed || !c.IsPlanar(Math.Max(tolerance, 1e-6))) continue;
                var b = new Brep();
                b.AddFace(c.ToPolyline());
                result.Add(b);
            }
            return result.Count == 0 ? null : result.ToArray();
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps(new[] { inputLoop }, tolerance);

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(_faces.SelectMany(f => f.Outline));

        public override bool Transform(Transform xform)
        {
            foreach (var f in _faces) f.Transform(xform);
            if (_boxCorners != null) _boxCorners = _boxCorners.Select(p => xform * p).ToArray();
            return true;
        }

        public override GeometryBase Duplicate() => DuplicateBrep();

        public Brep DuplicateBrep()
        {
            var b = new Brep { _boxCorners = _boxCorners?.ToArray() };
            foreach (var f in _faces) b.AddFace(f.Outline.Duplicate());
            return b;
        }
    }
}
