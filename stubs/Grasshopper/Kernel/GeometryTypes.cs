// Stand-in for Grasshopper's geometry goo and parameters, its preview arguments and baking interfaces.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        Guid ReferenceID { get; set; }
        bool IsReferencedGeometry { get; }
        IGH_GeometricGoo DuplicateGeometry();
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo, IGH_PreviewData
    {
        protected GH_GeometricGoo() { }
        protected GH_GeometricGoo(T value) : base(value) { }

        public abstract BoundingBox Boundingbox { get; }
        public Guid ReferenceID { get; set; }
        public virtual bool IsReferencedGeometry => ReferenceID != Guid.Empty;
        public virtual bool IsGeometryLoaded => m_value != null;
        public abstract IGH_GeometricGoo DuplicateGeometry();
        public abstract BoundingBox GetBoundingBox(Transform xform);
        public abstract IGH_GeometricGoo Transform(Transform xform);
        public abstract IGH_GeometricGoo Morph(SpaceMorph xmorph);
        public override IGH_Goo Duplicate() => DuplicateGeometry();

        /// <summary>Previewing draws through the host's pipeline, which draws nothing.</summary>
        public BoundingBox ClippingBox => Boundingbox;
        public virtual void DrawViewportWires(GH_PreviewWireArgs args) { }
        public virtual void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }

    /// <summary>Goo around a RhinoCommon geometry object, transformed and morphed on a copy.</summary>
    public abstract class GH_GeometryBaseGoo<T> : GH_GeometricGoo<T> where T : GeometryBase
    {
        protected GH_GeometryBaseGoo() { }
        protected GH_GeometryBaseGoo(T value) : base(value) { }

        protected abstract GH_GeometryBaseGoo<T> Wrap(T value);
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            var copy = Wrap((T)m_value?.Duplicate());
            copy.ReferenceID = ReferenceID;
            return copy;
        }
        public override BoundingBox GetBoundingBox(Transform xform) => m_value?.GetBoundingBox(xform) ?? BoundingBox.Empty;

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var copy = (T)m_value?.Duplicate();
            copy?.Transform(xform);
            return Wrap(copy);
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            if (m_value is Curve c) return Wrap(xmorph.MorphCurve(c) as T);
            var copy = (T)m_value?.Duplicate();
            return copy != null && xmorph.Morph(copy) ? Wrap(copy) : null;
        }

        public override string ToString() => m_value == null ? "Null " + TypeName : m_value.GetType().Name;
    }

    public class GH_Curve : GH_GeometryBaseGoo<Curve>
    {
        public GH_Curve() { }
        public GH_Curve(Curve curve) : base(curve) { }
        public GH_Curve(GH_Curve other) : base(other.m_value?.DuplicateCurve()) { }
        protected override GH_GeometryBaseGoo<Curve> Wrap(Curve value) => new GH_Curve(value);
        public override string TypeName => "Curve";
        public override string TypeDescription => "A curve";
        public override string ToString() => m_value == null ? "Null Curve" : $"{m_value.GetType().Name} (length {m_value.GetLength():0.###})";
    }

    public class GH_Mesh : GH_GeometryBaseGoo<Mesh>
    {
        public GH_Mesh() { }
        public GH_Mesh(Mesh mesh) : base(mesh) { }
        protected override GH_GeometryBaseGoo<Mesh> Wrap(Mesh value) => new GH_Mesh(value);
        public override string TypeName => "Mesh";
        public override string TypeDescription => "A polygon mesh";
        public override string ToString() => m_value == null ? "Null Mesh" : $"Mesh (V:{m_value.Vertices.Count} F:{m_value.Faces.Count})";
    }

    public class GH_Brep : GH_GeometryBaseGoo<Brep>
    {
        public GH_Brep() { }
        public GH_Brep(Brep brep) : base(brep) { }
        protected override GH_GeometryBaseGoo<Brep> Wrap(Brep value) => new GH_Brep(value);
        public override string TypeName => "Brep";
        public override string TypeDescription => "A boundary representation";
        public override string ToString() => m_value == null ? "Null Brep" : $"Brep ({m_value.Faces.Count} faces)";
    }

    /// <summary>Goo around a geometric value type, transformed through its own Transform method.</summary>
    public abstract class GH_StructGoo<T> : GH_GeometricGoo<T> where T : struct
    {
        protected GH_StructGoo() { }
        protected GH_StructGoo(T value) : base(value) { }

        protected abstract GH_StructGoo<T> Wrap(T value);
        protected abstract IEnumerable<Point3d> Points(T value);
        protected abstract T Transformed(T value, Transform xform);
        /// <summary>
        /// Every value counts as valid in this stub, whereas Grasshopper's line, plane, circle and
        /// similar goo check the wrapped value's own IsValid.
        /// </summary>
        public override bool IsValid => true;
        public override BoundingBox Boundingbox => new BoundingBox(Points(m_value));
        public override IGH_GeometricGoo DuplicateGeometry() => Wrap(m_value);
        public override BoundingBox GetBoundingBox(Transform xform) => Wrap(Transformed(m_value, xform)).Boundingbox;
        public override IGH_GeometricGoo Transform(Transform xform) => Wrap(Transformed(m_value, xform));
        /// <summary>
        /// Morphing always gives null in this stub; in Grasshopper, morphing a line or circle gives
        /// curve goo instead.
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;
    }

    public class GH_Line : GH_StructGoo<Line>
    {
        public GH_Line() { }
        public GH_Line(Line line) : base(line) { }
        protected override GH_StructGoo<Line> Wrap(Line value) => new GH_Line(value);
        protected override IEnumerable<Point3d> Points(Line value) => new[] { value.From, value.To };
        protected override Line Transformed(Line value, Transform xform) { value.Transform(xform); return value; }
        public override string TypeName => "Line";
        public override string TypeDescription => "A line segment";
        public override string ToString() => $"Line (L:{m_value.Length:0.###})";
    }

    public class GH_Plane : GH_StructGoo<Plane>
    {
        public GH_Plane() { }
        public GH_Plane(Plane plane) : base(plane) { }
        protected override GH_StructGoo<Plane> Wrap(Plane value) => new GH_Plane(value);
        protected override IEnumerable<Point3d> Points(Plane value) => new[] { value.Origin };
        protected override Plane Transformed(Plane value, Transform xform) { value.Transform(xform); return value; }
        public override string TypeName => "Plane";
        public override string TypeDescription => "A plane";
        public override string ToString() => $"Plane (O:{m_value.Origin} Z:{m_value.ZAxis})";
    }

    public class GH_Circle : GH_StructGoo<Circle>
    {
        public GH_Circle() { }
        public GH_Circle(Circle circle) : base(circle) { }
        protected override GH_StructGoo<Circle> Wrap(Circle value) => new GH_Circle(value);
        protected override IEnumerable<Point3d> Points(Circle value) => value.ToNurbsCurve().ToPolyline();
        protected override Circle Transformed(Circle value, Transform xform) { value.Transform(xform); return value; }
        public override string TypeName => "Circle";
        public override string TypeDescription => "A circle";
        public override string ToString() => $"Circle (R:{m_value.Radius:0.###})";
    }

    public class GH_Arc : GH_StructGoo<Arc>
    {
        public GH_Arc() { }
        public GH_Arc(Arc arc) : base(arc) { }
        protected override GH_StructGoo<Arc> Wrap(Arc value) => new GH_Arc(value);
        protected override IEnumerable<Point3d> Points(Arc value) => value.ToNurbsCurve().ToPolyline();
        protected override Arc Transformed(Arc value, Transform xform) { value.Transform(xform); return value; }
        public override string TypeName => "Arc";
        public override string TypeDescription => "An arc";
        public override string ToString() => $"Arc (R:{m_value.Radius:0.###} A:{m_value.Angle:0.###})";
    }

    public class GH_Rectangle : GH_StructGoo<Rectangle3d>
    {
        public GH_Rectangle() { }
        public GH_Rectangle(Rectangle3d rectangle) : base(rectangle) { }
        protected override GH_StructGoo<Rectangle3d> Wrap(Rectangle3d value) => new GH_Rectangle(value);
        protected override IEnumerable<Point3d> Points(Rectangle3d value) => value.ToPolyline();
        protected override Rectangle3d Transformed(Rectangle3d value, Transform xform) { value.Transform(xform); return value; }
        public override string TypeName => "Rectangle";
        public override string TypeDescription => "A rectangle";
        public override string ToString() => $"Rectangle ({m_value.Width:0.###} x {m_value.Height:0.###})";
    }

    public class GH_Box : GH_StructGoo<Box>
    {
        public GH_Box() { }
        public GH_Box(Box box) : base(box) { }
        protected override GH_StructGoo<Box> Wrap(Box value) => new GH_Box(value);
        protected override IEnumerable<Point3d> Points(Box value) => value.GetCorners();
        protected override Box Transformed(Box value, Transform xform) { value.Transform(xform); return value; }
        public override string TypeName => "Box";
        public override string TypeDescription => "A box";
    }

    public class GH_Interval : GH_Goo<Interval>
    {
        public GH_Interval() { }
        public GH_Interval(Interval interval) : base(interval) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Domain";
        public override string TypeDescription => "A numeric domain";
        public override IGH_Goo Duplicate() => new GH_Interval(m_value);
    }

    public class GH_Transform : GH_Goo<Transform>
    {
        public GH_Transform() { }
        public GH_Transform(Transform transform) : base(transform) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Transform";
        public override string TypeDescription => "A transformation";
        public override IGH_Goo Duplicate() => new GH_Transform(m_value);
    }

    /// <summary>A group of geometric goo that moves as one.</summary>
    public class GH_GeometryGroup : GH_GeometricGoo<object>
    {
        public List<IGH_GeometricGoo> Objects { get; } = new List<IGH_GeometricGoo>();
        public override bool IsValid => Objects.Count > 0;
        public override string TypeName => "Group";
        public override string TypeDescription => "A group of geometry";

        public override BoundingBox Boundingbox => GetBoundingBox(Rhino.Geometry.Transform.Identity);

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            var box = BoundingBox.Empty;
            foreach (var g in Objects) box.Union(g.GetBoundingBox(xform));
            return box;
        }

        private GH_GeometryGroup With(IEnumerable<IGH_GeometricGoo> objects)
        {
            var group = new GH_GeometryGroup();
            group.Objects.AddRange(objects);
            return group;
        }

        public override IGH_GeometricGoo DuplicateGeometry() => With(Objects.ConvertAll(g => g.DuplicateGeometry()));
        public override IGH_GeometricGoo Transform(Transform xform) => With(Objects.ConvertAll(g => g.Transform(xform)));
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => With(Objects.ConvertAll(g => g.Morph(xmorph)));
        public override string ToString() => $"Group ({Objects.Count} objects)";
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
        RhinoViewport Viewport { get; }
        Color WireColour { get; }
        Color WireColour_Selected { get; }
        DisplayMaterial ShadeMaterial { get; }
        DisplayMaterial ShadeMaterial_Selected { get; }
        int DefaultCurveThickness { get; }
        MeshingParameters MeshingParameters { get; }
    }

    /// <summary>The arguments the host hands to previews; its pipeline draws nothing.</summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public DisplayPipeline Display { get; } = new DisplayPipeline();
        public RhinoViewport Viewport => Display.Viewport;
        public Color WireColour => Color.FromArgb(150, 0, 0);
        public Color WireColour_Selected => Color.FromArgb(0, 150, 0);
        public DisplayMaterial ShadeMaterial => new DisplayMaterial(Color.FromArgb(150, 0, 0), 0.5);
        public DisplayMaterial ShadeMaterial_Selected => new DisplayMaterial(Color.FromArgb(0, 150, 0), 0.5);
        public int DefaultCurveThickness => 2;
        public MeshingParameters MeshingParameters => MeshingParameters.Default;
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(DisplayPipeline pipeline, Color color, int thickness) { Pipeline = pipeline; Color = color; Thickness = thickness; }
        /// <summary>
        /// The viewport argument is dropped in this stub, so Viewport always comes from the
        /// pipeline rather than from the value passed in.
        /// </summary>
        public GH_PreviewWireArgs(RhinoViewport viewport, DisplayPipeline pipeline, Color color, int thickness) : this(pipeline, color, thickness) { }
        public DisplayPipeline Pipeline { get; }
        public RhinoViewport Viewport => Pipeline.Viewport;
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(DisplayPipeline pipeline, DisplayMaterial material) { Pipeline = pipeline; Material = material; }
        /// <summary>
        /// The viewport and meshing arguments are dropped in this stub, so Viewport comes from the
        /// pipeline and MeshingParameters is always the default set, unlike Grasshopper, which
        /// keeps the values passed in.
        /// </summary>
        public GH_PreviewMeshArgs(RhinoViewport viewport, DisplayPipeline pipeline, DisplayMaterial material, MeshingParameters meshing) : this(pipeline, material) { }
        public DisplayPipeline Pipeline { get; }
        public RhinoViewport Viewport => Pipeline.Viewport;
        public DisplayMaterial Material { get; }
        public MeshingParameters MeshingParameters => MeshingParameters.Default;
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_BakeAwareObject
    {
        bool IsBakeCapable { get; }
        void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids);
        void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids);
    }

    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }

    /// <summary>Bakes the bake-aware goo of a data tree into a Rhino document.</summary>
    public class GH_BakeUtility
    {
        public GH_BakeUtility(GH_Document document) { Document = document; }

        public GH_Document Document { get; }
        public List<Guid> BakedIds { get; } = new List<Guid>();

        public void BakeObjects(Data.IGH_Structure data, ObjectAttributes att, RhinoDoc doc)
        {
            foreach (var goo in data.AllData(true))
                if (goo is IGH_BakeAwareData bake && bake.BakeGeometry(doc, att, out Guid id)) BakedIds.Add(id);
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    using Grasshopper.Kernel.Types;

    public class Param_Geometry : GH_PersistentParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("ac2bc2cb-70fb-4dd5-9c78-7e1ea97fe278");
        public override IGH_GeometricGoo CreateGoo(object data) => data as IGH_GeometricGoo ?? GH_Convert.ToGoo(data) as IGH_GeometricGoo;
    }

    public class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("d5967b9f-e8ee-436b-a8ad-29fdcecf32d5");
    }

    public class Param_Mesh : GH_PersistentParam<GH_Mesh>
    {
        public Param_Mesh() : base("Mesh", "Mesh", "Contains a collection of polygon meshes", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("1e936df3-0eea-4246-8549-514cb8862b7a");
    }

    public class Param_Brep : GH_PersistentParam<GH_Brep>
    {
        public Param_Brep() : base("Brep", "Brep", "Contains a collection of Breps", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("919e146f-30ae-4aae-be34-4d72f555e7da");
    }

    public class Param_Line : GH_PersistentParam<GH_Line>
    {
        public Param_Line() : base("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("8529dbdf-9b6f-42e9-8e1f-c7a2bde56a70");
    }

    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of planes", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("4f8984c4-7c7a-4d69-b0a2-183cbb330d20");
    }

    public class Param_Rectangle : GH_PersistentParam<GH_Rectangle>
    {
        public Param_Rectangle() : base("Rectangle", "Rec", "Contains a collection of rectangles", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("abf9c670-5462-4cd8-acb3-f1ab0256dbf3");
    }

    public class Param_Interval : GH_PersistentParam<GH_Interval>
    {
        public Param_Interval() : base("Domain", "Dom", "Contains a collection of numeric domains", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("15b7afe5-d0d0-43e1-b894-34fcfe3be384");
    }

    public class Param_Transform : GH_Param<GH_Transform>
    {
        public Param_Transform() : base("Transform", "X", "Contains a collection of transformations", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new Guid("ca5a4e1f-4f62-4d8b-b7b8-5e2bd7f8b4a3");
    }
}
