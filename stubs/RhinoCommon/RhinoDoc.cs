// Stand-in for RhinoCommon (Rhino 3D's SDK, a CAD host): the active document held in memory (objects, layers,
// groups, views), its tolerance and units, and the command line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public enum UnitSystem { None = 0, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Inches = 8, Feet = 9 }

    public class RhinoDoc
    {
        public RhinoDoc()
        {
            Objects = new ObjectTable(this);
        }

        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();

        /// <summary>Opens a 3dm file (the stand-in's format) as the active document: its layers, objects and blocks.</summary>
        public static RhinoDoc OpenFile(string path)
        {
            var file = Rhino.FileIO.File3dm.Read(path);
            if (file == null) return null;
            var doc = new RhinoDoc();
            foreach (var layer in file.AllLayers) doc.Layers.Add(layer.Name, layer.Color);
            var inBlocks = new HashSet<Guid>(file.AllInstanceDefinitions.SelectMany(d => d.GetObjectIds()));
            foreach (var obj in file.Objects.Where(o => !inBlocks.Contains(o.Id))) { obj.Attributes.ObjectId = obj.Id; doc.Objects.Add(obj.Geometry, obj.Attributes); }
            foreach (var d in file.AllInstanceDefinitions)
                doc.InstanceDefinitions.Add(d.Name, d.Description, Point3d.Origin, d.GetObjectIds().Select(id => file.Objects.FindId(id)?.Geometry));
            ActiveDoc = doc;
            return doc;
        }

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; } = new LayerTable();
        public GroupTable Groups { get; } = new GroupTable();
        public ViewTable Views { get; } = new ViewTable();
        public HatchPatternTable HatchPatterns { get; } = new HatchPatternTable();
        public InstanceDefinitionTable InstanceDefinitions { get; } = new InstanceDefinitionTable();
        public DimStyleTable DimStyles { get; } = new DimStyleTable();
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    }

    public static class RhinoApp
    {
        /// <summary>
        /// Prints to the console here, whereas Rhino writes the text to its command-line history.
        /// </summary>
        public static void WriteLine(string message) => Console.WriteLine(message);

        public static void WriteLine(string format, params object[] args) => WriteLine(string.Format(format, args));
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectType { None = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 16, Mesh = 32, Annotation = 512, InstanceReference = 4096, TextDot = 8192, Hatch = 65536, AnyObject = -1 }

    public class ObjectAttributes
    {
        private readonly List<int> _groups = new List<int>();

        public string Name { get; set; }
        /// <summary>The id the object gets when added to the document (a new one when empty).</summary>
        public Guid ObjectId { get; set; }
        public int LayerIndex { get; set; }
        public System.Drawing.Color ObjectColor { get; set; } = System.Drawing.Color.Black;
        public void AddToGroup(int groupIndex) { if (!_groups.Contains(groupIndex)) _groups.Add(groupIndex); }
        public int[] GetGroupList() => _groups.ToArray();

        public ObjectAttributes Duplicate()
        {
            var a = (ObjectAttributes)MemberwiseClone();
            return a;
        }
    }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
        }

        public Guid Id { get; internal set; } = Guid.NewGuid();
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; set; }
        public bool IsDeleted { get; internal set; }

        public ObjectType ObjectType =>
            Geometry is Point ? ObjectType.Point : Geometry is PointCloud ? ObjectType.PointSet : Geometry is Curve ? ObjectType.Curve
            : Geometry is Brep ? ObjectType.Brep : Geometry is Mesh ? ObjectType.Mesh : Geometry is Hatch ? ObjectType.Hatch
            : Geometry is AnnotationBase ? ObjectType.Annotation : Geometry is TextDot ? ObjectType.TextDot : ObjectType.None;
    }

    public class Layer
    {
        public string Name { get; set; }
        public int Index { get; internal set; }
        public Guid Id { get; } = Guid.NewGuid();
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Black;
        public bool IsVisible { get; set; } = true;
    }
}

namespace Rhino.DocObjects
{
    public class ConstructionPlane
    {
        public Plane Plane { get; set; }
    }
}

