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

        public bool TryGetPlane(out Plane plane) => OuterLoopCurve.TryGetPlane(out plane);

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

    public class BrepVertex
    {
        internal BrepVertex(Point3d location) { Location = location; }
        public Point3d Location { get; }
    }

    namespace Collections
    {
        public class BrepFaceList : List<BrepFace> { }
        public class BrepVertexList : List<BrepVertex> { }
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
        public bool IsSolid => _faces.Count >= 4;
        public IList<BrepLoop> Loops => _faces.Select(f => new BrepLoop(f, BrepLoopType.Outer)).ToList();

        /// <summary>The outline edges that belong to one face only, joined into curves.</summary>
        public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner)
        {
            if (!nakedOuter) return new Curve[0];
            var edges = _faces.SelectMany(f => f.Outline.GetSegments()).ToList();
            bool Same(Line a, Line b) => (a.From.DistanceTo(b.From) < 1e-9 && a.To.DistanceTo(b.To) < 1e-9) || (a.From.DistanceTo(b.To) < 1e-9 && a.To.DistanceTo(b.From) < 1e-9);
            var naked = edges.Where(e => edges.Count(o => Same(o, e)) == 1).Select(e => (Curve)new LineCurve(e)).ToList();
            return naked.Count == 0 ? new Curve[0] : Curve.JoinCurves(naked);
        }

        internal void AddFace(Polyline outline) => _faces.Add(new BrepFace(this, outline));

        /// <summary>Each face's outline filled as a mesh.</summary>
        internal IEnumerable<Mesh> Meshes() => _faces.Select(f => Mesh.CreateFromClosedPolyline(f.Outline)).Where(m => m != null);

        public static Brep CreateFromBox(Box box) => CreateFromBox(box.GetCorners());

        /// <summary>Faces in Rhino's order: front, right, back, left, bottom, top.</summary>
        public static Brep CreateFromBox(IEnumerable<Point3d> corners)
        {
            var c = corners.ToArray();
            var b = new Brep();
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
            return true;
        }

        public override GeometryBase Duplicate() => DuplicateBrep();

        public Brep DuplicateBrep()
        {
            var b = new Brep();
            foreach (var f in _faces) b.AddFace(f.Outline.Duplicate());
            return b;
        }
    }
}
