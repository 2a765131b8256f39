// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): boundary representations, kept as planar faces with
// their outlines. Boxes and planar regions are real; anything that needs a NURBS kernel is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class BrepFace
    {
        internal BrepFace(Brep brep, Polyline outline) { Brep = brep; Outline = outline; }

        public Brep Brep { get; }
        internal Polyline Outline { get; private set; }
        public Curve OuterLoopCurve => new PolylineCurve(Outline);

        internal void Transform(Transform xform)
        {
            var o = Outline.Duplicate();
            o.Transform(xform);
            Outline = o;
        }
    }

    public class Brep : GeometryBase
    {
        private readonly List<BrepFace> _faces = new List<BrepFace>();

        public IList<BrepFace> Faces => _faces;
        public bool IsSolid => _faces.Count >= 4;

        internal void AddFace(Polyline outline) => _faces.Add(new BrepFace(this, outline));

        /// <summary>Each face's outline filled as a mesh.</summary>
        internal IEnumerable<Mesh> Meshes() => _faces.Select(f => Mesh.CreateFromClosedPolyline(f.Outline)).Where(m => m != null);

        public static Brep CreateFromBox(Box box) => CreateFromBox(box.GetCorners());

        public static Brep CreateFromBox(IEnumerable<Point3d> corners)
        {
            var c = corners.ToArray();
            var b = new Brep();
            foreach (var f in new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } })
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
