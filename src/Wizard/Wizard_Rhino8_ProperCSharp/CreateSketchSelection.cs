/*
 * Draws a solid or dashed rectangle on the Grasshopper canvas around the currently selected
 * objects, and on a menu command turns that rectangle into a permanent sketch markup in the
 * document. SolveInstance stores the chosen pattern index and colour in public fields. The custom
 * attributes read those fields each time the canvas paints its wire channel, recompute the
 * selection bounds into rectanglecanvas and rectangleRhino, and draw the rectangle. The "Sketch
 * Selection" menu item builds a GH_Markup from rectangleRhino, adds it to the active document and
 * clears both rectangles. While the object channel renders, the attributes swap the global skin
 * palettes and restore them straight afterwards, so only this component is drawn in its own
 * colours.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino;
using Rhino.Geometry;
using GH_IO.Serialization;


namespace NorriNex
{
    /// <summary>
    /// Grasshopper component whose public fields are shared with AttributesSketchSelection. The
    /// attributes write the two rectangles, and this class reads them back when the markup is
    /// created.
    /// </summary>
    public class CreateSketchSelection : GH_Component
    {
        public GraphicsPath path;
        public double pathwidth;
        public Color pathcolor;
        /// <summary>
        /// Index into patterns below and into the pen list built in Render. Both lists run Solid,
        /// Dot, Dash, DashDot, DoubleDash, matching the named values on the Pattern input.
        /// </summary>
        public int selectedpattern = 0;
        public bool showselection = false;
        /// <summary>
        /// Selection bounds in a y-up frame, with canvas y negated. It is Unset when nothing is
        /// selected. GetSelectionBounds writes it and CreateSelection consumes it.
        /// </summary>
        public Rectangle3d rectangleRhino = Rectangle3d.Unset;
        /// <summary>
        /// The same selection bounds in canvas coordinates, drawn by Render. It is Empty when
        /// nothing is selected.
        /// </summary>
        public RectangleF rectanglecanvas = RectangleF.Empty;
        /// <summary>
        /// Maps the integer Pattern input to a markup dash pattern. Position 0 is Solid and
        /// position 4 is DoubleDash.
        /// </summary>
        List<GH_MarkupDashPattern> patterns = new List<GH_MarkupDashPattern>
        { GH_MarkupDashPattern.Solid, GH_MarkupDashPattern.Dot, GH_MarkupDashPattern.Dash, GH_MarkupDashPattern.DashDot, GH_MarkupDashPattern.DoubleDash  };
        public CreateSketchSelection() : base("Sketch Selection", "SketchSel", "Create Sketch from selection around components", "Wizard", "A | Legacy")
        {
        }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            // Clicking this item calls CreateSelection with whatever bounds the last canvas paint
            // computed.
            ToolStripMenuItem item = GH_DocumentObject.Menu_AppendItem(menu, "Sketch Selection", CreateSelection, true);
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Pattern", "", "Sketch pattern", GH_ParamAccess.item, 0);
            pManager.AddColourParameter("Color", "", "Sketch color", GH_ParamAccess.item, Color.Red);
            // Only Pattern is marked optional. Both inputs carry defaults (0 and red), so the
            // component solves without wires.
            pManager[0].Optional = true;
            // The named values let the input offer pattern names while still passing the integers
            // 0 to 4 that index patterns.
            var param = pManager[0] as Param_Integer;
            if (param != null)
            {
                param.AddNamedValue("Solid", 0);
                param.AddNamedValue("Dot", 1);
                param.AddNamedValue("Dash", 2);
                param.AddNamedValue("DashDot", 3);
                param.AddNamedValue("DoubleDash", 4);
            }
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int pattern = 0;
            Color color = Color.Red;
            // If either input yields no data, the method returns early and the previous pattern
            // and colour stay in effect.
            if (!DA.GetData(0, ref pattern)) return;
            if (!DA.GetData(1, ref color)) return;
            // Shows the selected pattern as the component message. For example, input 2 shows
            // patterns[2], Dash.
            Message = patterns[pattern].ToString();
            selectedpattern = pattern;
            pathcolor = color;
        }
        public void ShowSelection(Object sender, EventArgs e)
        {
            showselection = !showselection;
            ExpireSolution(true);
        }
        /// <summary>
        /// Builds the markup from the current rectangleRhino and adds it to the active canvas
        /// document. It then clears both rectangles and expires the solution so the canvas
        /// repaints.
        /// </summary>
        protected void CreateSelection(Object sender, EventArgs e)
        {
            GH_Markup markup =SketchObject(rectangleRhino, pathcolor, selectedpattern);
            Instances.ActiveCanvas.Document.AddObject(markup, false);
            // Makes the new markup's attributes recompute their layout from the mark that was just
            // added.
            markup.Attributes.ExpireLayout();
            rectanglecanvas = RectangleF.Empty;
            rectangleRhino = Rectangle3d.Unset;
            ExpireSolution(true);
        }
        /// <summary>
        /// Creates a markup with width 2 and the given colour and pattern, holding a single closed
        /// polyline traced from the rectangle.
        /// </summary>
        private GH_Markup SketchObject(Rectangle3d curve, Color color, int pattern)
        {
            GH_Markup obj = new GH_Markup();
            GH_MarkupAttributes att = new GH_MarkupAttributes(obj);
            GH_MarkupProperties properties = new GH_MarkupProperties
            {
                Colour = color,
                Pattern = patterns[pattern],
                Width = 2
            };
            obj.Attributes = att;
            att.Properties = properties;
            // Pushes the properties into the markup before the marks are replaced. The second call
            // below refreshes it again once the polyline is in place.
            obj.UpdateAttributeData();
            obj.Marks.Clear();
            // Mirroring across the world ZX plane negates y, turning the y-up rectangle back into
            // canvas y-down coordinates. For example, a stored corner at y = -20 becomes y = 20.
            // Rectangle3d is a struct, so only the local copy is transformed and the field is
            // untouched.
            curve.Transform(Transform.Mirror(Plane.WorldZX));
            Polyline polyline = curve.ToPolyline();
            obj.Marks.Add(polyline);
            obj.UpdateAttributeData();
            return obj;
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.sel; }
        }
        public override Guid ComponentGuid => new Guid("5354DB1D-ACDA-4B91-B118-033BB36C62AE");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        /// <summary>
        /// Clears any leftover bounds whenever attributes are rebuilt, then installs the custom
        /// attributes that draw the selection rectangle.
        /// </summary>
        public override void CreateAttributes()
        {
            rectangleRhino = Rectangle3d.Unset;rectanglecanvas = RectangleF.Empty;
            m_attributes = new AttributesSketchSelection(this);
        }
        /// <summary>
        /// Pattern and colour come from the inputs, so no extra state is written beyond the base
        /// component data.
        /// </summary>
        public override bool Read(GH_IReader reader) { return base.Read(reader); }
        public override bool Write(GH_IWriter writer) { return base.Write(writer); }
    }
    
    /// <summary>
    /// Canvas attributes that draw the component with custom palettes and paint the selection
    /// rectangle on the wire channel.
    /// </summary>
    public class AttributesSketchSelection : GH_ComponentAttributes
    {
        /// <summary>
        /// Null if the owner is not a CreateSketchSelection, yet Render and the bounds helpers
        /// dereference it directly.
        /// </summary>
        private readonly CreateSketchSelection comp;

        public AttributesSketchSelection(GH_Component owner) : base(owner)
        {
            comp = owner as CreateSketchSelection;
        }

        protected override void Layout()
        {
            base.Layout();
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Locals that hold the current skin palettes so they can be put back after the base
            // render.
            GH_PaletteStyle normal_std = null, normal_sel = null;
            GH_PaletteStyle hidden_std = null, hidden_sel = null;
            GH_PaletteStyle locked_std = null, locked_sel = null;
            GH_PaletteStyle error_std = null, error_sel = null;
            GH_PaletteStyle warning_std = null, warning_sel = null;

            if (channel == GH_CanvasChannel.Objects)
            {
                // Store original palettes
                normal_std = GH_Skin.palette_normal_standard;
                // The saved styles cover normal, hidden, locked, error and warning states, each in
                // standard and selected form.
                normal_sel = GH_Skin.palette_normal_selected;
                hidden_std = GH_Skin.palette_hidden_standard;
                hidden_sel = GH_Skin.palette_hidden_selected;
                locked_std = GH_Skin.palette_locked_standard;
                locked_sel = GH_Skin.palette_locked_selected;
                error_std = GH_Skin.palette_error_standard;
                error_sel = GH_Skin.palette_error_selected;
                warning_std = GH_Skin.palette_warning_standard;
                warning_sel = GH_Skin.palette_warning_selected;

                // Apply custom palettes
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(
                    Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_normal_selected = new GH_PaletteStyle(
                    Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);
                
                GH_Skin.palette_hidden_standard = new GH_PaletteStyle(
                    Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_hidden_selected = new GH_PaletteStyle(
                    Color.FromArgb(140, 220, 250, 0), Color.FromArgb(240, 40, 100, 100), Color.FromArgb(200, 80, 80, 80));

                GH_Skin.palette_locked_standard = new GH_PaletteStyle(
                    Color.FromArgb(210, 120, 120, 120), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(210, 100, 100, 100));
                GH_Skin.palette_locked_selected = new GH_PaletteStyle(
                    Color.FromArgb(210, 140, 160, 140), Color.FromArgb(240, 30, 100, 100), Color.FromArgb(210, 100, 100, 100));

                GH_Skin.palette_error_standard = new GH_PaletteStyle(
                    Color.FromArgb(210, 255, 10, 10), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_error_selected = new GH_PaletteStyle(
                    Color.FromArgb(200, 255, 30, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));

                GH_Skin.palette_warning_standard = new GH_PaletteStyle(
                    Color.FromArgb(210, 255, 160, 20), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_warning_selected = new GH_PaletteStyle(
                    Color.FromArgb(200, 150, 255, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
            }
            // The base render draws the component capsule using whichever palettes are current,
            // which on the object channel means the swapped ones.
            base.Render(canvas, graphics, channel);

            if (channel == GH_CanvasChannel.Objects)
            {
                // Restoring right after the base render keeps objects drawn later from picking up
                // this component's colours.
                GH_Skin.palette_normal_standard = normal_std;
                GH_Skin.palette_normal_selected = normal_sel;

                GH_Skin.palette_hidden_standard = hidden_std;
                GH_Skin.palette_hidden_selected = hidden_sel;

                GH_Skin.palette_locked_standard = locked_std;
                GH_Skin.palette_locked_selected = locked_sel;

                GH_Skin.palette_error_standard = error_std;
                GH_Skin.palette_error_selected = error_sel;

                GH_Skin.palette_warning_standard = warning_std;
                GH_Skin.palette_warning_selected = warning_sel;
            }
            if (channel == GH_CanvasChannel.Wires)
            {

                // Five pens in the same order as patterns, so comp.selectedpattern picks the
                // matching line style. Every pen uses the component colour at width 2.
                Pen pen = new Pen(comp.pathcolor);
                pen.Width = 2;
                Pen pen2 = new Pen(comp.pathcolor);
                pen2.Width = 2;
                Pen pen3 = new Pen(comp.pathcolor);
                pen3.Width = 2;
                Pen pen4 = new Pen(comp.pathcolor);
                pen4.Width = 2;
                Pen pen5 = new Pen(comp.pathcolor);
                pen5.Width = 2;
                // GDI+ dash lengths are multiples of pen width. At width 2, {2, 1.5f} gives
                // 4-pixel dashes with 3-pixel gaps.
                float[] pattern1 = { 2, 1.5f };              // Dash
                float[] pattern2 = { 2, 1, 1, 1 };           // Dash-dot
                float[] pattern3 = { 2, 1, 2, 4 };           // Double dash

                pen.DashStyle = DashStyle.Solid;
                pen2.DashStyle = DashStyle.Dot;
                pen3.DashPattern = pattern1;
                pen4.DashPattern = pattern2;
                pen5.DashPattern = pattern3;

                List<Pen> pens = new List<Pen> { pen, pen2, pen3, pen4, pen5 };
                
                // Recomputes the bounds on every wire-channel paint, so the rectangle follows the
                // selection as it changes.
                GetSelectionBounds();

                // With no selection, rectanglecanvas is Empty and rounds to a zero-size rectangle
                // at the origin.
                Rectangle rect = Rectangle.Round(comp.rectanglecanvas);
                graphics.DrawRectangle(pens[comp.selectedpattern], rect);
            }
        }
        /// <summary>
        /// Clears both rectangles, gathers the bounds of selected objects, inflates each by 10
        /// units, and stores their union in canvas coordinates and in the mirrored y-up form.
        /// </summary>
        private void GetSelectionBounds()
        {
            comp.rectanglecanvas = RectangleF.Empty;
            comp.rectangleRhino = Rectangle3d.Unset;
            List<RectangleF> bounding = new List<RectangleF>();
            GH_Document ghDoc = Instances.ActiveCanvas.Document;
            foreach (IGH_DocumentObject obj in ghDoc.Objects)
            {
                // A null entry exits the whole method, leaving both rectangles cleared even if
                // selected objects were already collected.
                if (obj == null) return;
                // Skips every instance of this component type, not only this one, so
                // sketch-selection components never enlarge the box.
                if (obj.ComponentGuid == comp.ComponentGuid) continue;
                if (obj.ComponentGuid.ToString().ToUpper() == "53D6AB98-220A-46A0-89BF-F5B871BF3291") continue;// markup originalcomponent

                if (obj.Attributes.Selected)
                {
                    // Existing markups are excluded so previously created sketches do not enlarge
                    // the new rectangle.
                    if (obj.GetType() == typeof(GH_Markup)) continue;
                    RectangleF rect = obj.Attributes.Bounds;
                    if (rect.IsEmpty) continue;
                    // Pads by 10 on every side. For example, (0, 0, 100, 50) becomes (-10, -10,
                    // 120, 70).
                    rect.Inflate(10, 10);
                    bounding.Add(rect);
                }
            }

            // With nothing selected, both rectangles stay cleared from the start of the method.
            if (bounding.Count == 0) return;

            // Union of all padded rectangles. For example, (0, 0, 50, 50) and (100, 20, 30, 60)
            // give minX 0, minY 0, maxX 130 and maxY 80.
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            foreach (RectangleF rect in bounding)
            {
                if (rect.Left < minX) { minX = rect.Left; }
                if (rect.Top < minY) { minY = rect.Top; }
                if (rect.Right > maxX) { maxX = rect.Right; }
                if (rect.Bottom > maxY) { maxY = rect.Bottom; }
            }
            comp.rectanglecanvas = new RectangleF(minX, minY, maxX - minX, maxY - minY);
            // Origin (minX, -minY) with a negative height spans y from -minY down to -maxY. For
            // example, minY 20 and maxY 70 give y from -20 to -70, which SketchObject mirrors back
            // to 20 to 70.
            comp.rectangleRhino = new Rectangle3d(new Plane(new Point3d(minX, -minY, 0), Vector3d.ZAxis), maxX-minX, -maxY+minY);
        }
        /// <summary>
        /// Clears the selection flag on every object except instances of this component type. A
        /// null entry stops the loop.
        /// </summary>
        private void UnselectObjs()
        {
            GH_Document ghDoc = Instances.ActiveCanvas.Document;
            foreach (IGH_DocumentObject obj in ghDoc.Objects)
            {
                if (obj == null) return;
                if (obj.ComponentGuid == comp.ComponentGuid) continue;
                if (obj.Attributes.Selected) { obj.Attributes.Selected = false; }
                
            }
        }
    }
}