namespace Rhino.Geometry
{
    /// <summary>A point as document geometry.</summary>
    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override bool Transform(Transform xform) { Location = xform * Location; return true; }
        public override GeometryBase Duplicate() => new Point(Location);
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc _doc;
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc) { _doc = doc; }

        public int Count => _objects.Count(o => !o.IsDeleted);

        public Guid Add(GeometryBase geometry) => Add(geometry, null);

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null) return Guid.Empty;
            var obj = new RhinoObject(geometry.Duplicate(), attributes?.Duplicate());
            if (attributes != null && attributes.ObjectId != Guid.Empty && FindId(attributes.ObjectId) == null) obj.Id = attributes.ObjectId;
            _objects.Add(obj);
            return obj.Id;
        }

        public Guid AddPoint(Point3d point) => Add(new Point(point), null);
        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Point(point), attributes);
        public Guid AddCurve(Curve curve) => Add(curve, null);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddLine(Line line) => Add(new LineCurve(line), null);
        public Guid AddMesh(Mesh mesh) => Add(mesh, null);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);
        public Guid AddBrep(Brep brep) => Add(brep, null);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
        public Guid AddHatch(Hatch hatch, ObjectAttributes attributes) => Add(hatch, attributes);
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => Add(dot, attributes);
        public Guid AddPointCloud(PointCloud cloud) => Add(cloud, null);
        public Guid AddPointCloud(PointCloud cloud, ObjectAttributes attributes) => Add(cloud, attributes);

        /// <summary>A picture frame: a planar rectangle on the plane, named after the picture file.</summary>
        public Guid AddPictureFrame(Plane plane, string texturePath, bool asMesh, double width, double height, bool selfIllumination, bool embedBitmap)
        {
            // This makes only a plain planar brep named after the file. asMesh, selfIllumination
            // and embedBitmap are ignored and no textured material is made, whereas Rhino adds an
            // object that shows the picture.
            var breps = Brep.CreatePlanarBreps(new Rectangle3d(plane, width, height).ToNurbsCurve(), _doc.ModelAbsoluteTolerance);
            return breps == null || breps.Length == 0 ? Guid.Empty : Add(breps[0], new ObjectAttributes { Name = texturePath });
        }

        public RhinoObject FindId(Guid id) => _objects.FirstOrDefault(o => o.Id == id && !o.IsDeleted);

        public bool Delete(Guid objectId, bool quiet)
        {
            var obj = FindId(objectId);
            if (obj == null) return false;
            obj.IsDeleted = true;
            return true;
        }

        public bool Delete(RhinoObject obj, bool quiet) => obj != null && Delete(obj.Id, quiet);

        public IEnumerable<RhinoObject> GetObjectList(ObjectType typeFilter) =>
            this.Where(o => typeFilter == ObjectType.AnyObject || (o.ObjectType & typeFilter) != 0).ToList();

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.Where(o => !o.IsDeleted).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTable : IEnumerable<Layer>
    {
        private readonly List<Layer> _layers = new List<Layer> { new Layer { Name = "Default" } };

        public int Add(string layerName, System.Drawing.Color layerColor) => Add(new Layer { Name = layerName, Color = layerColor });

        public int Add(Layer layer)
        {
            if (_layers.Any(l => string.Equals(l.Name, layer.Name, StringComparison.OrdinalIgnoreCase))) return -1;
            layer.Index = _layers.Count;
            _layers.Add(layer);
            return layer.Index;
        }

        public IEnumerator<Layer> GetEnumerator() => _layers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GroupTable
    {
        private readonly List<string> _names = new List<string>();

        public int Count => _names.Count;

        public int Add(string groupName)
        {
            _names.Add(groupName);
            return _names.Count - 1;
        }

        public int Add(string groupName, IEnumerable<Guid> objectIds)
        {
            int index = Add(groupName);
            foreach (var id in objectIds) AddToGroup(index, id);
            return index;
        }

        public bool AddToGroup(int groupIndex, Guid objectId)
        {
            var obj = RhinoDoc.ActiveDoc.Objects.FindId(objectId);
            if (obj == null || groupIndex < 0 || groupIndex >= _names.Count) return false;
            obj.Attributes.AddToGroup(groupIndex);
            return true;
        }

        public int Find(string groupName) => _names.FindIndex(n => string.Equals(n, groupName, StringComparison.OrdinalIgnoreCase));
    }

    public class ViewTable : IEnumerable<RhinoView>
    {
        private readonly List<RhinoView> _views = new[] { "Perspective", "Top", "Front", "Right" }.Select(n => new RhinoView(n)).ToList();

        public RhinoView ActiveView { get; set; }

        internal ViewTable() { ActiveView = _views[0]; }

        /// <summary>
        /// Does nothing here; in Rhino it redraws every view.
        /// </summary>
        public void Redraw() { }

        public RhinoView Find(string mainViewportName, bool compareCase) =>
            _views.FirstOrDefault(v => string.Equals(v.MainViewport.Name, mainViewportName, compareCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));

        public RhinoView[] GetViewList(bool includeStandardViews, bool includePageViews) => includeStandardViews ? _views.ToArray() : new RhinoView[0];

        public IEnumerator<RhinoView> GetEnumerator() => _views.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The view whose camera is shown as an icon in the other views (none when null).</summary>
        public RhinoView CameraIconView { get; private set; }
        public void EnableCameraIcon(RhinoView view) => CameraIconView = view;
    }
}

