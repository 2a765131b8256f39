// Stand-in for Grasshopper's document objects: descriptions, runtime messages, expiring and menus.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure
    {
        hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32,
        senary = 64, septenary = 128, octonary = 256, obscure = 65536
    }

    public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }

    public enum GH_ObjectEventType { Custom, NickName, Icon, PersistentData, DataMapping, Options, Layout, Sources, Preview, Enabled }

    public enum GH_SolutionPhase { Blank, Collecting, Collected, Computing, Computed, Failed }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        IGH_Attributes Attributes { get; set; }
        Bitmap Icon_24x24 { get; }
        bool MutableNickName { get; set; }
        void CreateAttributes();
        void OnDisplayExpired(bool redraw);
        void RecordUndoEvent(string name);
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        void ExpirePreview(bool redraw);
        bool AppendMenuItems(ToolStripDropDown menu);
        void AddedToDocument(GH_Document document);
        void RemovedFromDocument(GH_Document document);
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        GH_SolutionPhase Phase { get; set; }
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        void ClearData();
        void CollectData();
        void ComputeData();
    }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        Rhino.Geometry.BoundingBox ClippingBox { get; }
        void DrawViewportWires(IGH_PreviewArgs args);
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }

    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        protected GH_InstanceDescription() { }

        public GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }
        public virtual string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; } = Guid.NewGuid();
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        internal GH_Document m_document;

        protected GH_DocumentObject() { }

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;
        public virtual bool IconCapableUI => true;
        public bool MutableNickName { get; set; } = true;

        public IGH_Attributes Attributes
        {
            get
            {
                if (m_attributes == null) CreateAttributes();
                return m_attributes;
            }
            set => m_attributes = value;
        }

        public abstract void CreateAttributes();

        public virtual GH_Document OnPingDocument() => m_document ?? (Attributes?.Parent?.DocObject as GH_DocumentObject)?.m_document;

        public virtual void ExpireSolution(bool recompute)
        {
            var doc = OnPingDocument();
            if (recompute) doc?.NewSolution(false);
        }

        /// <summary>
        /// Does nothing in this stub, whereas Grasshopper's version marks the object's viewport
        /// preview as out of date and, with redraw set, can have the viewports redrawn.
        /// </summary>
        public void ExpirePreview(bool redraw) { }

        public virtual void OnDisplayExpired(bool redraw) { }

        /// <summary>Nothing in the stand-in listens to object changes.</summary>
        public void OnObjectChanged(GH_ObjectEventType type) { }

        public void RecordUndoEvent(string name) => OnPingDocument()?.UndoUtil.RecordEvent(name);

        protected virtual string HtmlHelp_Source() => Description;

        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }

        /// <summary>
        /// Builds a much shorter menu than Grasshopper, whose context menu also holds entries such
        /// as the name box, Preview, Enabled and Help; here only the additional items and, for
        /// bake-capable objects, a Bake item that bakes into the active Rhino document are added.
        /// </summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            AppendAdditionalMenuItems(menu);
            if (this is IGH_BakeAwareObject bake && bake.IsBakeCapable)
                Menu_AppendItem(menu, "Bake", (s, e) => bake.BakeGeometry(Rhino.RhinoDoc.ActiveDoc, new List<Guid>()));
            return true;
        }

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, null, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked) => Menu_AppendItem(menu, text, click, null, enabled, @checked);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon) => Menu_AppendItem(menu, text, click, icon, true, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text, icon) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu?.Items.Add(item);
            return item;
        }

        public delegate void ColourEventHandler(GH_ColourPicker sender, GH_ColourPickerEventArgs e);

        /// <summary>
        /// The lockOnFocus argument is ignored in this stub; in Grasshopper it keeps the menu open
        /// while the text box has focus.
        /// </summary>
        public static ToolStripTextBox Menu_AppendTextItem(ToolStrip menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown, GH_MenuTextBox.TextChangedEventHandler textchanged, bool lockOnFocus)
        {
            var item = new ToolStripTextBox { Text = text };
            var box = new GH_MenuTextBox(item);
            if (textchanged != null) item.TextChanged += (s, e) => textchanged(box, item.Text);
            if (keydown != null) item.KeyDown += (s, e) => keydown(box, e);
            menu?.Items.Add(item);
            return item;
        }

        /// <summary>
        /// The keydown handler is ignored in this stub, unlike Grasshopper, which hooks it to the
        /// hosted control; only enabled and width are applied.
        /// </summary>
        public static ToolStripControlHost Menu_AppendCustomItem(ToolStrip menu, Control control, EventHandler keydown, bool enabled, int width)
        {
            var item = Menu_AppendCustomItem(menu, control);
            item.Enabled = enabled;
            item.Width = width;
            return item;
        }

        public static ToolStripControlHost Menu_AppendCustomItem(ToolStrip menu, Control control)
        {
            var item = new ToolStripControlHost(control);
            menu?.Items.Add(item);
            return item;
        }

        public static GH_ColourPicker Menu_AppendColourPicker(ToolStrip menu, Color colour, ColourEventHandler colourchanged)
        {
            var picker = new GH_ColourPicker { Colour = colour };
            if (colourchanged != null) picker.ColourChanged += (s, e) => colourchanged(s, e);
            Menu_AppendCustomItem(menu, picker);
            return picker;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            return true;
        }

        /// <summary>
        /// Only the nickname is read back in this stub; Grasshopper also restores the instance Guid
        /// and name that Write stores, while here the object keeps the new Guid it was made with.
        /// </summary>
        public virtual bool Read(GH_IReader reader)
        {
            string nick = NickName;
            if (reader.TryGetString("NickName", ref nick)) NickName = nick;
            return true;
        }

        public override string ToString() => Name;
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        private bool _locked;

        protected GH_ActiveObject() { }

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public bool Locked
        {
            get => _locked;
            set
            {
                if (_locked == value) return;
                _locked = value;
                ExpireSolution(false);
            }
        }

        public GH_SolutionPhase Phase { get; set; } = GH_SolutionPhase.Blank;
        /// <summary>
        /// Always zero in this stub; Grasshopper reports the time the object spent solving.
        /// </summary>
        public virtual TimeSpan ProcessorTime => TimeSpan.Zero;

        public GH_RuntimeMessageLevel RuntimeMessageLevel => _messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : _messages.Max(m => m.Key);

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => _messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            if (!_messages.Any(m => m.Key == level && m.Value == text))
                _messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        public void ClearRuntimeMessages() => _messages.Clear();

        public virtual void ClearData()
        {
            ClearRuntimeMessages();
            Phase = GH_SolutionPhase.Blank;
        }

        public abstract void CollectData();
        public abstract void ComputeData();

        /// <summary>Clears this object and everything downstream; with recompute, the document solves again.</summary>
        public override void ExpireSolution(bool recompute)
        {
            ExpireDownStream(new HashSet<IGH_ActiveObject>());
            base.ExpireSolution(recompute);
        }

        internal void ExpireDownStream(HashSet<IGH_ActiveObject> done)
        {
            if (!done.Add(this)) return;
            ClearData();
            foreach (var next in DownStreamObjects()) (next as GH_ActiveObject)?.ExpireDownStream(done);
        }

        internal abstract IEnumerable<IGH_ActiveObject> DownStreamObjects();

        /// <summary>The object a parameter belongs to on the canvas: its component, or the floating parameter itself.</summary>
        internal static IGH_ActiveObject TopLevel(IGH_Param param) => param.Attributes?.Parent?.DocObject as IGH_ActiveObject ?? param;
        internal abstract IEnumerable<IGH_ActiveObject> UpStreamObjects();
    }
}
