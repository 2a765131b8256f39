/*
 * Draws a component whose canvas box uses a custom color scheme and, when enabled, overlays curves
 * taken from its owning DrawShapeComponent. Render swaps the ten global GH_Skin palettes for its
 * own, lets the base class draw the box, then puts the saved palettes back before drawing the
 * curves on top. DivideCurve samples each curve into canvas points by adding the owner's origin
 * and flipping Y. The curves, sample count, origin and color are all read from the owner at draw
 * time, so they reflect whatever its fields hold when the canvas repaints.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace NorriNex
{
    /// <summary>
    /// Component attributes whose Layout keeps the base box size unchanged; only Render adds
    /// behaviour.
    /// </summary>
    public class AttributesShape : GH_ComponentAttributes
    {
        public AttributesShape(GH_Component owner) : base(owner) { }

        protected override void Layout()
        {
            base.Layout();
        }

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
            // The saved palettes stay null on every channel except Objects, so the restore below
            // must use the same channel test or it would write nulls into the global skin.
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
                // GH_Skin palettes are static and shared by every object on the canvas, so these
                // replacements last only for the base.Render call and are undone right after it.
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

            // The owner's fields are read only on the Objects channel, after the box has been
            // drawn.
            DrawShapeComponent drawShapeComponent = this.Owner as DrawShapeComponent;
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
                // Curves are drawn after the skin is restored, so they sit on top of the box; a
                // disabled owner or a null list draws nothing, and null entries in the list are
                // skipped.
                if (drawShapeComponent.enabled && drawShapeComponent.curves != null)
                {
                    foreach (var c in drawShapeComponent.curves)
                    {
                        if (c == null) continue;

                        PointF[] pointsD = DivideCurve(c, drawShapeComponent.pcount, drawShapeComponent._point);
                        graphics.DrawCurve(new Pen(drawShapeComponent._color), pointsD);
                    }
                }
            }

        }


        /// <summary>
        /// Divides crv into cnt equal-length segments, ends included, and maps each point to canvas
        /// space: X is shifted by origin.X, and Y is negated after adding origin.Y because canvas Y
        /// grows downward. For example, point (10, 5) with origin (2, 3) becomes (12, -8).
        /// </summary>
        private PointF[] DivideCurve(Rhino.Geometry.Curve crv, int cnt, Rhino.Geometry.Point3d origin)
        {
            Rhino.Geometry.Point3d[] points;
            crv.DivideByCount(cnt, true, out points);

            PointF[] pointsPlotted;

            // For a closed curve the first mapped point is repeated at the end of the array so the
            // drawn curve returns to its start; open curves keep the points as returned.
            if (crv.IsClosed)
            {
                pointsPlotted = new PointF[points.Length + 1];
                for (int i = 0; i < points.Length; i++)
                {
                    pointsPlotted[i] = new PointF((float)(points[i].X + origin.X), (float)(-points[i].Y - origin.Y));
                }
                pointsPlotted[pointsPlotted.Length - 1] = pointsPlotted[0];
            }
            else
            {
                pointsPlotted = new PointF[points.Length];
                for (int i = 0; i < points.Length; i++)
                {
                    pointsPlotted[i] = new PointF((float)(points[i].X + origin.X), (float)(-points[i].Y - origin.Y));
                }
            }

            return pointsPlotted;
        }

    }
}