namespace Rhino.Display
{
    /// <summary>A view of the document; the stand-in has no window and draws nothing.</summary>
    public class RhinoView
    {
        internal RhinoView(string name) { MainViewport = new RhinoViewport(name); }

        public RhinoViewport MainViewport { get; }
        public RhinoViewport ActiveViewport => MainViewport;
        public void Redraw() { }
    }

    public enum DefinedViewportProjection { None, Top, Bottom, Left, Right, Front, Back, Perspective, TwoPointPerspective }

    public class RhinoViewport
    {
        internal RhinoViewport(string name) { Name = name; }
        public string Name { get; set; }
        public bool IsPlanView => Name == "Top" || Name == "Front" || Name == "Right";
        public DefinedViewportProjection Projection { get; private set; } = DefinedViewportProjection.Perspective;
        public DisplayModeDescription DisplayMode { get; set; } = DisplayModeDescription.GetDisplayModes()[0];
        public double Camera35mmLensLength { get; set; } = 50;
        public Rhino.Geometry.Point3d CameraTarget { get; private set; }
        public Rhino.Geometry.Point3d CameraLocation { get; private set; }
        public Rhino.Geometry.Vector3d CameraUp { get; set; } = Rhino.Geometry.Vector3d.ZAxis;

        public void SetCameraLocations(Rhino.Geometry.Point3d targetLocation, Rhino.Geometry.Point3d cameraLocation)
        {
            CameraTarget = targetLocation;
            CameraLocation = cameraLocation;
        }

        public bool ChangeToPerspectiveProjection(bool symmetricFrustum, double lensLength)
        {
            Projection = DefinedViewportProjection.Perspective;
            Camera35mmLensLength = lensLength;
            return true;
        }

        /// <summary>The image shown behind the viewport (null when none).</summary>
        public string WallpaperFilename { get; private set; }
        public bool SetWallpaper(string imageFilename, bool grayscale) => SetWallpaper(imageFilename, grayscale, true);

        /// <summary>
        /// grayscale and visible are ignored here, and only the file name is kept; in Rhino they
        /// choose a grey image and whether the wallpaper shows.
        /// </summary>
        public bool SetWallpaper(string imageFilename, bool grayscale, bool visible)
        {
            if (!System.IO.File.Exists(imageFilename)) return false;
            WallpaperFilename = imageFilename;
            return true;
        }

        /// <summary>
        /// updateConstructionPlane is ignored here, so the construction plane stays as it was; in
        /// Rhino, true also sets it to match the new projection.
        /// </summary>
        public bool SetProjection(DefinedViewportProjection projection, string viewName, bool updateConstructionPlane)
        {
            if (projection == DefinedViewportProjection.None) return false;
            Projection = projection;
            if (viewName != null) Name = viewName;
            return true;
        }

        /// <summary>Aims the camera at the middle of the active document's objects; false when it holds none.</summary>
        public bool ZoomExtents()
        {
            // Rhino also moves the camera so that every object fits the view; here only the target
            // moves, and the camera location and lens are left as they were.
            var box = Rhino.Geometry.BoundingBox.Empty;
            foreach (var obj in RhinoDoc.ActiveDoc.Objects)
                if (obj.Geometry != null) box.Union(obj.Geometry.GetBoundingBox(true));
            if (!box.IsValid) return false;
            CameraTarget = box.Center;
            return true;
        }

        private string _traceImage;
        private Rhino.Geometry.Plane _constructionPlane = Rhino.Geometry.Plane.WorldXY;
        public ConstructionPlane GetConstructionPlane() => new ConstructionPlane { Plane = _constructionPlane };
        public void SetConstructionPlane(Rhino.Geometry.Plane plane) => _constructionPlane = plane;
        public bool SetTraceImage(string bitmapFileName, Rhino.Geometry.Plane plane, double width, double height, bool grayscale, bool filtered)
        {
            // plane, width, height, grayscale and filtered are ignored here and only the file name
            // is kept, whereas Rhino places the image on that plane at that size.
            if (!System.IO.File.Exists(bitmapFileName)) return false;
            _traceImage = bitmapFileName;
            return true;
        }
        public void ClearTraceImage() => _traceImage = null;
    }

    /// <summary>A display mode of the viewports (wireframe, shaded...); the stand-in's renderer draws nothing in any.</summary>
    public class DisplayModeDescription
    {
        private static readonly DisplayModeDescription[] Modes =
            new[] { "Wireframe", "Shaded", "Rendered", "Ghosted", "X-Ray", "Technical", "Artistic", "Pen" }
                .Select(n => new DisplayModeDescription(n)).ToArray();

        private DisplayModeDescription(string name) { EnglishName = name; }

        public string EnglishName { get; }

        public static DisplayModeDescription[] GetDisplayModes() => (DisplayModeDescription[])Modes.Clone();

        public override string ToString() => EnglishName;
    }
}
