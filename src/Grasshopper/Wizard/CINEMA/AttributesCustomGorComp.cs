/*
 * Gives a component its own look on the canvas by swapping the shared GH_Skin palette styles only
 * while the base attributes draw it. On the Objects channel, Render first saves the ten normal,
 * hidden, locked, error and warning palettes, in standard and selected forms. It then installs its
 * own styles, lets base.Render paint the component with them, and puts the saved styles back.
 * GH_Skin palettes are static and shared by every object on the canvas, so the restore has to come
 * after the base call for other components to keep drawing with the usual skin.
 */
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Gradient;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Special;

namespace NorriNex
{
    /// <summary>
    /// Attributes bound to a GH_Component owner; only Render changes anything, so hit testing and
    /// grips behave as for a standard component.
    /// </summary>
    public class AttributesCustomGorComp : GH_ComponentAttributes
    {
        public AttributesCustomGorComp(GH_Component owner) : base(owner)
        {
        }

        /// <summary>
        /// Deferring entirely to the base keeps the component's bounds and parameter grips sized
        /// exactly as a plain component.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // These locals hold the shared skin styles for one Render call only; on other channels
            // they stay null because neither the swap nor the restore runs there.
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
            // Only the Objects channel paints the component body, so the swap is limited to it and
            // other channels, such as wires, use the regular palettes.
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
                // Each GH_PaletteStyle takes fill, edge and text colours, and Color.FromArgb takes
                // alpha first; base.Render picks one of these ten by the component's state and
                // selection.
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

            // Draws with whichever palettes are installed at this moment, which on the Objects
            // channel are the custom ones set above.
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                // Writing back every saved style before returning keeps the override local to this
                // one component's draw.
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
                GH_PaletteStyle style = new GH_PaletteStyle(Color.Transparent, Color.FromArgb(200, 50, 50, 50), Color.Transparent);
                RectangleF recN = new RectangleF(this.Bounds.Location, this.Bounds.Size);

                GH_Capsule cap = GH_Capsule.CreateCapsule(recN,GH_Palette.Black,0,0);
            }
        }
    }
}
