/*
 * Turns a list of Rhino curves into a Grasshopper canvas markup and previews it on the component.
 * SolveInstance reads the inputs and scales the curves about their shared bounding-box centre. It
 * then converts them to polylines at the menu-set tolerance, builds a GH_Markup and keeps its
 * GraphicsPath, colour, width and dash index in fields that AttributesSketch draws in the Wires
 * channel. The markup is added to the document only when the Create input goes from false to true,
 * through a scheduled solution. The context menu edits the tolerance and preview flag, both saved
 * with the document, and can start freehand canvas sketching.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;

namespace NorriNex
{
    /// <summary>
    /// Grasshopper component with no outputs. Its public fields are read by AttributesSketch while
    /// rendering, so SolveInstance must set them before the canvas redraws.
    /// </summary>
    public class CreateSketch : GH_Component
    {
        public bool lockunlock = false;
        public bool showhide = true;
        /// <summary>
        /// Polyline conversion tolerance passed to ToPolyline. It is edited in the menu and
        /// persisted under PolyTolerance.
        /// </summary>
        public double tolerance = 1;
        /// <summary>
        /// Previous value of the Create input. It detects a false-to-true change so that one toggle
        /// adds one markup rather than one per solve.
        /// </summary>
        private bool lastCreate = false;
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.sketch_cre; } }
        public override Guid ComponentGuid { get { return new Guid("5CAA6D29-5B17-4D15-8C20-D88B06DA4E4C"); } }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        /// <summary>
        /// Outline of the last built markup, drawn by AttributesSketch. It is null when no non-null
        /// curve was supplied.
        /// </summary>
        public System.Drawing.Drawing2D.GraphicsPath path;
        public double pathwidth;
        public Color pathcolor;
        /// <summary>
        /// Indexes both the patterns list and the pen list in AttributesSketch.Render.
        /// SolveInstance clamps it to 0–4 so both lookups stay in range.
        /// </summary>
        public int dashstyle;
        /// <summary>
        /// The order must match the named values of the Pattern input and the pen order in Render,
        /// because the same integer indexes all three.
        /// </summary>
        private List<GH_MarkupDashPattern> patterns = new List<GH_MarkupDashPattern> { GH_MarkupDashPattern.Solid, GH_MarkupDashPattern.Dot, GH_MarkupDashPattern.Dash, GH_MarkupDashPattern.DashDot, GH_MarkupDashPattern.DoubleDash };

        public CreateSketch()
          : base("Sketch", "Sketch", "Create Sketch", "Wizard", "A | Legacy") { }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            TableLayoutPanel tableLayout = new TableLayoutPanel()
            {
                ColumnCount = 2,
                AutoSize = true,
                Height = 30,
                Width = 140,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = System.Drawing.Color.Transparent
            };

            Label label = new Label()
            {
                Text = "Tolerance ",
                AutoSize = true,
                Anchor = AnchorStyles.Right
            };
            // Tolerance spinner from 0.01 to 10 in steps of 0.1. Its ValueChanged handler writes
            // the value back to tolerance and re-solves.
            NumericUpDown decimalSelector = new NumericUpDown()
            {
                Minimum = (decimal)0.01,
                Maximum = 10,
                DecimalPlaces = 2,
                Value = (decimal)tolerance,
                Increment = (decimal)0.1,
                Width = 60,
            };
            decimalSelector.MouseWheel += (sender, e) => ((HandledMouseEventArgs)e).Handled = true; // Writing this code can prevent this issue: when the mouse wheel is scrolled, the value stored in NumericUpDown will change.
            decimalSelector.ValueChanged += Menu_BarCountChanged;

            tableLayout.Controls.Add(label, 0, 0);
            tableLayout.Controls.Add(decimalSelector, 1, 0);

            TableLayoutPanel tableLayout2 = new TableLayoutPanel()
            {
                ColumnCount = 2,
                AutoSize = true,
                Height = 30,
                Width = 140,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = System.Drawing.Color.Transparent
            };
            Button deleteButton = new Button()
            {
                Width = 60,
                Height = 40,
                UseVisualStyleBackColor = true,
                Image = Properties.Resources.sketch_edit
            };
            deleteButton.Click += (sender, e) =>
            {
                GH_Canvas _canvas = Grasshopper.Instances.ActiveCanvas;
                _canvas.ActiveInteraction = new GH_SketchInteraction(_canvas);
            };

            // The tolerance row is hosted as a custom menu item. The Preview item shows a check
            // mark from showhide and toggles it through ShowHide.
            GH_DocumentObject.Menu_AppendCustomItem(menu, tableLayout);
            ToolStripMenuItem show = GH_DocumentObject.Menu_AppendItem(menu, "Preview", ShowHide, true, showhide);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            ToolStripMenuItem sketch = GH_DocumentObject.Menu_AppendItem(menu, "Sketch", FreeHandSketch, Properties.Resources.sketch_edit);
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Optional so the component still solves with nothing connected. An empty list ends
            // with a null preview path.
            pManager.AddCurveParameter("Curves", "", "Curves to convert to sketch", GH_ParamAccess.list);
            pManager.AddNumberParameter("Width", "", "Sketch width", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Scale", "", "Sketch scale", GH_ParamAccess.item, 1);
            // Named values 0–4 follow the order of the patterns list. Integers outside that range
            // are clamped in SolveInstance.
            pManager.AddIntegerParameter("Pattern", "", "Sketch pattern", GH_ParamAccess.item, 0);
            pManager.AddColourParameter("Color", "", "Sketch color", GH_ParamAccess.item, Color.Black);
            // Acts as a trigger: only its change from false to true adds a markup (see
            // lastCreate).
            pManager.AddBooleanParameter("Create", "", "Add the skecth to the canvas", GH_ParamAccess.item, false);
            pManager[0].Optional = true;
            Param_Integer param = pManager[3] as Param_Integer;
            if (param != null)
            {
                // Add named values to the dropdown
                param.AddNamedValue("Solid", 0);
                param.AddNamedValue("Dot", 1);
                param.AddNamedValue("Dash", 2);
                param.AddNamedValue("DashDot", 3);
                param.AddNamedValue("DoubleDash", 4);
            }
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            double width = 1.0, scale = 1.0; int pattern = 0; Color color = Color.Black; bool sketchCreate = false;
            // A failed read leaves an empty list, which Valid rejects so the preview is cleared.
            if (!DA.GetDataList(0, curves))
            { curves = new List<Curve>(); }
            // A missing scalar input ends the solve early. The previous path, message and
            // lastCreate are then left as they were.
            if (!DA.GetData(1, ref width)) return;
            if (!DA.GetData(2, ref scale)) return;
            if (!DA.GetData(3, ref pattern)) return;
            if (!DA.GetData(4, ref color)) return;
            if (!DA.GetData(5, ref sketchCreate)) return;
            // Rising-edge check. Inputs false, true, true give addSketch false, true, false, so a
            // held true adds the markup once.
            bool addSketch = sketchCreate && !lastCreate;
            lastCreate = sketchCreate;
            // Clamps, for example, -3 to 0 and 9 to 4. This protects patterns[pattern] here and
            // the pen lookup in Render.
            pattern = Math.Max(0, Math.Min(pattern, patterns.Count - 1));

            this.Message = patterns[pattern].ToString();
            // Stored before the validity check so the preview always uses the current width,
            // colour and dash style.
            this.pathwidth = width; this.pathcolor = color; this.dashstyle = pattern;
            // A zero scale would collapse every curve to a point, so it is treated as 1.
            if (scale == 0) scale = 1;
            if (Valid(curves))
            {
                // ScaledCurve and SketchObject both transform the curves of this list in place
                // rather than copying them.
                GH_Markup sketch = SketchObject(ScaledCurve(curves, scale), color, pattern, width, tolerance);
                // The preview path comes from the markup's marks, so it carries the same scaling
                // and mirroring as the markup itself.
                path = sketch.Marks.ToGraphicsPath();
                if (addSketch)
                {
                    // A document cannot gain objects while it is solving. The add is therefore
                    // deferred to a callback that runs before the next solution, one millisecond
                    // later.
                    Grasshopper.Instances.ActiveCanvas.Document.ScheduleSolution(1, d =>
                    {
                        d.AddObject(sketch, false, int.MaxValue);
                        // Expiring the layout lets the new markup recompute its bounds from its
                        // marks before it is drawn.
                        sketch.Attributes.ExpireLayout();
                    });
                }
            }
            else path = null;
        }
        public void ShowHide(object sender, System.EventArgs e)
        {
            // Flips the preview flag. The re-solve causes a redraw, so Render picks up the new
            // value.
            showhide = !showhide;
            ExpireSolution(true);
        }
        protected void FreeHandSketch(object sender, System.EventArgs e)
        {
            GH_Canvas _canvas = Grasshopper.Instances.ActiveCanvas;
            // Hands canvas mouse input to Grasshopper's sketch interaction so the user can draw a
            // markup by hand.
            _canvas.ActiveInteraction = new GH_SketchInteraction(_canvas);
        }
        protected void Menu_BarCountChanged(object sender, System.EventArgs e)
        {
            NumericUpDown control = (NumericUpDown)sender;
            // NumericUpDown.Value is a decimal. It is converted to double for ToPolyline in the
            // solve started below.
            tolerance = Convert.ToDouble(control.Value);
            ExpireSolution(true);
        }

        private bool IsExist(string sketchName)
        {
            GH_Document Doc = Grasshopper.Instances.ActiveCanvas.Document;
            foreach (IGH_DocumentObject obj in Doc.Objects)
            {
                if (obj.Name == sketchName) return true;
            }
            return false;
        }
        private List<Curve> ScaledCurve(List<Curve> curves, double scale)
        {
            List<Curve> scaledCurve = new List<Curve>();
            BoundingBox bbox = new BoundingBox();
            // Starting from BoundingBox.Empty makes the first Union take that curve's box instead
            // of growing a box that includes the origin.
            bbox = BoundingBox.Empty;
            foreach (Curve curve in curves)
            {
                // GetBoundingBox(false) gives a fast, estimated world-aligned box, which is enough
                // for finding a centre.
                bbox.Union(curve.GetBoundingBox(false));
            }
            foreach (Curve curve in curves)
            {
                // A uniform scale about the combined centre keeps the curves' relative placement.
                // With scale 2 and centre (5,0), a segment from (0,0) to (10,0) becomes (-5,0) to
                // (15,0).
                Transform scaling = Transform.Scale(bbox.Center, scale);
                curve.Transform(scaling);
                scaledCurve.Add(curve);
            }
            return scaledCurve;
        }
        /// <summary>
        /// Builds a GH_Markup that is not yet in any document. Its attributes carry colour, dash
        /// pattern and width, and its marks are the curves as polylines.
        /// </summary>
        private GH_Markup SketchObject(List<Curve> curves, Color color, int pattern, double width, double tol)
        {
            GH_Markup markup = new GH_Markup();
            GH_MarkupAttributes markupAttributes = new GH_MarkupAttributes(markup);

            // Setup the properties
            var properties = new GH_MarkupProperties
            {
                Colour = color,
                Pattern = patterns[pattern],
                Width = (float)width,
            };

            // Apply properties
            markup.Attributes = markupAttributes;
            markupAttributes.Properties = properties;

            // Update the markup data
            markup.UpdateAttributeData();
            // Clears any existing marks so that only the polylines added below remain.
            markup.Marks.Clear();
            
            // Set the polyline
            foreach (Curve curve in curves)
            {
                // Mirroring about the world ZX plane negates Y. Rhino's Y points up while canvas Y
                // grows downward, so this keeps the drawing upright on the canvas.
                curve.Transform(Transform.Mirror(Plane.WorldZX));
                // The last three arguments (angle tolerance, minimum and maximum edge length) are
                // all zero here. The deviation tolerance therefore sets how finely each curve is
                // divided; a smaller value yields more vertices.
                PolylineCurve polyCurve = curve.ToPolyline(tol, 0.0, 0.0, 0.0);
                polyCurve.TryGetPolyline(out Polyline vertices);
                markup.Marks.Add(vertices);
            }

            // Update attribute
            markup.UpdateAttributeData();
            return markup;
        }
        /// <summary>
        /// Check if the curve is null
        /// </summary>
        /// <param name="curves"></param>
        /// <returns></returns>
        private bool Valid(List<Curve> curves)
        {
            bool result = false;
            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = curves.Count - 1; i >= 0; i--)
            {
                if (curves[i] == null)
                {
                    curves.RemoveAt(i);
                    continue;
                }
                else result = true;
            }
            // True when at least one non-null curve remains. The caller's list is also left
            // without nulls.
            return result;
        }

        public override void CreateAttributes()
        {
            // Installs the custom attributes that recolour the capsule and draw the sketch
            // preview.
            m_attributes = new AttributesSketch(this);
        }
        public override bool Read(GH_IReader reader)
        {
            // Guarded reads let documents without these keys keep the defaults: preview on and
            // tolerance 1.
            if (reader.ItemExists("ShowHideSketch"))
                showhide = reader.GetBoolean("ShowHideSketch");
            if (reader.ItemExists("PolyTolerance"))
                tolerance = reader.GetDouble("PolyTolerance");
            return base.Read(reader);
        }
        public override bool Write(GH_IWriter writer)
        {
            // Key names must match the ones checked in Read.
            writer.SetBoolean("ShowHideSketch", showhide);
            writer.SetDouble("PolyTolerance", tolerance);
            return base.Write(writer);
        }
    }
    /// <summary>
    /// Component attributes that draw CreateSketch with a temporary palette and overlay its preview
    /// path.
    /// </summary>
    public class AttributesSketch : GH_ComponentAttributes
    {
        public AttributesSketch(GH_Component owner) : base(owner)
        {
        }
        protected override void Layout()
        {
            base.Layout();
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            CreateSketch comp = Owner as CreateSketch;
            #region Change Skin Color
            // Holders for the global skin palettes so they can be restored after drawing.
            GH_PaletteStyle normal_standard = null;
            GH_PaletteStyle normal_selected = null;
            GH_PaletteStyle hidden_standard = null;
            GH_PaletteStyle hidden_selected = null;
            GH_PaletteStyle locked_standard = null;
            GH_PaletteStyle locked_selected = null;
            GH_PaletteStyle error_standard = null;
            GH_PaletteStyle error_selected = null;
            GH_PaletteStyle warning_standard = null;
            GH_PaletteStyle warning_selected = null;

            if (channel == GH_CanvasChannel.Objects)
            {
                normal_standard = GH_Skin.palette_normal_standard;
                normal_selected = GH_Skin.palette_normal_selected;
                hidden_standard = GH_Skin.palette_hidden_standard;
                hidden_selected = GH_Skin.palette_hidden_selected;
                locked_standard = GH_Skin.palette_locked_standard;
                locked_selected = GH_Skin.palette_locked_selected;
                error_standard = GH_Skin.palette_error_standard;
                error_selected = GH_Skin.palette_error_selected;
                warning_standard = GH_Skin.palette_warning_standard;
                warning_selected = GH_Skin.palette_warning_selected;
                // GH_Skin palettes are global. These replacements are meant to colour only what
                // base.Render draws for this component before they are restored below.
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_normal_selected = new GH_PaletteStyle(Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);
                GH_Skin.palette_hidden_standard = new GH_PaletteStyle(Color.FromArgb(140, 160, 160, 160), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(200, 80, 80, 80));
                GH_Skin.palette_hidden_selected = new GH_PaletteStyle(Color.FromArgb(140, 220, 250, 000), Color.FromArgb(240, 40, 100, 100), Color.FromArgb(200, 80, 80, 80));
                GH_Skin.palette_locked_standard = new GH_PaletteStyle(Color.FromArgb(210, 120, 120, 120), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(210, 100, 100, 100));
                GH_Skin.palette_locked_selected = new GH_PaletteStyle(Color.FromArgb(210, 140, 160, 140), Color.FromArgb(240, 30, 100, 100), Color.FromArgb(210, 100, 100, 100));
                GH_Skin.palette_error_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 010, 010), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_error_selected = new GH_PaletteStyle(Color.FromArgb(200, 255, 030, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_warning_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 160, 020), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_warning_selected = new GH_PaletteStyle(Color.FromArgb(200, 150, 255, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
            }
            #endregion

            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                #region Reset skin color
                // Restoring right after base.Render keeps every other object on the canvas in its
                // usual colours.
                GH_Skin.palette_normal_standard = normal_standard;
                GH_Skin.palette_normal_selected = normal_selected;
                GH_Skin.palette_hidden_standard = hidden_standard;
                GH_Skin.palette_hidden_selected = hidden_selected;
                GH_Skin.palette_locked_standard = locked_standard;
                GH_Skin.palette_locked_selected = locked_selected;
                GH_Skin.palette_error_standard = error_standard;
                GH_Skin.palette_error_selected = error_selected;
                GH_Skin.palette_warning_standard = warning_standard;
                GH_Skin.palette_warning_selected = warning_selected;
                #endregion
            }
            // The preview is drawn in the Wires channel, which is painted before Objects, so the
            // sketch lies beneath components.
            if (channel == GH_CanvasChannel.Wires)
            {

                GH_PaletteStyle defaultstyle = new GH_PaletteStyle(Color.Transparent, Color.FromArgb(200, 50, 50, 50), Color.Transparent);
                RectangleF componentRect = new RectangleF(Bounds.Location, new SizeF(this.Bounds.Width + 4, Bounds.Height));

                GH_Capsule capsule = GH_Capsule.CreateCapsule(componentRect, GH_Palette.Normal, 0, 0);
                // One pen per pattern, in the order Solid, Dot, Dash, DashDot, DoubleDash, each
                // with the component's width and colour.
                Pen sketch = new Pen(comp.pathcolor, (float)comp.pathwidth);
                Pen sketch1 = new Pen(comp.pathcolor, (float)comp.pathwidth);
                Pen sketch2 = new Pen(comp.pathcolor, (float)comp.pathwidth);
                Pen sketch3 = new Pen(comp.pathcolor, (float)comp.pathwidth);
                Pen sketch4 = new Pen(comp.pathcolor, (float)comp.pathwidth);

                // Solid, Dot, Dash, DashDot, DoubleDash
                var myDashPattern1 = new float[] { 2.0F, 1.5F };
                var myDashPattern2 = new float[] { 2.0F, 1.0F, 1.0F, 1.0F };
                var myDashPattern3 = new float[] { 2.0F, 1.0F, 2.0F, 4.0F };
                sketch.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                sketch1.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                // GDI+ dash arrays alternate dash and gap lengths in multiples of the pen width.
                // With width 2, {2, 1.5} draws 4-unit dashes and 3-unit gaps.
                sketch2.DashPattern = myDashPattern1;
                sketch3.DashPattern = myDashPattern2;
                sketch4.DashPattern = myDashPattern3;
                // Round caps on both ends soften the tip of each polyline and each dash.
                sketch.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                sketch1.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                sketch2.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                sketch3.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                sketch4.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                sketch.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                sketch1.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                sketch2.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                sketch3.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                sketch4.EndCap = System.Drawing.Drawing2D.LineCap.Round;

                List<Pen> pen = new List<Pen> { sketch, sketch1, sketch2, sketch3, sketch4 };

                // Nothing is drawn when preview is off or no valid curve was given.
                if (comp.path != null && comp.showhide)
                    graphics.DrawPath(pen[comp.dashstyle], comp.path);
            }
        }
    }
}
