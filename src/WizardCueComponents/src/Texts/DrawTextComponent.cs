/*
 * Defines a Grasshopper component that takes lists of texts and base points plus color, scale,
 * font size, an anchor mode and a show toggle, and an attributes class that paints those texts
 * directly on the canvas. SolveInstance only validates the inputs and copies them into public
 * fields; it draws nothing and has no outputs. AttributesDrawText.Render reads those fields every
 * time the canvas repaints, after drawing the component box with a temporary palette swapped into
 * the global GH_Skin. The enabled flag links the two: it is cleared at the start of every solve
 * and set only when all inputs are read and both lists match in length.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using System.Drawing.Drawing2D;
using Grasshopper;
using Rhino.Render.ChangeQueue;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Linq;
using Rhino.Collections;

namespace NorriNex
{
    /// <summary>
    /// Its public fields hold the inputs of the last successful solve for AttributesDrawText to
    /// read while rendering.
    /// </summary>
    public class DrawTextComponent : GH_Component
    {
        /// <summary>
        /// Index-aligned with _points: text i is drawn at point i, which SolveInstance ensures by
        /// rejecting lists of different lengths.
        /// </summary>
        public List<string> texts;
        public List<Point3d> _points;
        /// <summary>
        /// Multiplier applied to both point coordinates before drawing; the font size is not scaled
        /// by it.
        /// </summary>
        public double _scale;
        public int _size;

        /// <summary>
        /// Gates drawing; it is false after any solve that failed to read every input, even though
        /// older texts and points may remain in the fields.
        /// </summary>
        public bool enabled;

        public Color _color;
        public Image image;

        /// <summary>
        /// Anchor mode from the Position input: 0 centers the text on its point, 1 to 4 place the
        /// named corner of the text box on it, and any other value gets no offset.
        /// </summary>
        public int n;

        public DrawTextComponent()
          : base("Draw Texts", "DrawTxt",
              "Draw texts on the canvas",
              "Wizard", "A | Legacy")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Texts", "", "Text to draw", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "", "Base points", GH_ParamAccess.list);
            pManager.AddColourParameter("Color", "", "Text color", GH_ParamAccess.item, Color.Blue);
            pManager.AddNumberParameter("Scale", "", " ", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Font Size", "", "Font size", GH_ParamAccess.item, 12);
            pManager.AddIntegerParameter("Position", "", "Text position", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Show", "", "Show / Hide the text on the canvas", GH_ParamAccess.item, false);

            pManager[0].Optional = true;
            pManager[1].Optional = true;

            // Named values let the Position input offer the five anchor modes by name; the numbers
            // match the cases in AttributesDrawText.Render.
            if (pManager[5] is Param_Integer param)
            {
                param.AddNamedValue("Center", 0);
                param.AddNamedValue("Top-left corner", 1);
                param.AddNamedValue("Top-right corner", 2);
                param.AddNamedValue("Bottom-left corner", 3);
                param.AddNamedValue("Bottom-right corner", 4);
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

        }


        /// <summary>
        /// Reads every input into locals and copies them to the fields only at the end, so a failed
        /// read leaves the previous solve's values in place but with enabled false.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> _texts = new List<string>();
            List<Point3d> _points = new List<Point3d>();

            Color _color = Color.Blue;
            double _scale = 1;
            int _size = 12;
            int n = 0;
            bool _enabled = false;

            this.enabled = false;
            if (!DA.GetDataList(0, _texts)) return;
            if (!DA.GetDataList(1, _points)) return;
            if (!DA.GetData(2, ref _color)) return;
            if (!DA.GetData(3, ref _scale)) return;
            if (!DA.GetData(4, ref _size)) return;
            if (!DA.GetData(5, ref n)) return;
            if (!DA.GetData(6, ref _enabled)) return;
            // Unequal lengths would make Render index past the end of one list, so the solve stops
            // here with nothing enabled.
            if (_texts.Count != _points.Count) return;

            this.texts = _texts;
            this.enabled = _enabled;
            this._scale = _scale;
            this._size = _size;
            this._points = _points;
            this._color = _color;
            this.n = n;
        }

        public override Guid ComponentGuid =>
            new Guid("E1544AD6-C2B9-433A-801B-23CC90C3BDA6");

        public override GH_Exposure Exposure =>
            GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon =>
            Properties.Resources.text_editor;

        /// <summary>
        /// Gives this component AttributesDrawText, so its Render is used to draw the texts.
        /// </summary>
        public override void CreateAttributes()
        {
            m_attributes = new AttributesDrawText(this);
        }

    }

    /// <summary>
    /// Reads its owner's fields on every repaint; it keeps no state of its own.
    /// </summary>
    public class AttributesDrawText : GH_ComponentAttributes
    {
        public AttributesDrawText(GH_Component owner) : base(owner) { }

        protected override void Layout()
        {
            base.Layout();

        }

        /// <summary>
        /// Uses the same save, replace, base.Render, restore palette swap as the box drawing, done
        /// only on the Objects channel so the null placeholders are never written back.
        /// </summary>
        protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
        {
            GH_PaletteStyle gH_PaletteStyle_normal = null;
            GH_PaletteStyle gH_PaletteStyle_selected = null;
            GH_PaletteStyle gH_PaletteStyle_hidden_standard = null;
            GH_PaletteStyle gH_PaletteStyle_hidden_selected = null;
            GH_PaletteStyle gH_PaletteStyle_locked_standard = null;
            GH_PaletteStyle gH_PaletteStyle_locked_selected = null;
            GH_PaletteStyle gH_PaletteStyle_error_standard = null;
            GH_PaletteStyle gH_PaletteStyle_error_selected = null;
            GH_PaletteStyle gH_PaletteStyle_warning_standard = null;
            GH_PaletteStyle gH_PaletteStyle_warning_selected = null; if (channel == GH_CanvasChannel.Objects)
            {
                gH_PaletteStyle_normal = GH_Skin.palette_normal_standard;
                gH_PaletteStyle_selected = GH_Skin.palette_normal_selected;
                gH_PaletteStyle_hidden_standard = GH_Skin.palette_hidden_standard;
                gH_PaletteStyle_hidden_selected = GH_Skin.palette_hidden_selected;
                gH_PaletteStyle_locked_standard = GH_Skin.palette_locked_standard;
                gH_PaletteStyle_locked_selected = GH_Skin.palette_locked_selected;
                gH_PaletteStyle_error_standard = GH_Skin.palette_error_standard;
                gH_PaletteStyle_error_selected = GH_Skin.palette_error_selected;
                gH_PaletteStyle_warning_standard = GH_Skin.palette_warning_standard;
                gH_PaletteStyle_warning_selected = GH_Skin.palette_warning_selected;
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_normal_selected = new GH_PaletteStyle(Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);
                GH_Skin.palette_hidden_standard = new GH_PaletteStyle(Color.FromArgb(140, 160, 160, 160), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(200, 80, 80, 80));
                GH_Skin.palette_hidden_selected = new GH_PaletteStyle(Color.FromArgb(140, 220, 250, 0), Color.FromArgb(240, 40, 100, 100), Color.FromArgb(200, 80, 80, 80));
                GH_Skin.palette_locked_standard = new GH_PaletteStyle(Color.FromArgb(210, 120, 120, 120), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(210, 100, 100, 100));
                GH_Skin.palette_locked_selected = new GH_PaletteStyle(Color.FromArgb(210, 140, 160, 140), Color.FromArgb(240, 30, 100, 100), Color.FromArgb(210, 100, 100, 100));
                GH_Skin.palette_error_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 10, 10), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_error_selected = new GH_PaletteStyle(Color.FromArgb(200, 255, 30, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_warning_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 160, 20), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_warning_selected = new GH_PaletteStyle(Color.FromArgb(200, 150, 255, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
            }

            DrawTextComponent drawTextComponent = this.Owner as DrawTextComponent;
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Skin.palette_normal_standard = gH_PaletteStyle_normal;
                GH_Skin.palette_normal_selected = gH_PaletteStyle_selected;
                GH_Skin.palette_hidden_standard = gH_PaletteStyle_hidden_standard;
                GH_Skin.palette_hidden_selected = gH_PaletteStyle_hidden_selected;
                GH_Skin.palette_locked_standard = gH_PaletteStyle_locked_standard;
                GH_Skin.palette_locked_selected = gH_PaletteStyle_locked_selected;
                GH_Skin.palette_error_standard = gH_PaletteStyle_error_standard;
                GH_Skin.palette_error_selected = gH_PaletteStyle_error_selected;
                GH_Skin.palette_warning_standard = gH_PaletteStyle_warning_standard;
                GH_Skin.palette_warning_selected = gH_PaletteStyle_warning_selected;

                // _size must be positive because the Font constructor rejects a size of zero or
                // less; the font and brush are created once per repaint and disposed after the
                // loop.
                if (drawTextComponent.enabled && drawTextComponent.texts != null && drawTextComponent._points != null && drawTextComponent._size > 0)
                {
                    using (Font font = new Font("Arial", drawTextComponent._size))
                    using (SolidBrush brush = new SolidBrush(drawTextComponent._color))
                    for (int i = 0; i < drawTextComponent.texts.Count; i++)
                    {
                        // A null entry is skipped but still uses up its point index, so the later
                        // texts keep their own points.
                        if (drawTextComponent.texts[i] == null) continue;
                        SizeF size = graphics.MeasureString(drawTextComponent.texts[i], font);

                        // Scaled Rhino coordinates with Y negated, so a larger Rhino Y draws
                        // higher on the canvas.
                        float x = (float)(drawTextComponent._points[i].X * drawTextComponent._scale);
                        float y = -(float)(drawTextComponent._points[i].Y * drawTextComponent._scale);
                        // DrawString places the text's top-left corner at (x, y), so each mode
                        // shifts by part of the measured size. Example: a text of 40 x 10 at point
                        // (10, 20) with scale 2 gives x = 20, y = -40; mode 0 moves it to (0,
                        // -45), which puts the point at the text's center.
                        switch (drawTextComponent.n)
                        {
                            case 0: x = x - size.Width / 2; y = y - size.Height / 2; break;
                            case 1: break;
                            // Shifting left by the full width puts the point on the text's
                            // top-right corner.
                            case 2: x = x - size.Width; break;
                            case 3: y = y - size.Height; break;
                            // Shifting by both the full width and height puts the point on the
                            // bottom-right corner.
                            case 4: x = x - size.Width; y = y - size.Height; break;

                        }
                        graphics.DrawString(drawTextComponent.texts[i], font, brush, new PointF(x,y ));
                    }

                }

            }

        }
    }

}
