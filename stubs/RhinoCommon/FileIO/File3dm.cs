// Stand-in for RhinoCommon's 3dm file io (Rhino's file format belongs to the CAD host): a File3dm reads and writes
// the stand-in's own text format, one record a line: layers, objects (points, polyline forms of curves, meshes,
// planar Breps, point clouds, text dots) and block definitions with their user dictionaries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    public class File3dmObject
    {
        internal File3dmObject(Guid id, GeometryBase geometry, ObjectAttributes attributes) { Id = id; Geometry = geometry; Attributes = attributes; }
        public Guid Id { get; }
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
    }

    public class File3dmObjectTable : IEnumerable<File3dmObject>
    {
        internal readonly List<File3dmObject> Items = new List<File3dmObject>();

        public int Count => Items.Count;
        public File3dmObject FindId(Guid id) => Items.FirstOrDefault(o => o.Id == id);

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null) return Guid.Empty;
            var obj = new File3dmObject(Guid.NewGuid(), geometry.Duplicate(), attributes?.Duplicate() ?? new ObjectAttributes());
            Items.Add(obj);
            return obj.Id;
        }

        public IEnumerator<File3dmObject> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class File3dmLayerTable : IEnumerable<Layer>
    {
        internal readonly List<Layer> Items = new List<Layer>();

        public int Count => Items.Count;

        public int AddLayer(string name, System.Drawing.Color color)
        {
            var layer = new Layer { Name = name, Color = color, Index = Items.Count };
            Items.Add(layer);
            return layer.Index;
        }

        public IEnumerator<Layer> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class File3dmInstanceDefinitionTable : IEnumerable<InstanceDefinitionGeometry>
    {
        private readonly File3dm _file;
        internal readonly List<InstanceDefinitionGeometry> Items = new List<InstanceDefinitionGeometry>();

        internal File3dmInstanceDefinitionTable(File3dm file) { _file = file; }

        public int Count => Items.Count;
        public InstanceDefinitionGeometry this[int index] => Items[index];

        /// <summary>A definition whose geometry is added to the file's objects, moved so the base point is the origin.</summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry)
        {
            if (string.IsNullOrWhiteSpace(name) || geometry == null) return -1;
            var definition = new InstanceDefinitionGeometry { Name = name, Description = description ?? "" };
            foreach (var g in geometry.Where(g => g != null))
            {
                var copy = g.Duplicate();
                copy.Transform(Transform.Translation(Point3d.Origin - basePoint));
                definition.ObjectIds.Add(_file.Objects.Add(copy, null));
            }
            Items.Add(definition);
            return Items.Count - 1;
        }

        public IEnumerator<InstanceDefinitionGeometry> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class File3dm : IDisposable
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public File3dm() { AllInstanceDefinitions = new File3dmInstanceDefinitionTable(this); }

        public File3dmObjectTable Objects { get; } = new File3dmObjectTable();
        public File3dmLayerTable AllLayers { get; } = new File3dmLayerTable();
        public File3dmInstanceDefinitionTable AllInstanceDefinitions { get; }

        /// <summary>
        /// Dispose has an empty body here, while in RhinoCommon it frees the native file data.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Here version only fills the header line, while in RhinoCommon it selects which 3dm
        /// format version is written.
        /// </summary>
        public bool Write(string path, int version)
        {
            var lines = new List<string> { "File3dm " + version.ToString(Inv) };
            lines.AddRange(AllLayers.Items.Select(l => $"LAYER {Esc(l.Name)} {l.Color.ToArgb()}"));
            foreach (var o in Objects.Items)
            {
                var geometry = WriteGeometry(o.Geometry);
                if (geometry != null) lines.Add($"OBJECT {o.Id} {o.Attributes.LayerIndex} {Esc(o.Attributes.Name ?? "")} {geometry}");
            }
            foreach (var d in AllInstanceDefinitions.Items)
            {
                lines.Add($"IDEF {Esc(d.Name)} {Esc(d.Description)} {string.Join(",", d.ObjectIds)}");
                foreach (var kv in d.UserDictionary)
                    lines.Add($"USER {(kv.Value is int ? "int" : "string")} {Esc(kv.Key)} {Esc(Convert.ToString(kv.Value, Inv))}");
            }
            // A write failure throws from File.WriteAllLines rather than giving false as
            // RhinoCommon's Write does.
            File.WriteAllLines(path, lines);
            return true;
        }

        public static File3dm Read(string path)
        {
            if (!File.Exists(path)) return null;
            var lines = File.ReadAllLines(path);
            if (lines.Length == 0 || !lines[0].StartsWith("File3dm ")) return null;
            var file = new File3dm();
            InstanceDefinitionGeometry definition = null;
            foreach (var line in lines.Skip(1))
            {
                var f = line.Split(' ');
                switch (f[0])
                {
                    case "LAYER":
                        file.AllLayers.AddLayer(Unesc(f[1]), System.Drawing.Color.FromArgb(int.Parse(f[2], Inv)));
                        break;
                    case "OBJECT":
                        var geometry = ReadGeometry(f, 4);
                        if (geometry != null)
                            file.Objects.Items.Add(new File3dmObject(Guid.Parse(f[1]), geometry, new ObjectAttributes { LayerIndex = int.Parse(f[2], Inv), Name = Unesc(f[3]) }));
                        break;
                    case "IDEF":
                        definition = new InstanceDefinitionGeometry { Name = Unesc(f[1]), Description = Unesc(f[2]) };
                        if (f.Length > 3 && f[3].Length > 0) definition.ObjectIds.AddRange(f[3].Split(',').Select(Guid.Parse));
                        file.AllInstanceDefinitions.Items.Add(definition);
                        break;
                    case "USER":
                        if (f[1] == "int") definition?.UserDictionary.Set(Unesc(f[2]), int.Parse(Unesc(f[3]), Inv));
                        else definition?.UserDictionary.Set(Unesc(f[2]), Unesc(f[3]));
                        break;
                }
            }
            return file;
        }

        private static string Esc(string s) => Uri.EscapeDataString(s ?? "");
        private static string Unesc(string s) => Uri.UnescapeDataString(s);
        private static string Pts(IEnumerable<Point3d> points) => string.Join(" ", points.Select(p => string.Format(Inv, "{0:R} {1:R} {2:R}", p.X, p.Y, p.Z)));

        private static string WriteGeometry(GeometryBase g)
        {
            switch (g)
            {
                case Rhino.Geometry.Point p: return "point " + Pts(new[] { p.Location });
                case Curve c: var pl = c.ToPolyline(); return $"curve {pl.Count} {Pts(pl)}";
                case Mesh m:
                    var colours = m.VertexColors.Count == m.Vertices.Count ? m.VertexColors.Select(x => x.ToArgb().ToString(Inv)) : new string[0];
                    return $"mesh {m.Vertices.Count} {Pts(m.Vertices.Select(v => (Point3d)v))} {m.Faces.Count} " +
                           string.Join(" ", m.Faces.Select(x => $"{x.A} {x.B} {x.C} {x.D}")) + $" {colours.Count()} {string.Join(" ", colours)}";
                case Brep b: return $"brep {b.Faces.Count} " + string.Join(" ", b.Faces.Select(x => $"{x.Outline.Count} {Pts(x.Outline)}"));
                case PointCloud pc: return $"cloud {pc.Count} {Pts(pc.GetPoints())}";
                case TextDot d: return $"dot {Pts(new[] { d.Point })} {Esc(d.Text)}";
                default: return null;
            }
        }

        private static GeometryBase ReadGeometry(string[] f, int at)
        {
            int i = at + 1;
            double D() => double.Parse(f[i++], Inv);
            int I() => int.Parse(f[i++], Inv);
            Point3d P() => new Point3d(D(), D(), D());
            List<Point3d> Ps(int n) => Enumerable.Range(0, n).Select(_ => P()).ToList();
            switch (f[at])
            {
                case "point": return new Rhino.Geometry.Point(P());
                case "curve": return new PolylineCurve(Ps(I()));
                case "mesh":
                    var mesh = new Mesh();
                    mesh.Vertices.AddVertices(Ps(I()));
                    int faces = I();
                    for (int k = 0; k < faces; k++) mesh.Faces.AddFace(I(), I(), I(), I());
                    int colours = I();
                    for (int k = 0; k < colours; k++) mesh.VertexColors.Add(System.Drawing.Color.FromArgb(I()));
                    return mesh;
                case "brep":
                    var brep = new Brep();
                    int count = I();
                    for (int k = 0; k < count; k++) brep.AddFace(new Polyline(Ps(I())));
                    return brep;
                case "cloud": return new PointCloud(Ps(I()));
                case "dot": var at3 = P(); return new TextDot(Unesc(f[i]), at3);
                default: return null;
            }
        }
    }
}
