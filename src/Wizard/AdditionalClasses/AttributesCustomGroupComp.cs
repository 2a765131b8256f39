/*
 * Custom canvas attributes for the group-control component that recolour it and honour its pin
 * state. Layout keeps the nickname fixed. Render swaps its own colours into the global GH_Skin
 * palettes for the wire and object channels, lets the base class draw, then restores the saved
 * palettes so other objects draw normally.
 */
using System.Drawing;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using GH_IO.Serialization;

namespace NorriNex
{
    public class AttributesCustomGorCompHere : GH_ComponentAttributes
    {
        /// <summary>
        /// The owner is cast with as. Layout and Render read its MutableNickName and lockunlock
        /// members through this reference.
        /// </summary>
        private readonly GroupControlComponent comp;
        public AttributesCustomGorCompHere(GH_Component owner) : base(owner)
        {
            comp = owner as GroupControlComponent;
        }

        protected override void Layout()
        {
            base.Layout();
            // This is reapplied on every layout pass rather than once at construction.
            comp.MutableNickName = false;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // While the owner is pinned, its selection is cleared on every repaint, so it cannot
            // stay selected.
            if (comp.lockunlock) Selected = false;

            // These hold the ten palettes in use. On other channels they stay null and are never
            // written back, because the restore block uses the same channel test.
            GH_PaletteStyle preNs = null;
            GH_PaletteStyle preNsse = null;
            GH_PaletteStyle preHs = null;
            GH_PaletteStyle preHsse = null;
            GH_PaletteStyle preLs = null;
            GH_PaletteStyle preLsse = null;
            GH_PaletteStyle preEs = null;
            GH_PaletteStyle preEsse = null;
            GH_PaletteStyle preWs = null;
            GH_PaletteStyle preWsse = null;



            if (channel == GH_CanvasChannel.Wires || channel == GH_CanvasChannel.Objects)
            {
                // GH_Skin palettes are static and shared by every object on the canvas, so the
                // current ones must be saved before they are overwritten.
                preNs = GH_Skin.palette_normal_standard;
                preNsse = GH_Skin.palette_normal_selected;
                preHs = GH_Skin.palette_hidden_standard;
                preHsse = GH_Skin.palette_hidden_selected;
                preLs = GH_Skin.palette_locked_standard;
                preLsse = GH_Skin.palette_locked_selected;
                preEs = GH_Skin.palette_error_standard;
                preEsse = GH_Skin.palette_error_selected;
                preWs = GH_Skin.palette_warning_standard;
                preWsse = GH_Skin.palette_warning_selected;

                // Each style takes fill, edge and text colours in ARGB. For example, the normal
                // palette gets a light grey fill at alpha 80 of 255, with a near-opaque dark blue
                // edge and black text.
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_normal_selected = new GH_PaletteStyle(Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);
                GH_Skin.palette_hidden_standard = new GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                GH_Skin.palette_hidden_selected = new GH_PaletteStyle(Color.FromArgb(140, 220, 250, 0), Color.FromArgb(240, 40, 100, 100), Color.FromArgb(200, 80, 80, 80));
                GH_Skin.palette_locked_standard = new GH_PaletteStyle(Color.FromArgb(210, 120, 120, 120), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(210, 100, 100, 100));
                GH_Skin.palette_locked_selected = new GH_PaletteStyle(Color.FromArgb(210, 140, 160, 140), Color.FromArgb(240, 30, 100, 100), Color.FromArgb(210, 100, 100, 100));
                GH_Skin.palette_error_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 10, 10), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_error_selected = new GH_PaletteStyle(Color.FromArgb(200, 255, 30, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_warning_standard = new GH_PaletteStyle(Color.FromArgb(210, 255, 160, 20), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                GH_Skin.palette_warning_selected = new GH_PaletteStyle(Color.FromArgb(200, 150, 255, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
            }

            // The base class draws with whatever palettes GH_Skin holds at this moment, which is
            // why the swap wraps this call.
            base.Render(canvas, graphics, channel);

            if (channel == GH_CanvasChannel.Wires || channel == GH_CanvasChannel.Objects)
            {
                // Restoring right after drawing keeps the custom colours limited to this
                // component. Skipping this would leave them in place for every object drawn
                // afterwards.
                GH_Skin.palette_normal_standard = preNs;
                GH_Skin.palette_normal_selected = preNsse;
                GH_Skin.palette_hidden_standard = preHs;
                GH_Skin.palette_hidden_selected = preHsse;
                GH_Skin.palette_locked_standard = preLs;
                GH_Skin.palette_locked_selected = preLsse;
                GH_Skin.palette_error_standard = preEs;
                GH_Skin.palette_error_selected = preEsse;
                GH_Skin.palette_warning_standard = preWs;
                GH_Skin.palette_warning_selected = preWsse;
            }
        }
    }
}
