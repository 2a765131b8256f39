// Stand-in for Grasshopper's components: parameter managers and the solve loop with longest-list iteration.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParameterSide { Input, Output }

    public interface IGH_Component : IGH_ActiveObject, IGH_PreviewObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public class GH_ComponentParamServer
    {
        private readonly IGH_Component _owner;

        internal GH_ComponentParamServer(IGH_Component owner) { _owner = owner; }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param param) => RegisterInputParam(param, Input.Count);

        public bool RegisterInputParam(IGH_Param param, int index)
        {
            Input.Insert(Math.Min(index, Input.Count), param);
            param.Attributes = new GH_LinkedParamAttributes(param, _owner);
            return true;
        }

        public bool RegisterOutputParam(IGH_Param param) => RegisterOutputParam(param, Output.Count);

        public bool RegisterOutputParam(IGH_Param param, int index)
        {
            Output.Insert(Math.Min(index, Output.Count), param);
            param.Attributes = new GH_LinkedParamAttributes(param, _owner);
            return true;
        }

        public bool UnregisterOutputParameter(IGH_Param param)
        {
            foreach (var r in param.Recipients.ToList()) r.RemoveSource(param);
            return Output.Remove(param);
        }

        public void OnParametersChanged() => _owner.Attributes?.ExpireLayout();
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
            CreateAttributes();
        }

        public GH_ComponentParamServer Params { get; }
        public string Message { get; set; }
        public bool Hidden { get; set; }
        protected virtual string HelpDescription => Description;
        public Bitmap IconOverride { get; private set; }

        public void SetIconOverride(Bitmap icon) => IconOverride = icon;
        public virtual bool IsPreviewCapable => Params.Output.Any(p => typeof(IGH_GeometricGoo).IsAssignableFrom(p.Type));

        /// <summary>The box around everything this component previews.</summary>
        public virtual BoundingBox ClippingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                foreach (var p in Params.Output)
                    foreach (var goo in p.VolatileData.AllData(true))
                        if (goo is IGH_GeometricGoo g) box.Union(g.Boundingbox);
                return box;
            }
        }

        /// <summary>
        /// Always false in this stub; in Grasshopper a component can be baked when one of its
        /// output parameters can.
        /// </summary>
        public virtual bool IsBakeCapable => false;
        public static double DocumentTolerance() => Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;
        /// <summary>The document's angle tolerance in radians: one degree, Rhino's default.</summary>
        public static double DocumentAngleTolerance() => Math.PI / 180;
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }
        protected virtual void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu) { }

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        public override void ClearData()
        {
            base.ClearData();
            foreach (var p in Params.Input.Concat(Params.Output)) p.ClearData();
        }

        public override void CollectData()
        {
            foreach (var p in Params.Input) p.CollectData();
        }

        public override void ComputeData()
        {
            foreach (var p in Params.Output) p.ClearData();
            if (Locked) { Phase = GH_SolutionPhase.Computed; return; }
            var missing = Params.Input.Where(p => !p.Optional && p.VolatileDataCount == 0).ToList();
            foreach (var p in missing)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {p.NickName} failed to collect data");
            if (missing.Count > 0 && RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
            {
                Phase = GH_SolutionPhase.Computed;
                return;
            }
            BeforeSolveInstance();
            var da = new GH_DataAccess(this);
            try
            {
                foreach (var _ in da.Iterations()) SolveInstance(da);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
            }
            AfterSolveInstance();
            Phase = GH_SolutionPhase.Computed;
            Attributes?.ExpireLayout(); // a solved component is laid out again (its message, its parts may have changed)
        }

        internal override IEnumerable<IGH_ActiveObject> DownStreamObjects() => Params.Output.SelectMany(p => p.Recipients).Select(TopLevel);

        internal override IEnumerable<IGH_ActiveObject> UpStreamObjects() => Params.Input.SelectMany(p => p.Sources).Select(TopLevel);

        public abstract class GH_ParamManager
        {
            protected readonly GH_Component m_owner;

            protected GH_ParamManager(GH_Component owner) { m_owner = owner; }

            protected abstract List<IGH_Param> Target { get; }
            protected abstract void Register(IGH_Param param);

            public int ParamCount => Target.Count;

            /// <summary>Turns off the preview of a parameter; an index without a parameter is passed over, as the host does.</summary>
            public void HideParameter(int index)
            {
                if (index >= 0 && index < Target.Count && Target[index] is IGH_PreviewObject preview) preview.Hidden = true;
            }
            public IGH_Param this[int index] => Target[index];

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name;
                param.NickName = nickname;
                param.Description = description;
                param.Access = access;
                Register(param);
                return Target.Count - 1;
            }

            public int AddParameter(IGH_Param param)
            {
                Register(param);
                return Target.Count - 1;
            }

            protected int Add<P>(P param, string name, string nickname, string description, GH_ParamAccess access, object[] defaults) where P : IGH_Param
            {
                int index = AddParameter(param, name, nickname, description, access);
                if (defaults != null) (param as IGH_PersistentDefaults)?.SetPersistentData(defaults);
                return index;
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Boolean(), name, nickname, description, access, null);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(new Param_Boolean(), name, nickname, description, access, new object[] { @default });
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access, null);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(new Param_Integer(), name, nickname, description, access, new object[] { @default });
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access, null);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(new Param_Number(), name, nickname, description, access, new object[] { @default });
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<double> @default) => Add(new Param_Number(), name, nickname, description, access, @default.Cast<object>().ToArray());
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access, null);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add(new Param_String(), name, nickname, description, access, new object[] { @default });
            public int AddTimeParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Time(), name, nickname, description, access, null);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access, null);

            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Colour(), name, nickname, description, access, null);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, System.Drawing.Color @default) => Add(new Param_Colour(), name, nickname, description, access, new object[] { @default });
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Point(), name, nickname, description, access, null);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d @default) => Add(new Param_Point(), name, nickname, description, access, new object[] { @default });
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Vector(), name, nickname, description, access, null);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d @default) => Add(new Param_Vector(), name, nickname, description, access, new object[] { @default });
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access, null);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default) => Add(new Param_Plane(), name, nickname, description, access, new object[] { @default });
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Interval(), name, nickname, description, access, null);
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval @default) => Add(new Param_Interval(), name, nickname, description, access, new object[] { @default });
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access, null);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Line(), name, nickname, description, access, null);
            public int AddRectangleParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Rectangle(), name, nickname, description, access, null);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Mesh(), name, nickname, description, access, null);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Brep(), name, nickname, description, access, null);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Geometry(), name, nickname, description, access, null);
            public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Transform(), name, nickname, description, access, null);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner) { }
            protected override List<IGH_Param> Target => m_owner.Params.Input;
            protected override void Register(IGH_Param param) => m_owner.Params.RegisterInputParam(param);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner) { }
            protected override List<IGH_Param> Target => m_owner.Params.Output;
            protected override void Register(IGH_Param param) => m_owner.Params.RegisterOutputParam(param);
        }
    }

    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetData(string name, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataList(string name, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
        bool SetDataTree(int index, IGH_Structure tree);
        void DisableGapLogic();
        void DisableGapLogic(int index);
    }

    /// <summary>
    /// Runs a component's iterations the way Grasshopper does: branch by branch over the item and list inputs
    /// (short trees repeat their last branch), and within a branch, longest list over the item inputs.
    /// </summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _owner;
        private int _branch, _item, _itemCount;
        private GH_Path _path = new GH_Path(0);

        public GH_DataAccess(GH_Component owner) { _owner = owner; }

        public int Iteration { get; private set; } = -1;

        private List<IGH_Param> Inputs => _owner.Params.Input;
        private List<IGH_Param> Outputs => _owner.Params.Output;

        public IEnumerable<int> Iterations()
        {
            var looping = Inputs.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            // The input with the most branches gives the branch count and the paths of the outputs.
            var paths = looping.OrderByDescending(p => p.VolatileData.PathCount).FirstOrDefault()?.VolatileData.Paths;
            int branches = Math.Max(1, paths?.Count ?? 0);
            for (_branch = 0; _branch < branches; _branch++)
            {
                _path = paths?.Count > 0 ? paths[_branch] : new GH_Path(0);
                var items = looping.Where(p => p.Access == GH_ParamAccess.item).Select(p => Branch(p)?.Count ?? 0).ToList();
                _itemCount = items.Count == 0 ? 1 : Math.Max(1, items.Max());
                for (_item = 0; _item < _itemCount; _item++)
                {
                    Iteration++;
                    yield return Iteration;
                }
            }
        }

        private IList Branch(IGH_Param p)
        {
            var tree = p.VolatileData;
            if (tree.PathCount == 0) return null;
            return tree.get_Branch(Math.Min(_branch, tree.PathCount - 1));
        }

        private int IndexOf(string name, List<IGH_Param> list)
        {
            int i = list.FindIndex(p => p.Name == name);
            return i >= 0 ? i : list.FindIndex(p => p.NickName == name);
        }

        /// <summary>Item and list access hand out copies of geometry, so a component may change what it gets.</summary>
        private bool Convert<T>(IGH_Goo goo, ref T destination)
        {
            if (goo == null) return false;
            if (goo is IGH_GeometricGoo geometry) goo = geometry.DuplicateGeometry();
            if (goo is T same) { destination = same; return true; }
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && !typeof(T).IsInterface)
            {
                var target = (IGH_Goo)Activator.CreateInstance(typeof(T));
                if (target.CastFrom(goo)) { destination = (T)target; return true; }
            }
            else if (goo.CastTo(out T cast)) { destination = cast; return true; }
            else if (goo.ScriptVariable() is T script) { destination = script; return true; }
            else if (GH_Convert.TryConvert(goo, out T converted)) { destination = converted; return true; }
            _owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name}");
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= Inputs.Count) return false;
            var branch = Branch(Inputs[index]);
            if (branch == null || branch.Count == 0) return false;
            var goo = (IGH_Goo)branch[Math.Min(_item, branch.Count - 1)];
            return Convert(goo, ref destination);
        }

        public bool GetData<T>(string name, ref T destination) => GetData(IndexOf(name, Inputs), ref destination);

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= Inputs.Count) return false;
            var branch = Branch(Inputs[index]);
            if (branch == null || branch.Count == 0) return false;
            foreach (IGH_Goo goo in branch)
            {
                T value = default;
                if (goo == null || Convert(goo, ref value)) list.Add(value);
            }
            return true;
        }

        public bool GetDataList<T>(string name, List<T> list) => GetDataList(IndexOf(name, Inputs), list);

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            if (index < 0 || index >= Inputs.Count) return false;
            var source = Inputs[index].VolatileData;
            if (source is GH_Structure<T> same) { tree = same; return true; }
            foreach (var path in source.Paths)
            {
                var branch = tree.EnsurePath(path);
                foreach (IGH_Goo goo in source.get_Branch(path))
                {
                    T value = default;
                    if (goo == null || Convert(goo, ref value)) branch.Add(value);
                }
            }
            return true;
        }

        public bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo => GetDataTree(IndexOf(name, Inputs), out tree);

        private GH_Path ListPath => _itemCount > 1 ? _path.AppendElement(_item) : _path;

        private IGH_VolatileSink OutParam(int index) => index >= 0 && index < Outputs.Count ? Outputs[index] as IGH_VolatileSink : null;

        public bool SetData(int index, object data)
        {
            var p = OutParam(index);
            if (p == null) return false;
            p.AddVolatile(data, Outputs[index].Access == GH_ParamAccess.item ? _path : ListPath);
            return true;
        }

        public bool SetData(string name, object data) => SetData(IndexOf(name, Outputs), data);

        public bool SetDataList(int index, IEnumerable data)
        {
            var p = OutParam(index);
            if (p == null) return false;
            p.AddVolatileList(data, ListPath);
            return true;
        }

        public bool SetDataList(string name, IEnumerable data) => SetDataList(IndexOf(name, Outputs), data);

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            var p = OutParam(index);
            if (p == null || tree == null) return false;
            foreach (var path in tree.Paths) p.AddVolatileList(tree.Branch(path), path);
            return true;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            var p = OutParam(index);
            if (p == null || tree == null) return false;
            foreach (var path in tree.Paths) p.AddVolatileList(tree.get_Branch(path), path);
            return true;
        }

        /// <summary>
        /// Both overloads do nothing in this stub. In Grasshopper they turn off gap logic for all
        /// outputs or for one, which changes how outputs skipped in an iteration show up in the
        /// result tree.
        /// </summary>
        public void DisableGapLogic() { }
        public void DisableGapLogic(int index) { }
    }
}
