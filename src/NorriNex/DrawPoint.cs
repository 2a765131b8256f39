/*
 * Draws a list of points as circles on the Grasshopper canvas. SolveInstance reads every input
 * and, only when all reads succeed, copies them into public fields. AttributesDrawPoint.Render
 * reads those fields on each repaint and paints one circle per point on the Wires channel. As in
 * the image component, the Objects channel briefly swaps the global GH_Skin palettes to colour
 * this component and restores them afterwards. There are no outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino.Geometry;

namespace NorriNex
{
    public class DrawPointComponent : GH_Component
    {
        public Image image;
        /// <summary>
        /// State handed from the solve to Render: point list, position factor, outline and fill
        /// colours, circle diameter, fill switch and visibility.
        /// </summary>
        public List<Point3d> _points;
        public double _scale;
        public bool enabled;
        public Color _color;
        public Color _fcolor;
        public int _size;
        public bool _fill;
        public DrawPointComponent() : base("Draw Points", "DrawPt", "Draw points on the canvas", "Wizard", "A | Legacy") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Only the point list is optional; every other input has a default, so its read
            // normally succeeds.
            pManager.AddPointParameter("Points", "", "List of base points", GH_ParamAccess.list);
            pManager.AddColourParameter("PColor", "", "Color of the points", GH_ParamAccess.item, Color.Blue);
            pManager.AddBooleanParameter("Fill", "", "Fill points with color or leave them empty", GH_ParamAccess.item, false);
            pManager.AddColourParameter("FColor", "", "Color to fill the points with", GH_ParamAccess.item, Color.Red);
            pManager.AddNumberParameter("Scale", "", "Scale factor for the points", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Size", "", "Size of the points", GH_ParamAccess.item, 1);
            pManager.AddBooleanParameter("Show", "", "Show or hide the points on the canvas", GH_ParamAccess.item, false);
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Locals hold the values until all seven inputs are read. The fields are assigned
            // together at the end, so an early return leaves the previous drawing unchanged.
            List<Point3d> points = new List<Point3d>();
            Color pointColor = Color.Blue;
            bool fill = false;
            Color fillColor = Color.Red;
            double scale = 1.0;
            int size = 1;
            bool enabled = false;

            // If the list can't be read, the solve stops without touching enabled, so points drawn
            // by an earlier solve stay visible.
            if (!DA.GetDataList(0, points)) return;
            if (!DA.GetData(1, ref pointColor)) return;
            if (!DA.GetData(2, ref fill)) return;
            if (!DA.GetData(3, ref fillColor)) return;
            if (!DA.GetData(4, ref scale)) return;
            if (!DA.GetData(5, ref size)) return;
            if (!DA.GetData(6, ref enabled)) return;
            this.enabled = enabled;

            this._scale = scale;
            // The list read from DA is stored as is and iterated by Render on each repaint.
            this._points = points;
            this._color = pointColor;
            this._size = size;
            this._fill = fill;
            this._fcolor = fillColor;

        }
        public override Guid ComponentGuid => new Guid("EF4C9EF8-D92D-4659-B1FA-36D65BDC5546");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override Bitmap Icon => Properties.Resources.pts;
        public override void CreateAttributes()
        {
            // Installs AttributesDrawPoint so its Render draws this component.
            m_attributes = new AttributesDrawPoint(this);
        }

    }
    public class AttributesDrawPoint : GH_ComponentAttributes
    {
        public AttributesDrawPoint(GH_Component owner) : base(owner)
        {

        }
        protected override void Layout()
        {
            base.Layout();
        }
        /// <summary>
        /// Per-channel drawing: Objects paints the component body with swapped palettes, and Wires
        /// paints the points.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            GH_PaletteStyle original_for_normal = null;
            GH_PaletteStyle original_for_normal_selected = null;
            GH_PaletteStyle original_for_hidden = null;
            GH_PaletteStyle original_for_hidden_selected = null;
            GH_PaletteStyle original_for_locked = null;
            GH_PaletteStyle original_for_locked_selected = null;
            GH_PaletteStyle original_for_error = null;
            GH_PaletteStyle original_for_error_selected = null;
            GH_PaletteStyle original_for_warning = null;
            GH_PaletteStyle original_for_warning_selected = null;

            // Saves every palette before overriding it; the restore below writes these references
            // back.
            if (channel == GH_CanvasChannel.Objects)
            {
                original_for_normal = GH_Skin.palette_normal_standard;
                original_for_normal_selected = GH_Skin.palette_normal_selected;
                original_for_hidden = GH_Skin.palette_hidden_standard;
                original_for_hidden_selected = GH_Skin.palette_hidden_selected;
                original_for_locked = GH_Skin.palette_locked_standard;
                original_for_locked_selected = GH_Skin.palette_locked_selected;
                original_for_error = GH_Skin.palette_error_standard;
                original_for_error_selected = GH_Skin.palette_error_selected;
                original_for_warning = GH_Skin.palette_warning_standard;
                original_for_warning_selected = GH_Skin.palette_warning_selected;

                // Custom styles that apply only while base.Render runs on this channel;
                // Color.FromArgb takes alpha first.
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_normal_selected = new GH_PaletteStyle(Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);
                GH_Skin.palette_hidden_standard = new GH_PaletteStyle(Color.FromArgb(140, 160, 160, 160), new Color?(Color.FromArgb(240, 80, 80, 80)), new Color?(Color.FromArgb(200, 80, 80, 80)));
                GH_Skin.palette_hidden_selected = new GH_PaletteStyle(Color.FromArgb(140, 220, 250, 0), new Color?(Color.FromArgb(240, 40, 100, 100)), new Color?(Color.FromArgb(200, 80, 80, 80)));
                GH_Skin.palette_locked_standard = new GH_PaletteStyle(Color.FromArgb(210, 120, 120, 120), new Color?(Color.FromArgb(240, 80, 80, 80)), new Color?(Color.FromArgb(210, 100, 100, 100)));
                GH_Skin.palette_locked_selected = new GH_PaletteStyle(Color.FromArgb(210, 140, 160, 140), new Color?(Color.FromArgb(240, 30, 100, 100)), new Color?(Color.FromArgb(210, 100, 100, 100)));
                GH_Skin.palette_error_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 10, 10), new Color?(Color.FromArgb(240, 80, 100, 100)), new Color?(Color.FromArgb(210, 50, 50, 50)));
                GH_Skin.palette_error_selected = new GH_PaletteStyle(Color.FromArgb(200, 255, 30, 150), new Color?(Color.FromArgb(240, 80, 100, 100)), new Color?(Color.FromArgb(210, 50, 50, 50)));
                GH_Skin.palette_warning_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 160, 20), new Color?(Color.FromArgb(240, 80, 100, 100)), new Color?(Color.FromArgb(210, 50, 50, 50)));
                GH_Skin.palette_warning_selected = new GH_PaletteStyle(Color.FromArgb(200, 150, 255, 150), new Color?(Color.FromArgb(240, 80, 100, 100)), new Color?(Color.FromArgb(210, 50, 50, 50)));
            }


            var comp = Owner as DrawPointComponent;
            // The base drawing sits between the swap and the restore, so only this component picks
            // up the custom palettes.
            base.Render(canvas, graphics, channel);


            // Restores on the same channel condition used for saving, so the saved references are
            // the ones written back.
            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Skin.palette_normal_standard = original_for_normal;
                GH_Skin.palette_normal_selected = original_for_normal_selected;
                GH_Skin.palette_hidden_standard = original_for_hidden;
                GH_Skin.palette_hidden_selected = original_for_hidden_selected;
                GH_Skin.palette_locked_standard = original_for_locked;
                GH_Skin.palette_locked_selected = original_for_locked_selected;
                GH_Skin.palette_error_standard = original_for_error;
                GH_Skin.palette_error_selected = original_for_error_selected;
                GH_Skin.palette_warning_standard = original_for_warning;
                GH_Skin.palette_warning_selected = original_for_warning_selected;
            }
            if (channel == GH_CanvasChannel.Wires)
            {

                GH_PaletteStyle cap = new GH_PaletteStyle(Color.Transparent, Color.FromArgb(200, 50, 50, 50), Color.Transparent);
                RectangleF rect = new RectangleF(base.Bounds.Location, new SizeF((float)(base.Bounds.Width + 4f), (float)base.Bounds.Height));
                GH_Capsule capsule = GH_Capsule.CreateCapsule(rect, GH_Palette.Transparent, 0, 0);
                GH_Document doc = Instances.ActiveCanvas.Document;


                // Needs Show on and a list stored by at least one solve; an empty list draws
                // nothing.
                if (comp.enabled && comp._points!=null)
                {
                    // The diameter is the Size input in canvas units and is not multiplied by
                    // scale. ss1 is the radius, used to centre each circle on its point.
                    int ss = comp._size;
                    float ss1 = ss / 2f;
                    for(int i = 0; i < comp._points.Count; i++)
                    {
                        // Position is scaled about the canvas origin, and Y is negated because
                        // canvas Y grows downward. Example: point (10, 20) with scale 2 and size 6
                        // gives radius 3, top-left (17, -43) and a 6 by 6 circle centred on (20,
                        // -40).
                        float xx = (float)(comp._points[i].X * comp._scale) - ss1;
                        float yy = (float)(-comp._points[i].Y * comp._scale) - ss1;

                        // The fill is painted first, so the outline drawn after it stays visible
                        // on top.
                        if (comp._fill)
                        {
                            graphics.FillEllipse(new SolidBrush(comp._fcolor), xx, yy, ss, ss);
                        }
                        // The outline is always drawn in PColor, whether or not the fill is on.
                        graphics.DrawEllipse(new Pen(comp._color), xx, yy, ss, ss);
                    }
                }
            }
        }
    }
}
