// Stand-in for Grasshopper's parameters: wires (sources and recipients), persistent and volatile data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public enum GH_ParamWireDisplay { @default, faint, hidden }

    public enum GH_ParamKind { unknown, floating, input, output }

    public enum GH_GetterResult { success, cancel, accept }

    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamAccess Access { get; set; }
        GH_ParamKind Kind { get; }
        bool Optional { get; set; }
        Type Type { get; }
        string TypeName { get; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        int SourceCount { get; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
    }

    internal interface IGH_VolatileSink
    {
        void AddVolatile(object data, GH_Path path);
        void AddVolatileList(System.Collections.IEnumerable data, GH_Path path);
    }

    internal interface IGH_PersistentDefaults
    {
        void SetPersistentData(params object[] values);
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_VolatileSink where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> _sources = new List<IGH_Param>();
        private readonly List<IGH_Param> _recipients = new List<IGH_Param>();

        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory)
        {
            Access = access;
        }

        protected GH_Param(GH_InstanceDescription tag) : this(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory, GH_ParamAccess.item) { }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public GH_ParamKind Kind => Attributes?.Parent == null ? GH_ParamKind.floating
            : (Attributes.Parent.DocObject is IGH_Component c && c.Params.Output.Contains(this) ? GH_ParamKind.output : GH_ParamKind.input);
        public Type Type => typeof(T);
        public virtual string TypeName => InstantiateT()?.TypeName ?? typeof(T).Name;
        public IList<IGH_Param> Sources => _sources;
        public IList<IGH_Param> Recipients => _recipients;
        public int SourceCount => _sources.Count;
        public IGH_Structure VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;

        public void AddSource(IGH_Param source)
        {
            if (source == null || _sources.Contains(source)) return;
            _sources.Add(source);
            source.Recipients.Add(this);
        }

        public void RemoveSource(IGH_Param source)
        {
            _sources.Remove(source);
            source.Recipients.Remove(this);
        }

        public void RemoveAllSources()
        {
            foreach (var s in _sources.ToList()) RemoveSource(s);
        }

        public override void CreateAttributes() => m_attributes = new GH_FloatingParamAttributes(this);

        public virtual void RemoveEffects() { }

        /// <summary>The bounding box of the preview-capable goo this parameter holds.</summary>
        public Rhino.Geometry.BoundingBox Preview_ComputeClippingBox()
        {
            var box = Rhino.Geometry.BoundingBox.Empty;
            foreach (var goo in m_data.AllData(true).OfType<IGH_PreviewData>()) box.Union(goo.ClippingBox);
            return box;
        }

        public void Preview_DrawWires(IGH_PreviewArgs args)
        {
            foreach (var goo in m_data.AllData(true).OfType<IGH_PreviewData>())
                goo.DrawViewportWires(new GH_PreviewWireArgs(args.Display, args.WireColour, args.DefaultCurveThickness));
        }

        public void Preview_DrawMeshes(IGH_PreviewArgs args)
        {
            foreach (var goo in m_data.AllData(true).OfType<IGH_PreviewData>())
                goo.DrawViewportMeshes(new GH_PreviewMeshArgs(args.Display, args.ShadeMaterial));
        }

        public GH_ParamWireDisplay WireDisplay { get; set; } = GH_ParamWireDisplay.@default;

        protected void Menu_AppendWireDisplay(ToolStripDropDown menu)
        {
            var wires = Menu_AppendItem(menu, "Wire Display");
            foreach (GH_ParamWireDisplay display in Enum.GetValues(typeof(GH_ParamWireDisplay)))
            {
                var d = display;
                Menu_AppendItem(wires.DropDown, d.ToString(), (s, e) => WireDisplay = d, true, WireDisplay == d);
            }
        }

        protected void Menu_AppendDisconnectWires(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Disconnect", (s, e) =>
            {
                RemoveAllSources();
                ExpireSolution(true);
            }, SourceCount > 0);
        }

        /// <summary>Path simplification is not part of this stand-in: the item shows, disabled.</summary>
        protected void Menu_AppendSimplifyParameter(ToolStripDropDown menu) => Menu_AppendItem(menu, "Simplify", null, false);

        public override void ClearData()
        {
            base.ClearData();
            m_data.Clear();
        }

        /// <summary>Creates the goo this parameter holds from any value, or null where no cast exists.</summary>
        public virtual T CreateGoo(object data)
        {
            if (data == null) return null;
            if (data is T t) return t;
            var goo = InstantiateT();
            if (goo != null && goo.CastFrom(data)) return goo;
            if (typeof(T).IsAssignableFrom(typeof(GH_ObjectWrapper)))
                return GH_Convert.ToGoo(data) as T;
            return null;
        }

        protected virtual T InstantiateT()
        {
            if (typeof(T).IsAbstract || typeof(T).IsInterface) return null;
            return (T)Activator.CreateInstance(typeof(T));
        }

        internal void AddVolatile(object data, GH_Path path)
        {
            var goo = CreateGoo(data);
            if (data != null && goo == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {GH_Convert.ToGoo(data)?.TypeName} to {TypeName}");
                return;
            }
            m_data.Append(goo, path);
        }

        internal void AddVolatileList(System.Collections.IEnumerable data, GH_Path path)
        {
            m_data.EnsurePath(path);
            if (data == null) return;
            foreach (var item in data) AddVolatile(item, path);
        }

        void IGH_VolatileSink.AddVolatile(object data, GH_Path path) => AddVolatile(data, path);
        void IGH_VolatileSink.AddVolatileList(System.Collections.IEnumerable data, GH_Path path) => AddVolatileList(data, path);

        /// <summary>
        /// Collection here only merges the sources' branches, or falls back to the custom data when
        /// there are none; unlike Grasshopper, no flattening, grafting, reversing or simplifying is
        /// applied.
        /// </summary>
        public override void CollectData()
        {
            m_data.Clear();
            if (_sources.Count > 0)
            {
                foreach (var source in _sources)
                {
                    var tree = source.VolatileData;
                    foreach (var path in tree.Paths)
                        AddVolatileList(tree.get_Branch(path), path);
                }
            }
            else
            {
                CollectVolatileData_Custom();
            }
            PostProcessData();
        }

        protected virtual void CollectVolatileData_Custom() { }
        public virtual void PostProcessData() { }

        public override void ComputeData() => Phase = GH_SolutionPhase.Computed;

        internal override IEnumerable<IGH_ActiveObject> DownStreamObjects()
        {
            if (Attributes?.Parent?.DocObject is IGH_Component owner && owner.Params.Input.Contains(this)) yield return owner;
            foreach (var r in _recipients.Select(TopLevel)) yield return r;
        }

        internal override IEnumerable<IGH_ActiveObject> UpStreamObjects() => _sources.Select(TopLevel);
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T>, IGH_PersistentDefaults where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> _persistent = new GH_Structure<T>();

        protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory, GH_ParamAccess.item) { }

        protected GH_PersistentParam(GH_InstanceDescription tag) : base(tag) { }

        public GH_Structure<T> PersistentData => _persistent;

        public void SetPersistentData(params object[] values)
        {
            _persistent.Clear();
            foreach (var v in values)
            {
                var goo = CreateGoo(v);
                if (goo != null) _persistent.Append(goo, new GH_Path(0));
            }
        }


        /// <summary>Asks the user for one value in Rhino (the host's picking).</summary>
        protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
        /// <summary>
        /// Both prompts return cancel in this stub, so the Set menu items change nothing unless a
        /// subclass overrides them; in Grasshopper both are abstract and each persistent parameter
        /// type implements its own picking.
        /// </summary>
        protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;

        /// <summary>The menu items that set the persistent data by picking in Rhino.</summary>
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // Only these two Set items are added in this stub; Grasshopper's persistent parameter
            // menu also offers items such as managing, clearing and internalising the values.
            Menu_AppendItem(menu, $"Set one {TypeName}", (s, e) =>
            {
                T value = null;
                if (Prompt_Singular(ref value) == GH_GetterResult.success && value != null) SetPersistentGoo(new List<T> { value });
            });
            Menu_AppendItem(menu, $"Set Multiple {TypeName}s", (s, e) =>
            {
                var values = new List<T>();
                if (Prompt_Plural(ref values) == GH_GetterResult.success) SetPersistentGoo(values);
            });
        }

        private void SetPersistentGoo(List<T> values)
        {
            _persistent.Clear();
            _persistent.AppendRange(values, new GH_Path(0));
            ExpireSolution(true);
        }

        protected override void CollectVolatileData_Custom()
        {
            foreach (var path in _persistent.Paths)
                m_data.AppendRange(_persistent[path], path);
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    using Rhino.Geometry;

    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Generic Data", "Data", "Contains a collection of generic data", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0");
        public override string TypeName => "Generic Data";
        public override IGH_Goo CreateGoo(object data) => GH_Convert.ToGoo(data);
    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137");
    }

    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }

        /// <summary>Names that the parameter's menu offers for values.</summary>
        public SortedDictionary<int, string> NamedValues { get; } = new SortedDictionary<int, string>();
        public void AddNamedValue(string name, int value) => NamedValues[value] = name;
        public override Guid ComponentGuid => new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");
    }

    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");
    }

    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4");
    }

    public class Param_Guid : GH_PersistentParam<GH_Guid>
    {
        public Param_Guid() : base("Guid", "ID", "Contains a collection of Globally Unique Identifiers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("faf6e3bb-4c84-4cbf-bd88-6d6a0db5667a");
    }

    public class Param_FilePath : GH_PersistentParam<GH_String>
    {
        public Param_FilePath() : base("File Path", "File", "Contains a collection of file paths", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("06953bda-1d37-4d58-9b38-4b3c74e54c8f");
    }

    public class Param_Time : GH_PersistentParam<GH_Time>
    {
        public Param_Time() : base("Time", "Time", "Contains a collection of times", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("81dfff08-0c83-4f1b-a358-14791d642d9e");
    }

    public class Param_Colour : GH_PersistentParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Contains a collection of colours", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("203a91c3-287a-43b6-a9c5-ebb96240a650");
    }

    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("fbac3e32-f100-4292-8692-77240a42fd1a");
    }

    public class Param_Vector : GH_PersistentParam<GH_Vector>
    {
        public Param_Vector() : base("Vector", "Vec", "Contains a collection of three-dimensional vectors", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("16ef3e75-e315-4899-b531-d3166b42dac9");
    }
}
