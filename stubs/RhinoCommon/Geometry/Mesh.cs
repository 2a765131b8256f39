// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): meshes with vertices, faces, colours and normals, and
// point clouds; simple creation is real, meshing of Breps is approximated from their outlines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Keeps meshes as plain lists of vertices, faces, colours and normals. Each list holds its
    /// owning Mesh, so list calls such as CombineIdentical, CullUnused and ComputeFaceNormals hand
    /// their work to Mesh methods. Editing methods rebuild the vertex, face and colour lists
    /// together and recompute vertex normals only when some already exist. Several RhinoCommon
    /// arguments are accepted but ignored here. CreateFromBrep returns whatever the Brep's Meshes
    /// method gives instead of running a mesher.
    /// </summary>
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
            public void AddVertices(IEnumerable<Point3f> vertices) => Items.AddRange(vertices);
            public int Capacity { get => Items.Capacity; set => Items.Capacity = Math.Max(value, Items.Count); }
            public Point3d Point3dAt(int index) => Items[index];

            /// <summary>Moves vertices closer than the distance onto the first of them; returns how many moved.</summary>
            public int Align(double distance)
            {
                var cells = new Dictionary<(long, long, long), List<int>>();
                (long, long, long) Cell(Point3d p) => ((long)Math.Floor(p.X / distance), (long)Math.Floor(p.Y / distance), (long)Math.Floor(p.Z / distance));
                int moved = 0;
                for (int i = 0; i < Items.Count; i++)
                {
                    Point3d p = Items[i];
                    var c = Cell(p);
                    int target = -1;
                    for (long x = c.Item1 - 1; x <= c.Item1 + 1 && target < 0; x++)
                        for (long y = c.Item2 - 1; y <= c.Item2 + 1 && target < 0; y++)
                            for (long z = c.Item3 - 1; z <= c.Item3 + 1 && target < 0; z++)
                                if (cells.TryGetValue((x, y, z), out var list))
                                    foreach (var k in list) if (((Point3d)Items[k]).DistanceTo(p) < distance) { target = k; break; }
                    if (target >= 0) { if (!Items[i].Equals(Items[target])) moved++; Items[i] = Items[target]; continue; }
                    if (!cells.TryGetValue(c, out var own)) cells[c] = own = new List<int>();
                    own.Add(i);
                }
                return moved;
            }
            internal Mesh Owner;

            /// <summary>Merges vertices that share a location.</summary>
            public bool CombineIdentical(bool ignoreNormals, bool ignoreColors)
            {
                // ignoreNormals and ignoreColors have no effect here. Vertices merge by position
                // alone through Weld, whose angle is also ignored, whereas RhinoCommon compares
                // normals and colours unless told not to.
                int before = Count;
                Owner.Weld(Math.PI);
                return Count < before;
            }

            /// <summary>Removes the vertices no face uses; returns how many.</summary>
            public int CullUnused()
            {
                int before = Count;
                Owner.Compact();
                return before - Count;
            }
            public bool SetVertex(int index, Point3d vertex) { Items[index] = new Point3f((float)vertex.X, (float)vertex.Y, (float)vertex.Z); return true; }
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
            public int Capacity { get => Items.Capacity; set => Items.Capacity = Math.Max(value, Items.Count); }
            internal Mesh Owner;
            public void RemoveAt(int index) => Items.RemoveAt(index);

            public Point3d GetFaceCenter(int index)
            {
                var f = Items[index];
                var ids = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                var sum = Vector3d.Zero;
                foreach (var i in ids) sum += new Vector3d(Owner.Vertices[i]);
                return new Point3d(sum / ids.Length);
            }

            /// <summary>Joins pairs of neighbouring triangles whose normals differ by less than the angle into quads.</summary>
            public bool ConvertTrianglesToQuads(double angleToleranceRadians, double minimumDiagonalLengthRatio)
            {
                // minimumDiagonalLengthRatio is ignored, so a pair is never refused for a short
                // diagonal as RhinoCommon can; only the normal angle decides.
                var used = new bool[Count];
                var edgeFace = new Dictionary<(int, int), int>();
                for (int i = 0; i < Count; i++)
                    if (Items[i].IsTriangle)
                    {
                        var f = Items[i];
                        edgeFace[(f.A, f.B)] = i; edgeFace[(f.B, f.C)] = i; edgeFace[(f.C, f.A)] = i;
                    }
                var result = new List<MeshFace>();
                for (int i = 0; i < Count; i++)
                {
                    if (used[i]) continue;
                    var f = Items[i];
                    used[i] = true;
                    if (f.IsQuad) { result.Add(f); continue; }
                    int[] v = { f.A, f.B, f.C };
                    bool merged = false;
                    for (int k = 0; k < 3 && !merged; k++)
                    {
                        int a = v[k], b = v[(k + 1) % 3], c = v[(k + 2) % 3];
                        if (!edgeFace.TryGetValue((b, a), out int j) || used[j]) continue;
                        var g = Items[j];
                        int d = g.A != a && g.A != b ? g.A : g.B != a && g.B != b ? g.B : g.C;
                        double angle = Vector3d.VectorAngle(Owner.FaceNormal(i), Owner.FaceNormal(j));
                        if (angle > angleToleranceRadians) continue;
                        used[j] = true;
                        result.Add(new MeshFace(a, d, b, c));
                        merged = true;
                    }
                    if (!merged) result.Add(f);
                }
                bool changed = result.Count < Count;
                Items.Clear();
                Items.AddRange(result);
                return changed;
            }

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
            public bool SetColor(MeshFace face, Color color)
            {
                foreach (var i in face.IsQuad ? new[] { face.A, face.B, face.C, face.D } : new[] { face.A, face.B, face.C }) SetColor(i, color);
                return true;
            }
            public bool CreateMonotoneMesh(Color baseColor)
            {
                Items.Clear();
                for (int i = 0; i < Owner.Vertices.Count; i++) Items.Add(baseColor);
                return true;
            }
            internal Mesh Owner;
            public void Clear() => Items.Clear();
            public IEnumerator<Color> GetEnumerator() => Items.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public class MeshFaceNormalList
        {
            internal readonly List<Vector3f> Items = new List<Vector3f>();
            internal Mesh Owner;

            public int Count => Items.Count;
            public Vector3f this[int index] => Items[index];

            public bool ComputeFaceNormals()
            {
                Items.Clear();
                for (int i = 0; i < Owner.Faces.Count; i++)
                {
                    var n = Owner.FaceNormal(i);
                    Items.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
                }
                return true;
            }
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
        public Mesh() { Normals.Owner = this; Vertices.Owner = this; Faces.Owner = this; VertexColors.Owner = this; FaceNormals.Owner = this; }

        public Collections.MeshFaceNormalList FaceNormals { get; } = new Collections.MeshFaceNormalList();

        public Collections.MeshVertexList Vertices { get; } = new Collections.MeshVertexList();
        public Collections.MeshFaceList Faces { get; } = new Collections.MeshFaceList();
        public Collections.MeshVertexColorList VertexColors { get; } = new Collections.MeshVertexColorList();
        public Collections.MeshVertexNormalList Normals { get; } = new Collections.MeshVertexNormalList();

        /// <summary>
        /// Only the counts and the upper bound of each face index are checked here, fewer tests
        /// than RhinoCommon's validity check makes.
        /// </summary>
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
            // angleToleranceRadians is ignored, so every set of vertices at one location merges
            // and creases are smoothed. RhinoCommon welds only where the faces' normals differ by
            // less than the angle.
            var index = new Dictionary<Point3d, int>();
            var map = new int[Vertices.Count];
            var kept = new List<Point3f>();
            var keptColours = new List<Color>();
            bool coloured = VertexColors.Count == Vertices.Count;
            for (int i = 0; i < Vertices.Count; i++)
            {
                Point3d p = Vertices[i];
                if (!index.TryGetValue(p, out int k))
                {
                    index[p] = k = kept.Count;
                    kept.Add(Vertices[i]);
                    if (coloured) keptColours.Add(VertexColors[i]);
                }
                map[i] = k;
            }
            if (kept.Count == Vertices.Count) return;
            var faces = Faces.Select(f => new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D])).ToList();
            Vertices.Items.Clear(); Vertices.Items.AddRange(kept);
            Faces.Items.Clear(); Faces.Items.AddRange(faces);
            VertexColors.Items.Clear(); VertexColors.Items.AddRange(keptColours);
            if (Normals.Count > 0) ComputeNormals();
        }

        /// <summary>Gives every face its own vertices (colours copied along).</summary>
        public void Unweld(double angleToleranceRadians, bool modifyNormals)
        {
            // angleToleranceRadians and modifyNormals are ignored. Every face gets its own
            // vertices, whereas RhinoCommon splits only edges whose faces meet at more than the
            // angle.
            var vertices = new List<Point3f>();
            var colours = new List<Color>();
            bool hasColours = VertexColors.Count == Vertices.Count;
            var faces = new List<MeshFace>();
            foreach (var f in Faces)
            {
                var ids = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                int start = vertices.Count;
                foreach (var i in ids) { vertices.Add(Vertices[i]); if (hasColours) colours.Add(VertexColors[i]); }
                faces.Add(f.IsQuad ? new MeshFace(start, start + 1, start + 2, start + 3) : new MeshFace(start, start + 1, start + 2));
            }
            Vertices.Items.Clear(); Vertices.Items.AddRange(vertices);
            VertexColors.Items.Clear(); VertexColors.Items.AddRange(colours);
            Faces.Items.Clear(); Faces.Items.AddRange(faces);
            if (Normals.Count > 0) ComputeNormals();
        }

        /// <summary>Reverses the faces' orientation; normals follow.</summary>
        public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation)
        {
            // vertexNormals and faceNormals are ignored here, unlike RhinoCommon, which flips each
            // independently. Normals are recomputed from the faces, so with faceOrientation false
            // nothing turns.
            if (faceOrientation)
                for (int i = 0; i < Faces.Count; i++)
                {
                    var f = Faces[i];
                    Faces[i] = f.IsQuad ? new MeshFace(f.A, f.D, f.C, f.B) : new MeshFace(f.A, f.C, f.B);
                }
            if (Normals.Count > 0) ComputeNormals();
        }

        private static int[] Loop(MeshFace f) => f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };

        /// <summary>The edges used by one face only, as (from, to) in that face's direction.</summary>
        private List<(int, int)> NakedEdges(IEnumerable<int> faceIndices)
        {
            var directed = new HashSet<(int, int)>();
            foreach (var i in faceIndices)
            {
                var l = Loop(Faces[i]);
                for (int k = 0; k < l.Length; k++) directed.Add((l[k], l[(k + 1) % l.Length]));
            }
            return directed.Where(e => !directed.Contains((e.Item2, e.Item1))).ToList();
        }

        /// <summary>A copy moved along the direction (or each vertex normal when it is zero); solidified, the two are
        /// joined by walls along the naked edges.</summary>
        public Mesh Offset(double distance, bool solidify, Vector3d direction)
        {
            var normals = new Mesh();
            normals.Append(this);
            normals.ComputeNormals();
            var dir = direction;
            dir.Unitize();
            var offset = DuplicateMesh();
            for (int i = 0; i < Vertices.Count; i++)
                offset.Vertices.SetVertex(i, (Point3d)Vertices[i] + (direction.IsZero ? (Vector3d)normals.Normals[i] : dir) * distance);
            if (!solidify) return offset;
            var solid = DuplicateMesh();
            solid.Flip(true, true, true);
            int n = Vertices.Count;
            solid.Append(offset);
            foreach (var (a, b) in NakedEdges(Enumerable.Range(0, Faces.Count))) solid.Faces.AddFace(a, b, b + n, a + n);
            if (solid.Normals.Count > 0) solid.ComputeNormals();
            return solid;
        }

        /// <summary>Replaces every connected group of coplanar faces whose outline is one loop by a triangulation of
        /// that outline (its straight-through vertices dropped).</summary>
        public bool MergeAllCoplanarFaces(double tolerance)
        {
            bool merged = false;
            var edgeFaces = new Dictionary<(int, int), List<int>>();
            for (int i = 0; i < Faces.Count; i++)
            {
                var l = Loop(Faces[i]);
                for (int k = 0; k < l.Length; k++)
                {
                    var key = (Math.Min(l[k], l[(k + 1) % l.Length]), Math.Max(l[k], l[(k + 1) % l.Length]));
                    if (!edgeFaces.TryGetValue(key, out var list)) edgeFaces[key] = list = new List<int>();
                    list.Add(i);
                }
            }
            var group = new int[Faces.Count];
            for (int i = 0; i < group.Length; i++) group[i] = -1;
            var newFaces = new List<MeshFace>();
            for (int seed = 0; seed < Faces.Count; seed++)
            {
                if (group[seed] >= 0) continue;
                var plane = new Plane(Vertices[Faces[seed].A], FaceNormal(seed));
                var members = new List<int> { seed };
                group[seed] = seed;
                for (int q = 0; q < members.Count; q++)
                {
                    var l = Loop(Faces[members[q]]);
                    for (int k = 0; k < l.Length; k++)
                        foreach (var j in edgeFaces[(Math.Min(l[k], l[(k + 1) % l.Length]), Math.Max(l[k], l[(k + 1) % l.Length]))])
                            if (group[j] < 0 && FaceNormal(j) * plane.ZAxis > 0.999 && Loop(Faces[j]).All(v => Math.Abs(plane.DistanceTo(Vertices[v])) <= tolerance))
                            {
                                group[j] = seed;
                                members.Add(j);
                            }
                }
                var outline = members.Count > 1 ? OutlineLoop(NakedEdges(members)) : null;
                var triangles = outline == null ? null : Triangulate(outline, plane);
                if (triangles == null) { newFaces.AddRange(members.Select(m => Faces[m])); continue; }
                newFaces.AddRange(triangles);
                merged |= triangles.Count < members.Count;
            }
            Faces.Items.Clear();
            Faces.Items.AddRange(newFaces);
            if (Normals.Count > 0) ComputeNormals();
            return merged;
        }

        /// <summary>The outlines of the mesh seen along the plane's normal: its naked-edge loops flattened onto the plane
        /// (faces that overlap in that view are not united).</summary>
        public Polyline[] GetOutlines(Plane plane)
        {
            var edges = NakedEdges(Enumerable.Range(0, Faces.Count)).Select(e => (Curve)new LineCurve(plane.ClosestPoint(Vertices[e.Item1]), plane.ClosestPoint(Vertices[e.Item2])));
            return Curve.JoinCurves(edges, 1e-6).Select(c => c.ToPolyline()).ToArray();
        }

        /// <summary>Chains naked edges into one loop; null when they make more than one.</summary>
        private static List<int> OutlineLoop(List<(int, int)> edges)
        {
            var next = new Dictionary<int, int>();
            foreach (var (a, b) in edges)
            {
                if (next.ContainsKey(a)) return null;
                next[a] = b;
            }
            var loop = new List<int> { edges[0].Item1 };
            while (next.TryGetValue(loop[loop.Count - 1], out int v) && v != loop[0] && loop.Count <= edges.Count) loop.Add(v);
            return loop.Count == edges.Count ? loop : null;
        }

        /// <summary>Ear-clips a loop of vertices (counter-clockwise about the plane's normal), skipping straight-through ones.</summary>
        private List<MeshFace> Triangulate(List<int> loop, Plane plane)
        {
            Point2d P(int v) { plane.ClosestParameter(Vertices[v], out double u, out double w); return new Point2d(u, w); }
            double Cross(Point2d a, Point2d b, Point2d c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
            var ring = loop.Where((v, k) => Math.Abs(Cross(P(loop[(k + loop.Count - 1) % loop.Count]), P(v), P(loop[(k + 1) % loop.Count]))) > 1e-9).ToList();
            var result = new List<MeshFace>();
            while (ring.Count > 3)
            {
                bool clipped = false;
                for (int k = 0; k < ring.Count && !clipped; k++)
                {
                    int a = ring[(k + ring.Count - 1) % ring.Count], b = ring[k], c = ring[(k + 1) % ring.Count];
                    if (Cross(P(a), P(b), P(c)) <= 0) continue;
                    if (ring.Any(v => v != a && v != b && v != c && Cross(P(a), P(b), P(v)) >= 0 && Cross(P(b), P(c), P(v)) >= 0 && Cross(P(c), P(a), P(v)) >= 0)) continue;
                    result.Add(new MeshFace(a, b, c));
                    ring.RemoveAt(k);
                    clipped = true;
                }
                if (!clipped) return null;
            }
            if (ring.Count == 3) result.Add(new MeshFace(ring[0], ring[1], ring[2]));
            return result;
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
            // Vertex normals are recomputed from the faces rather than transformed with the
            // vertices, so any custom normals are lost.
            for (int i = 0; i < Vertices.Count; i++) Vertices.SetVertex(i, xform * (Point3d)Vertices[i]);
            if (Normals.Count > 0) ComputeNormals();
            return true;
        }

        public override GeometryBase Duplicate() => DuplicateMesh();

        public Mesh DuplicateMesh()
        {
            var m = new Mesh();
            m.Append(this);
            return m;
        }

        /// <summary>A grid of quads over a plane's rectangle.</summary>
        public static Mesh CreateFromPlane(Plane plane, Interval xInterval, Interval yInterval, int xCount, int yCount)
        {
            var m = new Mesh();
            for (int j = 0; j <= yCount; j++)
                for (int i = 0; i <= xCount; i++)
                    m.Vertices.Add(plane.PointAt(xInterval.ParameterAt((double)i / xCount), yInterval.ParameterAt((double)j / yCount)));
            m.AddGridFaces(xCount, yCount);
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
            m.AddGridFaces(xCount, yCount);
            return m;
        }

        /// <summary>Quads over a grid of (xCount + 1) x (yCount + 1) vertices laid out row by row.</summary>
        private void AddGridFaces(int xCount, int yCount)
        {
            for (int j = 0; j < yCount; j++)
                for (int i = 0; i < xCount; i++)
                {
                    int a = j * (xCount + 1) + i;
                    Faces.AddFace(a, a + 1, a + xCount + 2, a + xCount + 1);
                }
        }

        /// <summary>Fills a closed planar polyline with triangles (ear clipping; a fan from its centre when that fails).</summary>
        public static Mesh CreateFromClosedPolyline(Polyline polyline)
        {
            if (polyline == null || !polyline.IsClosed) return null;
            var m = new Mesh();
            var pts = polyline.Take(polyline.Count - 1).ToList();
            var normal = Vector3d.Zero;
            for (int i = 0; i < pts.Count; i++) normal += Vector3d.CrossProduct(new Vector3d(pts[i]), new Vector3d(pts[(i + 1) % pts.Count]));
            m.Vertices.AddVertices(pts);
            var triangles = normal.Length > 0 ? m.Triangulate(Enumerable.Range(0, pts.Count).ToList(), new Plane(pts[0], normal)) : null;
            if (triangles != null && triangles.Count > 0) { m.Faces.AddFaces(triangles); return m; }
            m.Vertices.Clear();
            m.Vertices.Add(new Polyline(pts).CenterPoint());
            m.Vertices.AddVertices(pts);
            for (int i = 0; i < pts.Count; i++) m.Faces.AddFace(0, 1 + i, 1 + (i + 1) % pts.Count);
            return m;
        }

        /// <summary>
        /// meshingParameters is ignored, so every setting gives the same meshes.
        /// </summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters) => brep?.Meshes().ToArray() ?? new Mesh[0];
    }

    public class MeshingParameters
    {
        public bool JaggedSeams { get; set; }
        public int GridMinCount { get; set; }
        public int GridMaxCount { get; set; }
        public double GridAspectRatio { get; set; }
        public double MinimumEdgeLength { get; set; }
        public double MaximumEdgeLength { get; set; }
        public bool SimplePlanes { get; set; }
        public bool RefineGrid { get; set; }
        public double GridAngle { get; set; }
        public double RefineAngle { get; set; }
        public static MeshingParameters Default => new MeshingParameters();
        /// <summary>
        /// Smooth gives the same blank settings as Default here, whereas in RhinoCommon it is a
        /// finer preset.
        /// </summary>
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
        public void Add(Point3d point) => _items.Add(new PointCloudItem { Location = point });
        public void Add(Point3d point, Color color) => _items.Add(new PointCloudItem { Location = point, Color = color });
        public void AddRange(IEnumerable<Point3d> points) { foreach (var p in points) Add(p); }
        public void Merge(PointCloud other) { foreach (var i in other._items) _items.Add(new PointCloudItem { Location = i.Location, Color = i.Color }); }
        public Point3d[] GetPoints() => _items.Select(i => i.Location).ToArray();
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
