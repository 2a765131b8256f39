// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): space morphs, which move every point of a geometry for real.
using System.Linq;

namespace Rhino.Geometry
{
    public abstract class SpaceMorph
    {
        public abstract Point3d MorphPoint(Point3d point);

        public bool PreserveStructure { get; set; }
        public bool QuickPreview { get; set; }
        public double Tolerance { get; set; } = 0.001;

        /// <summary>Moves the points of points, polylines (densified first), NURBS control points, line ends, meshes and point clouds.</summary>
        public bool Morph(GeometryBase geometry)
        {
            switch (geometry)
            {
                case Point p: p.Location = MorphPoint(p.Location); return true;
                case Mesh m:
                    for (int i = 0; i < m.Vertices.Count; i++) m.Vertices.SetVertex(i, MorphPoint(m.Vertices[i]));
                    if (m.Normals.Count > 0) m.ComputeNormals();
                    return true;
                case PointCloud c:
                    for (int i = 0; i < c.Count; i++) c[i].Location = MorphPoint(c[i].Location);
                    return true;
                case PolylineCurve pc:
                    pc.SetPoints(((PolylineCurve)MorphCurve(pc)).ToPolyline());
                    return true;
                case NurbsCurve nc:
                    nc.MoveControlPoints(MorphPoint);
                    return true;
                case LineCurve lc:
                    lc.Line = new Line(MorphPoint(lc.Line.From), MorphPoint(lc.Line.To));
                    return true;
                default: return false;
            }
        }

        /// <summary>A curve's morphed copy: its polyline form, densified so that bends follow the morph.</summary>
        public Curve MorphCurve(Curve curve)
        {
            var pts = curve.ToPolyline();
            var dense = new Polyline();
            for (int i = 0; i < pts.Count - 1; i++)
                for (int k = 0; k < 16; k++) dense.Add(new Line(pts[i], pts[i + 1]).PointAt(k / 16.0));
            if (pts.Count > 0) dense.Add(pts[pts.Count - 1]);
            return new PolylineCurve(dense.Select(MorphPoint));
        }
    }
}
