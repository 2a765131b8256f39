// The host's part of Grasshopper for the example and the tests: load the plug-in, place an object on a canvas,
// feed its inputs, solve, run due scheduled solutions, click, open menus and paint.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace NorriNex.Example
{
    /// <summary>
    /// Drives one plug-in object the way a user would. Each Host owns a canvas and a document,
    /// keeps the object made by Create in Object and the helpers made by Add in Added, and turns
    /// short text specs into inputs, clicks, menu picks, dialog answers and a text report. Click,
    /// Menu and Type end in Solve, so their effect shows in the next Report.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Static, so every Host in the process shares one load, and the lock stops two threads
        /// from loading the assembly twice. If LoadAssembly returns null, _info stays null and the
        /// next call tries again.
        /// </summary>
        private static readonly object LoadLock = new object();
        private static GH_AssemblyInfo _info;

        public GH_Canvas Canvas { get; }
        public GH_Document Document { get; }
        public IGH_DocumentObject Object { get; private set; }
        public List<IGH_DocumentObject> Added { get; } = new List<IGH_DocumentObject>();
        /// <summary>
        /// Field initializers run before the constructor body, so this snapshot holds the Rhino
        /// objects that existed before this Host was made. AddToRhino adds its own ids to it, which
        /// leaves Report listing only objects that appeared since, other than AddToRhino's.
        /// </summary>
        private readonly HashSet<Guid> _rhinoObjectsBefore = new HashSet<Guid>(Rhino.RhinoDoc.ActiveDoc.Objects.Select(o => o.Id));

        /// <summary>
        /// Goes through Load on every read; after the first load that costs only a lock and a null
        /// check.
        /// </summary>
        public static GH_AssemblyInfo Info => Load();

        /// <summary>Loads NorriNex.gha from beside this program, once.</summary>
        public static GH_AssemblyInfo Load()
        {
            lock (LoadLock)
            {
                if (_info == null)
                {
                    // CodeBase is a URI, so it goes through Uri.LocalPath to become a file path.
                    // The .gha is looked for beside the running assembly, not in the working
                    // directory.
                    var dir = Path.GetDirectoryName(new Uri(typeof(Host).Assembly.CodeBase).LocalPath);
                    _info = Instances.ComponentServer.LoadAssembly(Path.Combine(dir, "NorriNex.gha"));
                }
                return _info;
            }
        }

        public Host()
        {
            // Loads the plug-in before anything else, so its objects are known to FindObjectByName
            // when Create runs.
            Load();
            Canvas = new GH_Canvas();
            Document = new GH_Document();
            Canvas.Document = Document;
            // Registers the document with Grasshopper's document server, as an opened document
            // would be.
            Instances.DocumentServer.AddDocument(Document);
        }

        /// <summary>Creates an object by name or nickname and places it on the canvas.</summary>
        public IGH_DocumentObject Create(string name) => Object = Place(name, new PointF(100, 100));

        /// <summary>Creates an object by name or nickname and adds it to the document at a pivot.</summary>
        private IGH_DocumentObject Place(string name, PointF pivot)
        {
            // The lookup goes through the component server, so both the plug-in's objects and
            // Grasshopper's own are found. An unknown name throws rather than returning null.
            var proxy = Instances.ComponentServer.FindObjectByName(name) ?? throw new ArgumentException("No object named " + name);
            var obj = proxy.CreateInstance();
            // The pivot is set before AddObject, so the object enters the document already in its
            // place.
            obj.Attributes.Pivot = pivot;
            Document.AddObject(obj, false);
            return obj;
        }

        /// <summary>Places another object (the plug-in's or Grasshopper's own, NAME or NAME=NICKNAME) left of the object, one under the other.</summary>
        public IGH_DocumentObject Add(string spec)
        {
            // Only the first '=' splits the spec: "Number Slider=Width" places a Number Slider
            // nicknamed Width, and "A=b=c" gives the nickname "b=c". Each added object goes 40
            // units below the one before it, at x -100, so the third one gets y 100 + 40 * 2 =
            // 180.
            int eq = spec.IndexOf('=');
            var obj = Place(eq < 0 ? spec : spec.Substring(0, eq), new PointF(-100, 100 + 40 * Added.Count));
            if (eq >= 0) obj.NickName = spec.Substring(eq + 1);
            Added.Add(obj);
            return obj;
        }

        /// <summary>Wires the last added object (a parameter, else its first output) into an input, beside its other sources.</summary>
        public void Wire(string input)
        {
            // Wires from the most recent Add. A parameter is its own source; anything else is cast
            // to a component and gives its first output, so an object that is neither throws on
            // the cast. AddSource keeps the input's other sources.
            var from = Added.LastOrDefault() ?? throw new InvalidOperationException("No object was added to wire");
            var source = from as IGH_Param ?? ((IGH_Component)from).Params.Output[0];
            (Input(input) ?? throw new ArgumentException("No input named " + input)).AddSource(source);
            (Object as IGH_ActiveObject)?.ExpireSolution(false);
        }

        /// <summary>
        /// Input and Output look only on Object, the one made by Create, and return null when
        /// nothing matches.
        /// </summary>
        public IGH_Param Input(string name) => FindParam(Inputs(Object), name);
        /// <summary>
        /// A floating parameter has no output list, so the lookup falls back to Inputs, where the
        /// parameter stands for itself.
        /// </summary>
        public IGH_Param Output(string name) => FindParam((Object as IGH_Component)?.Params.Output ?? Inputs(Object), name);

        /// <summary>A component's inputs; a floating parameter is its own input (and output).</summary>
        private static List<IGH_Param> Inputs(IGH_DocumentObject obj) =>
            (obj as IGH_Component)?.Params.Input ?? (obj is IGH_Param param ? new List<IGH_Param> { param } : null);

        /// <summary>
        /// Three passes, in order of precedence: exact Name, then exact NickName, then Name
        /// ignoring case. So "radius" finds a parameter named "Radius" only when no parameter is
        /// named or nicknamed exactly "radius". A null list, from an object that is neither a
        /// component nor a parameter, gives null.
        /// </summary>
        private static IGH_Param FindParam(List<IGH_Param> list, string name)
        {
            if (list == null) return null;
            return list.FirstOrDefault(p => p.Name == name) ?? list.FirstOrDefault(p => p.NickName == name)
                ?? list.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Wires a source holding the given values into an input (';' separates items, '|' branches);
        /// "@NAME[/OUTPUT][?Input=value&amp;Input=value]" wires the output (first by default) of another object placed upstream.</summary>
        public void SetInput(string name, string text) => SetInput(Object, name, text);

        /// <summary>
        /// Builds the source first, then replaces whatever fed the input, then expires the target
        /// so the next Solve recomputes it. It serves both Object and, through Upstream, the
        /// components placed upstream.
        /// </summary>
        private void SetInput(IGH_DocumentObject target, string name, string text)
        {
            var input = FindParam(Inputs(target), name) ?? throw new ArgumentException("No input named " + name);
            // Upstream either throws or returns an output, so source stays null only for plain
            // values.
            IGH_Param source = text.StartsWith("@") ? Upstream(text.Substring(1)) : null;
            if (source == null)
            {
                var values = new Param_GenericObject { NickName = name };
                // The index of each '|' part becomes the branch path: "1;2|3" puts 1 and 2 under
                // {0} and 3 under {1}. An empty part adds no items, so "1||3" leaves {1} empty and
                // puts 3 under {2}.
                var branches = text.Split('|');
                for (int b = 0; b < branches.Length; b++)
                    foreach (var item in SplitItems(branches[b]))
                        values.PersistentData.Append(GH_Convert.ToGoo(Parse(item)), new GH_Path(b));
                // The value holder goes into the document, so it takes part in solutions like any
                // parameter on the canvas.
                Document.AddObject(values, false);
                source = values;
            }
            // Sources are copied to a list first because RemoveSource changes the collection being
            // walked. Each old source is both unwired and deleted from the document, including one
            // wired by Wire, so setting the same input twice leaves only the second value.
            foreach (var old in input.Sources.ToList())
            {
                input.RemoveSource(old);
                Document.RemoveObject(old, false);
            }
            input.AddSource(source);
            (target as IGH_ActiveObject)?.ExpireSolution(false);
        }

        private IGH_Param Upstream(string spec)
        {
            // Everything before the first '?' is NAME[/OUTPUT]; the rest is Input=value pairs
            // split on '&'. For example, "@Circle/Circle?Radius=2" places a Circle, sets its
            // Radius to 2 and wires its Circle output.
            int q = spec.IndexOf('?');
            var head = (q < 0 ? spec : spec.Substring(0, q)).Split('/');
            // Upstream components are placed at (-100, 100), the spot of the first Add. They must
            // be components, since only a component's output can be picked.
            var component = Place(head[0], new PointF(-100, 100)) as IGH_Component ?? throw new ArgumentException(head[0] + " is not a component");
            // Each pair is set through SetInput again, so a value may itself be "@..." and build a
            // chain. A pair without '=' fails in Substring.
            if (q >= 0)
                foreach (var pair in spec.Substring(q + 1).Split('&'))
                    SetInput(component, pair.Substring(0, pair.IndexOf('=')), pair.Substring(pair.IndexOf('=') + 1));
            return head.Length > 1 ? FindParam(component.Params.Output, head[1]) ?? throw new ArgumentException("No output named " + head[1]) : component.Params.Output[0];
        }

        /// <summary>Splits a list on ';'; the bare points after a "polyline:" or "mesh:" item belong to it.</summary>
        private static IEnumerable<string> SplitItems(string text)
        {
            var items = new List<string>();
            // An empty branch gives no items at all, not one empty item.
            if (text.Length == 0) return items;
            foreach (var piece in text.Split(';'))
            {
                // A piece joins the open polyline or mesh item only when it has no ':' and exactly
                // three comma parts. So "polyline:0,0,0;1,0,0;1,1,0;2" gives
                // "polyline:0,0,0;1,0,0;1,1,0" and "2". A bare x,y,z point written right after
                // such an item is absorbed into it too.
                if (items.Count > 0 && (items[items.Count - 1].StartsWith("polyline:") || items[items.Count - 1].StartsWith("mesh:")) && piece.IndexOf(':') < 0 && piece.Split(',').Length == 3)
                    items[items.Count - 1] += ";" + piece;
                else
                    items.Add(piece);
            }
            return items;
        }

        /// <summary>
        /// Splits on both ',' and ';' because joined polyline and mesh points keep their ';'
        /// separators. Parsing uses the invariant culture, so '.' is the decimal mark, and a
        /// non-number throws FormatException.
        /// </summary>
        private static double[] Numbers(string text) =>
            text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>Reads a value as the example's syntax gives it: numbers, booleans, x,y,z points, text.</summary>
        public static object Parse(string text)
        {
            var inv = CultureInfo.InvariantCulture;
            var t = text.Trim();
            // colon > 0 means a leading ':' names no kind. A prefix that matches no kind below,
            // such as "http:", falls through to the number, boolean and point checks and ends as
            // text.
            int colon = t.IndexOf(':');
            if (colon > 0)
            {
                var kind = t.Substring(0, colon);
                if (kind == "dot")
                {
                    // Splits into at most four parts, so the dot's text may hold commas:
                    // "dot:1,2,3,Hello, world" gives the text "Hello, world" at (1,2,3).
                    var dot = t.Substring(colon + 1).Split(new[] { ',' }, 4);
                    return new TextDot(dot[3], new Point3d(double.Parse(dot[0], inv), double.Parse(dot[1], inv), double.Parse(dot[2], inv)));
                }
                // Loads the image from the file path after the colon.
                if (kind == "image") return new System.Drawing.Bitmap(t.Substring(colon + 1));
                // Only the kinds that take numbers are parsed here, so other prefixes never reach
                // Numbers.
                var n = kind == "polyline" || kind == "mesh" || kind == "circle" || kind == "box" || kind == "line" || kind == "plane" || kind == "rect" ? Numbers(t.Substring(colon + 1)) : null;
                switch (kind)
                {
                    // One vertex per three numbers; n.Length / 3 truncates, so a trailing one or
                    // two numbers are ignored.
                    case "polyline": return new PolylineCurve(Enumerable.Range(0, n.Length / 3).Select(k => new Point3d(n[3 * k], n[3 * k + 1], n[3 * k + 2])));
                    case "mesh":
                        var mesh = new Mesh();
                        for (int k = 0; k + 2 < n.Length; k += 3) mesh.Vertices.Add(n[k], n[k + 1], n[k + 2]);
                        // Exactly four vertices make one quad; any other count gives a triangle on
                        // the first three.
                        if (mesh.Vertices.Count == 4) mesh.Faces.AddFace(0, 1, 2, 3);
                        else mesh.Faces.AddFace(0, 1, 2);
                        return mesh;
                    case "circle": return new Circle(new Point3d(n[0], n[1], n[2]), n[3]);
                    // Corners are given as x1,y1,x2,y2 on the world XY plane at z 0.
                    case "rect": return new Rectangle3d(Plane.WorldXY, new Point3d(n[0], n[1], 0), new Point3d(n[2], n[3], 0));
                    // Six numbers read as minX, minY, minZ, maxX, maxY, maxZ of an axis-aligned
                    // box.
                    case "box": return new Box(new BoundingBox(n[0], n[1], n[2], n[3], n[4], n[5]));
                    case "line": return new Line(n[0], n[1], n[2], n[3], n[4], n[5]);
                    // Six numbers give an origin and a normal; three give an origin with the Z
                    // axis as the normal.
                    case "plane": return n.Length >= 6 ? new Plane(new Point3d(n[0], n[1], n[2]), new Vector3d(n[3], n[4], n[5])) : new Plane(new Point3d(n[0], n[1], n[2]), Vector3d.ZAxis);
                }
            }
            // The order matters: int is tried before double, so "3" becomes int 3 and "3.5"
            // becomes a double. bool.TryParse ignores case, so "true" and "True" both work.
            if (int.TryParse(t, NumberStyles.Integer, inv, out int i)) return i;
            if (double.TryParse(t, NumberStyles.Float, inv, out double d)) return d;
            if (bool.TryParse(t, out bool b)) return b;
            var parts = t.Split(',');
            // "1,2,3" becomes a Point3d, while "1,2" is neither a number nor a point and stays
            // text.
            if (parts.Length == 3 && parts.All(p => double.TryParse(p, NumberStyles.Float, inv, out _)))
                return new Point3d(double.Parse(parts[0], inv), double.Parse(parts[1], inv), double.Parse(parts[2], inv));
            // Returns the untrimmed input, so text keeps its surrounding spaces.
            return text;
        }

        /// <summary>
        /// NewSolution(false) does not expire every object first, so only what SetInput, Wire or an
        /// action expired is recomputed.
        /// </summary>
        public void Solve() => Document.NewSolution(false);

        /// <summary>Adds geometry to the Rhino document, as if the model already held it.</summary>
        public Guid AddToRhino(string text)
        {
            // Tries plain geometry, then a curve conversion (lines, circles, rectangles), then a
            // Point3d as a point object, then a Brep conversion (boxes). The first that succeeds
            // is added; text that gives none of them throws.
            var value = Parse(text);
            var geometry = value as GeometryBase ?? (GH_Convert.TryConvert(value, out Curve curve) ? curve : null)
                ?? (value is Point3d p ? new Rhino.Geometry.Point(p) : null) ?? (GH_Convert.TryConvert(value, out Brep brep) ? (GeometryBase)brep : null);
            var id = Rhino.RhinoDoc.ActiveDoc.Objects.Add(geometry ?? throw new ArgumentException("Not geometry: " + text));
            // The new id joins the before-set, so Report does not list this setup geometry among
            // the results.
            _rhinoObjectsBefore.Add(id);
            return id;
        }

        /// <summary>Draws the object's viewport preview, as Rhino's display would after a solution.</summary>
        public void Preview()
        {
            // A hidden or non-previewing object draws nothing. Wires are drawn before meshes, with
            // default preview arguments.
            if (Object is IGH_PreviewObject preview && !preview.Hidden)
            {
                var args = new GH_PreviewArgs();
                preview.DrawViewportWires(args);
                preview.DrawViewportMeshes(args);
            }
        }

        /// <summary>Runs the window messages (awaited work resumes there) and the document's scheduled solutions as they fall due, for the given time.</summary>
        public void Run(int milliseconds)
        {
            // Loops until the deadline in UTC. DoEvents runs queued window messages, including the
            // Answer timers and continuations posted to the UI thread.
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                Application.DoEvents();
                // When RunDueSchedules reports that nothing ran, a 1 ms sleep keeps the loop from
                // spinning.
                if (!Document.RunDueSchedules()) Thread.Sleep(1);
            }
        }

        private PointF CanvasPoint(string xy)
        {
            // Offsets are floats in the invariant culture, added to the top-left of the object's
            // bounds: "10,5" with bounds at (100, 100) hits canvas point (110, 105). The bounds
            // are read at call time, so they follow any change of layout.
            var parts = xy.Split(',').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            var bounds = Object.Attributes.Bounds;
            return new PointF(bounds.X + parts[0], bounds.Y + parts[1]);
        }

        /// <summary>A click at X,Y relative to the object's bounds; X,Y,2 double-clicks; X1,Y1>X2,Y2 drags.</summary>
        public void Click(string spec)
        {
            // A third part "2" is checked before '>', so "10,5,2>20,5" double-clicks rather than
            // drags.
            var ends = spec.Split('>');
            var parts = ends[0].Split(',');
            var from = CanvasPoint(parts[0] + "," + parts[1]);
            if (parts.Length > 2 && parts[2].Trim() == "2")
            {
                // A down and an up precede the double-click message, as a real mouse would send
                // them.
                Canvas.SendMouseDown(from);
                Canvas.SendMouseUp(from);
                Canvas.SendMouseDoubleClick(from);
            }
            else if (ends.Length > 1)
            {
                var to = CanvasPoint(ends[1]);
                Canvas.SendMouseDown(from);
                // Ten moves with the left button held, each a tenth of the way: dragging from x
                // 110 to 160 moves to 115, 120 and so on up to 160.
                for (int s = 1; s <= 10; s++)
                    Canvas.SendMouseMove(new PointF(from.X + (to.X - from.X) * s / 10, from.Y + (to.Y - from.Y) * s / 10), MouseButtons.Left);
                Canvas.SendMouseUp(to);
            }
            else
            {
                Canvas.SendMouseDown(from);
                Canvas.SendMouseUp(from);
            }
            // Solves after the click, so any value the click changed takes effect before the next
            // step.
            Solve();
        }

        /// <summary>Opens the object's context menu and clicks the item with the given text; "Name=text" types into a menu text box.</summary>
        public void Menu(string text)
        {
            // A menu already open on the canvas, for example one opened by a click, takes
            // precedence and is closed after the pick. Otherwise the object's context menu is
            // built into a fresh strip, used and disposed.
            var open = OpenMenus().LastOrDefault();
            if (open != null)
            {
                Pick(open, text);
                open.Close();
            }
            else
                using (var menu = new ContextMenuStrip())
                {
                    Object.AppendMenuItems(menu);
                    Pick(menu, text);
                }
            Solve();
        }

        /// <summary>The drop-down menus the plug-in has shown on the canvas (a click that opens one) and that are still open.</summary>
        public static List<ToolStripDropDown> OpenMenus()
        {
            // Reads ToolStripManager's non-public static field through reflection; a missing
            // field, or one of another type, gives an empty result. The list is copied with ToList
            // before enumerating, and dead weak references have a null Target, which OfType drops.
            var strips = typeof(ToolStripManager).GetField("toolstrips", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.GetValue(null) as List<WeakReference>;
            return strips == null ? new List<ToolStripDropDown>() : strips.ToList().Select(w => w.Target).OfType<ToolStripDropDown>().Where(d => d.Visible).ToList();
        }

        private static void Pick(ToolStrip menu, string text)
        {
            // eq > 0, so text starting with '=' is not a field spec. A field spec first tries text
            // boxes among the menu's own items, matched by Name or ToolTipText, then labelled
            // controls in custom items and their submenus.
            int eq = text.IndexOf('=');
            var box = eq > 0 ? menu.Items.OfType<ToolStripTextBox>().FirstOrDefault(b => b.Name == text.Substring(0, eq) || b.ToolTipText == text.Substring(0, eq)) : null;
            if (box != null) box.Text = text.Substring(eq + 1);
            else if (eq > 0 && LabelledControl(menu.Items, text.Substring(0, eq)) is Control field) SetField(field, text.Substring(eq + 1));
            else
            {
                // Anything else, including a field spec that matched no field, is taken as an item
                // text. An exact trimmed match anywhere in the tree wins over a case-insensitive
                // substring match; if neither is found, the error lists every item text.
                var item = FindItem(menu.Items, text, true) ?? FindItem(menu.Items, text, false)
                    ?? throw new ArgumentException("No menu item " + text + "; the menu has: " + string.Join(", ", MenuTexts(menu.Items)));
                item.PerformClick();
            }
        }

        /// <summary>The input control beside a label with the given text in a menu's custom item.</summary>
        private static Control LabelledControl(ToolStripItemCollection items, string label)
        {
            // Only the host's direct child controls are searched for a Label or CheckBox with
            // exactly that trimmed text.
            foreach (var host in items.OfType<ToolStripControlHost>())
            {
                var controls = host.Control.Controls.Cast<Control>().ToList();
                var caption = controls.FirstOrDefault(c => (c is Label || c is CheckBox) && c.Text.Trim() == label);
                if (caption == null) continue;
                // A check box carries its own label, so it is the field itself.
                if (caption is CheckBox) return caption;
                // In a table, the field is the control in column 1 of the label's row.
                if (host.Control is TableLayoutPanel table)
                    return table.GetControlFromPosition(1, table.GetPositionFromControl(caption).Row);
                // Otherwise the field is the first child that is not a Label.
                return controls.FirstOrDefault(c => !(c is Label));
            }
            // Submenus are searched only after the top-level hosts fail; the search is depth first
            // and the first hit wins.
            return items.OfType<ToolStripDropDownItem>().Select(drop => LabelledControl(drop.DropDownItems, label)).FirstOrDefault(c => c != null);
        }

        private static void SetField(Control field, string value)
        {
            // Numbers and booleans are parsed strictly (invariant culture, bool.Parse), so bad
            // text throws rather than leaving the field unchanged.
            if (field is NumericUpDown number) number.Value = decimal.Parse(value, CultureInfo.InvariantCulture);
            else if (field is CheckBox check) check.Checked = bool.Parse(value);
            else if (field is TrackBar track)
            {
                // Setting Value from code does not raise Scroll, so OnScroll is raised to run what
                // a user's drag would.
                track.Value = int.Parse(value, CultureInfo.InvariantCulture);
                Raise(track, "OnScroll", EventArgs.Empty);
            }
            else if (field is ComboBox combo)
            {
                // IndexOf compares the items with the string, so an unmatched value gives -1 and
                // clears the selection. SelectionChangeCommitted is raised by hand because it
                // fires only for user changes.
                combo.SelectedIndex = combo.Items.IndexOf(value);
                Raise(combo, "OnSelectionChangeCommitted", EventArgs.Empty);
            }
            else field.Text = value;
        }

        /// <summary>Raises a control's event as the user's action would.</summary>
        private static void Raise(Control control, string method, EventArgs e)
        {
            // Looks up the non-public instance method whose single parameter is exactly e's
            // runtime type, so a KeyEventArgs finds OnKeyDown(KeyEventArgs).
            control.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Pending dialog answers. A running timer polls for the one at the front, which leaves the
        /// queue only once its button is found.
        /// </summary>
        private readonly Queue<string> _answers = new Queue<string>();

        /// <summary>Answers the next dialog that opens, as a user would: "Button" clicks that button, "Button:text" first types
        /// the text into the dialog's text fields ('|' between fields, top to bottom). Several answers go to dialogs in turn.</summary>
        public void Answer(string spec)
        {
            _answers.Enqueue(spec);
            // Starts polling only when the queue was empty; otherwise the running chain reaches
            // this answer once the ones before it are used.
            if (_answers.Count == 1) AnswerNext();
        }

        private void AnswerNext()
        {
            // Peeks rather than dequeues: the answer stays queued until a dialog with its button
            // appears, so a later Answer call does not start a second poller.
            var spec = _answers.Peek();
            int colon = spec.IndexOf(':');
            string button = colon < 0 ? spec : spec.Substring(0, colon), text = colon < 0 ? null : spec.Substring(colon + 1);
            // A Windows Forms timer ticks on the UI thread, so it fires while a modal dialog runs
            // its own message loop or while Run pumps messages.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                // Mnemonic '&' marks are removed before comparing, so "OK" matches a button
                // labelled "&OK". Without such a dialog and button, the tick returns and polling
                // goes on.
                var target = form == null ? null : Descendants(form).FirstOrDefault(c => c is Button && c.Text.Replace("&", "") == button) as Button;
                if (target == null) return;
                timer.Stop();
                timer.Dispose();
                _answers.Dequeue();
                if (text != null)
                {
                    // Editable text boxes and editable combo boxes are ordered top to bottom, then
                    // left to right, in form coordinates, so "a|b" fills the two upper-most
                    // fields. Extra texts or extra fields are left out.
                    var fields = Descendants(form).Where(c => (c is TextBoxBase box && !box.ReadOnly) || (c is ComboBox combo && combo.DropDownStyle != ComboBoxStyle.DropDownList))
                        .OrderBy(c => form.PointToClient(c.PointToScreen(System.Drawing.Point.Empty)).Y).ThenBy(c => form.PointToClient(c.PointToScreen(System.Drawing.Point.Empty)).X).ToList();
                    var texts = text.Split('|');
                    for (int i = 0; i < texts.Length && i < fields.Count; i++) fields[i].Text = texts[i];
                }
                // The next answer's timer starts before the click. If the click opens another
                // modal dialog, which blocks here, that dialog is still answered from within its
                // own loop.
                if (_answers.Count > 0) AnswerNext();
                target.PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// Depth first, each control before its children.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>Types text into the text box open on the canvas and presses Enter (Ctrl+Enter where a multi-line box stays open).</summary>
        public void Type(string text)
        {
            // Only TextBoxes that are direct children of the canvas are looked at, and the last of
            // them is taken.
            var box = Canvas.Controls.OfType<TextBox>().LastOrDefault() ?? throw new InvalidOperationException("No text box is open on the canvas");
            box.Text = text;
            Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            // If the box is multi-line and still on the canvas after Enter, Ctrl+Enter is sent as
            // well.
            if (box.Multiline && box.Parent == Canvas) Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter | Keys.Control));
            Solve();
        }

        private static ToolStripItem FindItem(ToolStripItemCollection items, string text, bool exact)
        {
            foreach (ToolStripItem item in items)
            {
                // A null Text counts as empty. The comparison uses the trimmed text and is
                // case-sensitive when exact.
                var t = item.Text?.Trim() ?? "";
                // Depth first, each item before its submenu. In the substring pass "bake" matches
                // "Bake Selected", and an empty search text matches the first item.
                if (exact ? t == text : t.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) return item;
                if (item is ToolStripDropDownItem drop)
                {
                    var found = FindItem(drop.DropDownItems, text, exact);
                    if (found != null) return found;
                }
            }
            return null;
        }

        private static IEnumerable<string> MenuTexts(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                // Blank texts, such as separators, are skipped; the list serves only the error
                // message in Pick.
                if (!string.IsNullOrWhiteSpace(item.Text)) yield return item.Text.Trim();
                if (item is ToolStripDropDownItem drop)
                    foreach (var t in MenuTexts(drop.DropDownItems)) yield return t;
            }
        }

        /// <summary>Puts the last placed object (the last added, else the object) into the group with the given nickname, made when missing.</summary>
        public GH_Group Group(string nickname)
        {
            // The first group with that nickname is reused, so calls with the same nickname
            // collect objects into one group.
            var group = Document.Objects.OfType<GH_Group>().FirstOrDefault(g => g.NickName == nickname);
            if (group == null)
            {
                group = new GH_Group { NickName = nickname };
                // The new group is inserted at index 0 of the document's objects.
                Document.AddObject(group, false, 0);
            }
            // The last Add wins over Object, so after any Add the created object itself is not
            // grouped by this call.
            group.AddObject((Added.LastOrDefault() ?? Object).InstanceGuid);
            return group;
        }

        /// <summary>Paints the canvas around the object into a PNG file.</summary>
        public void Png(string file)
        {
            // The size follows the object's bounds plus 20 units on each side and 20 more at the
            // bottom; Math.Max(1, ...) keeps an empty bound from giving zero size. For example,
            // bounds of 120 by 60 give a 160 by 120 bitmap.
            var bounds = Object.Attributes.Bounds;
            int margin = 20;
            using (var bitmap = new Bitmap((int)Math.Max(1, bounds.Width) + 2 * margin, (int)Math.Max(1, bounds.Height) + 2 * margin + 20))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.FromArgb(210, 210, 210));
                // Shifts the canvas so the bounds' top-left lands at (20, 20) in the image.
                g.TranslateTransform(margin - bounds.X, margin - bounds.Y);
                Canvas.Render(g);
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        /// <summary>
        /// An empty item prints as "&lt;null&gt;", so it still shows in the report.
        /// </summary>
        public static string Describe(IGH_Goo goo) => goo == null ? "<null>" : goo.ToString();

        private static void ReportOutputs(StringBuilder sb, IGH_DocumentObject obj, string indent)
        {
            // A component reports its outputs, anything else reports itself as a parameter. An
            // object that is neither becomes a null entry, which the next line filters out.
            var outputs = obj is IGH_Component component ? component.Params.Output : new List<IGH_Param> { obj as IGH_Param };
            foreach (var p in outputs.Where(p => p != null))
            {
                sb.AppendLine($"{indent}{p.Name} ({p.NickName}):");
                foreach (var path in p.VolatileData.Paths)
                {
                    var branch = p.VolatileData.get_Branch(path);
                    for (int i = 0; i < branch.Count; i++)
                        sb.AppendLine($"{indent}  {path} [{i}] {Describe(branch[i] as IGH_Goo)}");
                }
            }
        }

        /// <summary>Every output's data tree, then the runtime messages, then the added objects' outputs.</summary>
        public string Report()
        {
            // The sections come in a fixed order: Object's outputs, its runtime messages from
            // errors down to remarks, its component message, each added object's outputs and
            // message, then new Rhino document objects.
            var sb = new StringBuilder();
            ReportOutputs(sb, Object, "");
            if (Object is IGH_ActiveObject active)
                foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                    foreach (var m in active.RuntimeMessages(level))
                        sb.AppendLine($"{level}: {m}");
            if (Object is IGH_Component c && !string.IsNullOrEmpty(c.Message)) sb.AppendLine("Message: " + c.Message);
            foreach (var obj in Added)
            {
                sb.AppendLine($"Added {obj.Name} \"{obj.NickName}\":");
                ReportOutputs(sb, obj, "  ");
                if (obj is IGH_Component ac && !string.IsNullOrEmpty(ac.Message)) sb.AppendLine("  Message: " + ac.Message);
            }
            // Lists only objects not in the before-set. TrimEnd drops the trailing space when an
            // object has no name.
            foreach (var obj in Rhino.RhinoDoc.ActiveDoc.Objects.Where(o => !_rhinoObjectsBefore.Contains(o.Id)))
                sb.AppendLine($"Rhino document: {obj.ObjectType} {Describe(GH_Convert.ToGoo(obj.Geometry))} {obj.Attributes.Name}".TrimEnd());
            return sb.ToString();
        }

        /// <summary>The objects the plug-in offers, with their inputs and outputs.</summary>
        public static string List()
        {
            // Loads first, so the plug-in's proxies are among those listed. Every proxy the
            // component server knows is listed, sorted by category, then subcategory, then name.
            Load();
            var sb = new StringBuilder();
            foreach (var proxy in Instances.ComponentServer.ObjectProxies.OrderBy(p => p.Desc.Category).ThenBy(p => p.Desc.SubCategory).ThenBy(p => p.Desc.Name))
            {
                var d = proxy.Desc;
                sb.Append($"{d.Name} ({d.NickName}) [{d.Category} / {d.SubCategory}]");
                // Each proxy is instantiated to read its parameters; only components get the
                // in/out part.
                if (proxy.CreateInstance() is IGH_Component c)
                    sb.Append($"  in: {string.Join(", ", c.Params.Input.Select(p => p.Name))}  out: {string.Join(", ", c.Params.Output.Select(p => p.Name))}");
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
