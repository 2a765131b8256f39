// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): meshes with vertices, faces, colours and normals, and
// point clouds; simple creation is real, meshing of Breps is approximated from their outlines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
    public struct MeshFace
    {
        public int A, B, C, D;

        public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }

        public bool IsTriangle => C == D;
        public bool IsQuad => C != D;
        public int this[int index] => index == 0 ? A : index == 1 ? B : index == 2 ? C : D;
        public override string ToString() => IsQuad ? $"Q({A},{B},{C},{D})" : $"T({A},{B},{C})";
    }

    namespace Collections
    {
        public class MeshVertexList : IEnumerable<Point3f>
        {
            internal readonly List<Point3f> Items = new List<Point3f>();

            public int Count => Items.Count;
            public Point3f this[int index] { get => Items[index]; set => Items[index] = value; }
            public int Add(float x, float y, float z) { Items.Add(new Point3f(x, y, z)); return Items.Count - 1; }
            public int Add(double x, double y, double z) => Add((float)x, (float)y, (float)z);
            public int Add(Point3d vertex) => Add(vertex.X, vertex.Y, vertex.Z);
            public void AddVertices(IEnumerable<Point3d> vertices) { foreach (var v in vertices) Add(v); }
            public bool SetVertex(int index, Point3d vertex) { Items[index] = new Point3f((float)vertex.X, (float)vertex.Y, (float)vertex.Z); return true; }
            public Point3d[] ToPoint3dArray() => Items.Select(p => (Point3d)p).ToArray();
            public void Clear() => Items.Clear();
            public IEnumerator<Point3f> GetEnumerator() => Items.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public class MeshFaceList : IEnumerable<MeshFace>
        {
            internal readonly List<MeshFace> Items = new List<MeshFace>();

            public int Count => Items.Count;
            public MeshFace this[int index] { get => Items[index]; set => Items[index] = value; }
            public int AddFace(MeshFace face) { Items.Add(face); return Items.Count - 1; }
            public int AddFace(int a, int b, int c) => AddFace(new MeshFace(a, b, c));
            public int AddFace(int a, int b, int c, int d) => AddFace(new MeshFace(a, b, c, d));
            public void AddFaces(IEnumerable<MeshFace> faces) { foreach (var f in faces) AddFace(f); }
            public MeshFace GetFace(int index) => Items[index];

            public bool ConvertQuadsToTriangles()
            {
                var faces = Items.SelectMany(f => f.IsQuad ? new[] { new MeshFace(f.A, f.B, f.C), new MeshFace(f.A, f.C, f.D) } : new[] { f }).ToList();
                Items.Clear();
                Items.AddRange(faces);
                return true;
            }
            public void Clear() => Items.Clear();
            public IEnumerator<MeshFace> GetEnumerator() => Items.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public class MeshVertexColorList : IEnumerable<Color>
        {
            internal readonly List<Color> Items = new List<Color>();

            public int Count => Items.Count;
            public Color this[int index] { get => Items[index]; set => Items[index] = value; }
            public int Add(Color color) { Items.Add(color); return Items.Count - 1; }
            public int Add(int red, int green, int blue) => Add(Color.FromArgb(red, green, blue));
            public bool SetColor(int index, Color color)
            {
                while (Items.Count <= index) Items.Add(Color.Black);
                Items[index] = color;
                return true;
            }
            public void Clear() => Items.Clear();
            public IEnumerator<Color> GetEnumerator() => Items.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public class MeshVertexNormalList : IEnumerable<Vector3f>
        {
            internal readonly List<Vector3f> Items = new List<Vector3f>();

            public int Count => Items.Count;
            public Vector3f this[int index] => Items[index];
            public bool ComputeNormals() => Owner.ComputeNormals();
            internal Mesh Owner;
            public IEnumerator<Vector3f> GetEnumerator() => Items.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public class Mesh : GeometryBase
    {
        public Mesh() { Normals.Owner = this; }

        public Collections.MeshVertexList Vertices { get; } = new Collections.MeshVertexList();
        public Collections.MeshFaceList Faces { get; } = new Collections.MeshFaceList();
        public Collections.MeshVertexColorList VertexColors { get; } = new Collections.MeshVertexColorList();
        public Collections.MeshVertexNormalList Normals { get; } = new Collections.MeshVertexNormalList();

        public override bool IsValid => Vertices.Count > 0 && Faces.Count > 0 && Faces.All(f => f.A < Vertices.Count && f.B < Vertices.Count && f.C < Vertices.Count && f.D < Vertices.Count);

        public Vector3d FaceNormal(int faceIndex)
        {
            var f = Faces[faceIndex];
            Point3d a = Vertices[f.A], b = Vertices[f.B], c = Vertices[f.C], d = Vertices[f.D];
            var n = Vector3d.CrossProduct(c - a, d - b);
            if (f.IsTriangle) n = Vector3d.CrossProduct(b - a, c - a);
            n.Unitize();
            return n;
        }

        public bool ComputeNormals()
        {
            var sums = new Vector3d[Vertices.Count];
            for (int i = 0; i < Faces.Count; i++)
            {
                var n = FaceNormal(i);
                var f = Faces[i];
                foreach (var v in f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C }) sums[v] += n;
            }
            Normals.Items.Clear();
            foreach (var s in sums)
            {
                var n = s;
                n.Unitize();
                Normals.Items.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
            }
            return true;
        }

        public void Append(Mesh other)
        {
            if (other == null) return;
            int offset = Vertices.Count;
            bool colours = VertexColors.Count == Vertices.Count && other.VertexColors.Count == other.Vertices.Count;
            foreach (var v in other.Vertices) Vertices.Items.Add(v);
            foreach (var f in other.Faces) Faces.AddFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset);
            if (colours) VertexColors.Items.AddRange(other.VertexColors);
            else VertexColors.Items.Clear();
        }

        public void Append(IEnumerable<Mesh> meshes)
        {
            foreach (var m in meshes) Append(m);
        }

        /// <summary>Merges vertices that share a location (the stand-in welds every crease).</summary>
        public void Weld(double angleToleranceRadians)
        {
            var index = new Dictionary<Point3d, int>();
            var map = new int[Vertices.Count];
            var kept = new List<Point3f>();
            for (int i = 0; i < Vertices.Count; i++)
            {
                Point3d p = Vertices[i];
                if (!index.TryGetValue(p, out int k)) { index[p] = k = kept.Count; kept.Add(Vertices[i]); }
                map[i] = k;
            }
            if (kept.Count == Vertices.Count) return;
            var faces = Faces.Select(f => new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D])).ToList();
            Vertices.Items.Clear(); Vertices.Items.AddRange(kept);
            Faces.Items.Clear(); Faces.Items.AddRange(faces);
            VertexColors.Items.Clear();
            if (Normals.Count > 0) ComputeNormals();
        }

        public bool RebuildNormals() => ComputeNormals();

        /// <summary>Turns faces so that neighbours share edges in opposite directions.</summary>
        public int UnifyNormals()
        {
            int flipped = 0;
            var seen = new bool[Faces.Count];
            var edgeFaces = new Dictionary<long, List<int>>();
            long Key(int a, int b) => ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b);
            int[] Loop(MeshFace f) => f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
            for (int i = 0; i < Faces.Count; i++)
            {
                var l = Loop(Faces[i]);
                for (int k = 0; k < l.Length; k++)
                {
                    var key = Key(l[k], l[(k + 1) % l.Length]);
                    if (!edgeFaces.TryGetValue(key, out var list)) edgeFaces[key] = list = new List<int>();
                    list.Add(i);
                }
            }
            for (int start = 0; start < Faces.Count; start++)
            {
                if (seen[start]) continue;
                seen[start] = true;
                var queue = new Queue<int>(new[] { start });
                while (queue.Count > 0)
                {
                    int fi = queue.Dequeue();
                    var l = Loop(Faces[fi]);
                    for (int k = 0; k < l.Length; k++)
                    {
                        int a = l[k], b = l[(k + 1) % l.Length];
                        foreach (var ni in edgeFaces[Key(a, b)])
                        {
                            if (seen[ni]) continue;
                            seen[ni] = true;
                            var nl = Loop(Faces[ni]);
                            int ia = Array.IndexOf(nl, a);
                            if (nl[(ia + 1) % nl.Length] == b)
                            {
                                var f = Faces[ni];
                                Faces[ni] = f.IsQuad ? new MeshFace(f.A, f.D, f.C, f.B) : new MeshFace(f.A, f.C, f.B);
                                flipped++;
                            }
                            queue.Enqueue(ni);
                        }
                    }
                }
            }
            if (flipped > 0 && Normals.Count > 0) ComputeNormals();
            return flipped;
        }

        public bool Compact()
        {
            var used = Faces.SelectMany(f => new[] { f.A, f.B, f.C, f.D }).Distinct().OrderBy(i => i).ToList();
            var map = used.Select((old, i) => new { old, i }).ToDictionary(x => x.old, x => x.i);
            var vertices = used.Select(i => Vertices[i]).ToList();
            var colours = VertexColors.Count == Vertices.Count ? used.Select(i => VertexColors[i]).ToList() : new List<Color>();
            var faces = Faces.Select(f => new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D])).ToList();
            Vertices.Items.Clear(); Vertices.Items.AddRange(vertices);
            VertexColors.Items.Clear(); VertexColors.Items.AddRange(colours);
            Faces.Items.Clear(); Faces.Items.AddRange(faces);
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.Select(v => (Point3d)v));

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices.SetVertex(i, xform * (Point3d)Vertices[i]);
            if (Normals.Count > 0) ComputeNormals();
            return true;
        }

        public override GeometryBase Duplicate() => DuplicateMesh();

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.Append(this);
            if (VertexColors.Count == Vertices.Count) m.VertexColors.Items.AddRange(VertexColors);
            return m;
        }

        /// <summary>A grid of quads over a plane's rectangle.</summary>
        public static Mesh CreateFromPlane(Plane plane, Interval xInterval, Interval yInterval, int xCount, int yCount)
        {
            var m = new Mesh();
            for (int j = 0; j <= yCount; j++)
                for (int i = 0; i <= xCount; i++)
                    m.Vertices.Add(plane.PointAt(xInterval.ParameterAt((double)i / xCount), yInterval.ParameterAt((double)j / yCount)));
            for (int j = 0; j < yCount; j++)
                for (int i = 0; i < xCount; i++)
                {
                    int a = j * (xCount + 1) + i;
                    m.Faces.AddFace(a, a + 1, a + xCount + 2, a + xCount + 1);
                }
            return m;
        }

        /// <summary>A latitude/longitude mesh of a sphere.</summary>
        public static Mesh CreateFromSphere(Sphere sphere, int xCount, int yCount)
        {
            var m = new Mesh();
            for (int j = 0; j <= yCount; j++)
            {
                double lat = -Math.PI / 2 + Math.PI * j / yCount;
                for (int i = 0; i <= xCount; i++)
                {
                    double lon = 2 * Math.PI * i / xCount;
                    m.Vertices.Add(sphere.Center + new Vector3d(Math.Cos(lat) * Math.Cos(lon), Math.Cos(lat) * Math.Sin(lon), Math.Sin(lat)) * sphere.Radius);
                }
            }
            for (int j = 0; j < yCount; j++)
                for (int i = 0; i < xCount; i++)
                {
                    int a = j * (xCount + 1) + i;
                    m.Faces.AddFace(a, a + 1, a + xCount + 2, a + xCount + 1);
                }
            return m;
        }

        /// <summary>Fills a closed polyline: a fan of triangles from its centre (exact for convex outlines).</summary>
        public static Mesh CreateFromClosedPolyline(Polyline polyline)
        {
            if (polyline == null || !polyline.IsClosed) return null;
            var m = new Mesh();
            var pts = polyline.Take(polyline.Count - 1).ToList();
            m.Vertices.Add(new Polyline(pts).CenterPoint());
            m.Vertices.AddVertices(pts);
            for (int i = 0; i < pts.Count; i++) m.Faces.AddFace(0, 1 + i, 1 + (i + 1) % pts.Count);
            return m;
        }

        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters) => brep?.Meshes().ToArray() ?? new Mesh[0];
    }

    public class MeshingParameters
    {
        public static MeshingParameters Default => new MeshingParameters();
        public static MeshingParameters FastRenderMesh => new MeshingParameters();
        public static MeshingParameters QualityRenderMesh => new MeshingParameters();
        public static MeshingParameters Coarse => new MeshingParameters();
        public static MeshingParameters Smooth => new MeshingParameters();
    }

    public class PointCloudItem
    {
        public Point3d Location { get; set; }
        public Color Color { get; set; }
    }

    public class PointCloud : GeometryBase, IEnumerable<PointCloudItem>
    {
        private readonly List<PointCloudItem> _items = new List<PointCloudItem>();

        public PointCloud() { }
        public PointCloud(IEnumerable<Point3d> points) { foreach (var p in points) Add(p); }

        public int Count => _items.Count;
        public PointCloudItem this[int index] => _items[index];
        public bool ContainsColors => _items.Any(i => !i.Color.IsEmpty);
        public void Add(Point3d point) => _items.Add(new PointCloudItem { Location = point });
        public void Add(Point3d point, Color color) => _items.Add(new PointCloudItem { Location = point, Color = color });
        public void AddRange(IEnumerable<Point3d> points) { foreach (var p in points) Add(p); }
        public void Merge(PointCloud other) { foreach (var i in other._items) _items.Add(new PointCloudItem { Location = i.Location, Color = i.Color }); }
        public Point3d[] GetPoints() => _items.Select(i => i.Location).ToArray();
        public Color[] GetColors() => _items.Select(i => i.Color).ToArray();
        public void ClearColors() { foreach (var i in _items) i.Color = Color.Empty; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(GetPoints());

        public override bool Transform(Transform xform)
        {
            foreach (var i in _items) i.Location = xform * i.Location;
            return true;
        }

        public override GeometryBase Duplicate()
        {
            var c = new PointCloud();
            foreach (var i in _items) c._items.Add(new PointCloudItem { Location = i.Location, Color = i.Color });
            return c;
        }

        public IEnumerator<PointCloudItem> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
