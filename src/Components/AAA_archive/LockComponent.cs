/*
 * Gives a Grasshopper component with no inputs or outputs a custom canvas look and two toggles
 * that are saved with the document. A left double-click or the "Lock Position" menu item flips
 * enableSelection. While it is on, each render clears the selection of document objects whose
 * ComponentGuid differs from this component's, and draws faint red rings around the component. The
 * "Pin" menu item flips lockunlock, which makes each render drop this component's own selection.
 * Render swaps the static GH_Skin palettes around the base drawing on the Objects channel,
 * restores them, then paints a capsule and a lock or unlock image over the component; Write and
 * Read persist both flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Windows.Forms;

using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using static Grasshopper.Kernel.GH_ActiveObject;

namespace NorriNex
{
    public class LockComponentAttributes : GH_ComponentAttributes
    {
        private readonly LockComponent comp;
        private List<Guid> selectedComponentGuids = new List<Guid>();
        public LockComponentAttributes(GH_Component owner) : base(owner)
        {
            // The as-cast gives null for any other owner type, so these attributes must only be
            // created by LockComponent.CreateAttributes.
            comp = Owner as LockComponent;

        }

        protected override void Layout()
        {
            base.Layout();

            // Set again on every layout pass, which keeps the nickname closed to user edits.
            comp.MutableNickName = false;

            
        }

       

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only a left double-click toggles the lock; any other button falls through to the
            // default handling.
            if (e.Button == MouseButtons.Left)
            {
            

                // This is the same toggle as the "Lock Position" menu item.
                comp.enableSelection = !comp.enableSelection;

                // SolveInstance is empty, so expiring here serves to start a new solution whose
                // redraw shows the rings and the new lock image.
                comp.ExpireSolution(true);

                // Handled marks the event as consumed, so the base handler does not also react to
                // it.
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseDoubleClick(sender, e);
        }


        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
          

            // While pinned, this component's own selection is cleared on every redraw, so a
            // click-selection lasts only until the next paint.
            if (comp.lockunlock) 
            {
                Selected = false;
                
            }

            // Backups of the ten skin palettes. They stay null on channels other than Objects,
            // where nothing is swapped or written back.
            GH_PaletteStyle palette_normal_standard_copy = null;
            GH_PaletteStyle palette_normal_selected_copy = null;
            GH_PaletteStyle palette_hidden_standard_copy = null;
            GH_PaletteStyle palette_hidden_selected_copy = null;
            GH_PaletteStyle palette_locked_standard_copy = null;
            GH_PaletteStyle palette_locked_selected_copy = null;
            GH_PaletteStyle palette_error_standard_copy = null;
            GH_PaletteStyle palette_error_selected_copy = null;
            GH_PaletteStyle palette_warning_standard_copy = null;
            GH_PaletteStyle palette_warning_selected_copy = null;

            // GH_Skin palettes are static and shared by every object on the canvas. They are
            // replaced only for this component's base.Render and put back right after; without the
            // restore, every object drawn later would take these colors.
            if (channel == GH_CanvasChannel.Objects)
            {
                palette_normal_standard_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_normal_standard;
                palette_normal_selected_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_normal_selected;
                palette_hidden_standard_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_standard;
                palette_hidden_selected_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_selected;
                palette_locked_standard_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_locked_standard;
                palette_locked_selected_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_locked_selected;
                palette_error_standard_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_error_standard;
                palette_error_selected_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_error_selected;
                palette_warning_standard_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_warning_standard;
                palette_warning_selected_copy = Grasshopper.GUI.Canvas.GH_Skin.palette_warning_selected;

                // Each GH_PaletteStyle takes fill, edge and text colors, and the first FromArgb
                // argument is alpha.
                Grasshopper.GUI.Canvas.GH_Skin.palette_normal_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                Grasshopper.GUI.Canvas.GH_Skin.palette_normal_selected = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(150, 80, 255, 0), Color.FromArgb(240, 40, 100, 100), Color.Black);
                Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(80, 200, 200, 200), Color.FromArgb(240, 50, 70, 100), Color.Black);
                Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_selected = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(140, 220, 250, 0), Color.FromArgb(240, 40, 100, 100), Color.FromArgb(200, 80, 80, 80));
                Grasshopper.GUI.Canvas.GH_Skin.palette_locked_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(210, 120, 120, 120), Color.FromArgb(240, 80, 80, 80), Color.FromArgb(210, 100, 100, 100));
                Grasshopper.GUI.Canvas.GH_Skin.palette_locked_selected = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(210, 140, 160, 140), Color.FromArgb(240, 30, 100, 100), Color.FromArgb(210, 100, 100, 100));
                Grasshopper.GUI.Canvas.GH_Skin.palette_error_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(210, 255, 10, 10), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                Grasshopper.GUI.Canvas.GH_Skin.palette_error_selected = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(200, 255, 30, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                Grasshopper.GUI.Canvas.GH_Skin.palette_warning_standard = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(210, 255, 160, 20), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
                Grasshopper.GUI.Canvas.GH_Skin.palette_warning_selected = new Grasshopper.GUI.Canvas.GH_PaletteStyle(Color.FromArgb(200, 150, 255, 150), Color.FromArgb(240, 80, 100, 100), Color.FromArgb(210, 50, 50, 50));
            }


            // This block sits outside the channel check, so while locked the selection is cleared
            // and the rings drawn on every channel pass of a redraw.
            if (comp.enableSelection)
            {
                // Clearing selection inside Render means anything the user selects is deselected
                // again at the next repaint.
                UnselectObjsAll();

                // Worked example: for bounds at (0,0) sized 50 by 30, Inflate(1,1) gives
                // (-1,-1,52,32). border then becomes (-11,-11,72,52), and rect2 and rect3 both
                // become (-12,-12,74,54).
                RectangleF rec = comp.Attributes.Bounds;
                rec.Inflate(1f, 1f);
                RectangleF border = rec;
                RectangleF rect2 = rec;
                RectangleF rect3 = rec;
                border.Inflate(10f, 10f);
                rect2.Inflate(11f, 11f);
                // rect2 and rect3 share one rectangle and differ only in pen width (3 and 7) and
                // alpha, which layers a soft glow just outside the 1-pixel ring.
                rect3.Inflate(11f, 11f);


                Color color = Color.FromArgb(80, Color.Red); // Semi-transparent red
                Color glowColor = Color.FromArgb(25, Color.Red); // More transparent red
                Color glowColor2 = Color.FromArgb(5, Color.Red); // Even more transparent red


                // Drawn before base.Render, so the component body paints over any part of the
                // rings it overlaps.
                graphics.DrawEllipse(new Pen(color, 1), border);
                graphics.DrawEllipse(new Pen(glowColor, 3), rect2);
                graphics.DrawEllipse(new Pen(glowColor2, 7), rect3);

            }

            base.Render(canvas, graphics, channel);

            if (channel == GH_CanvasChannel.Objects)
            {
                // Restores the saved palettes before any further drawing, so other objects use the
                // normal skin again.
                Grasshopper.GUI.Canvas.GH_Skin.palette_normal_standard = palette_normal_standard_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_normal_selected = palette_normal_selected_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_standard = palette_hidden_standard_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_hidden_selected = palette_hidden_selected_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_locked_standard = palette_locked_standard_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_locked_selected = palette_locked_selected_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_error_standard = palette_error_standard_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_error_selected = palette_error_selected_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_warning_standard = palette_warning_standard_copy;
                Grasshopper.GUI.Canvas.GH_Skin.palette_warning_selected = palette_warning_selected_copy;


                // The capsule extends 10 units past the attribute bounds on each side and has
                // corner radius 24. It is painted after base.Render, so it covers the standard
                // component box.
                RectangleF bounds = this.Bounds;
                bounds.Inflate(10, 10);

                GH_PaletteStyle pal = new GH_PaletteStyle(Color.LightGray, Color.Black, Color.Transparent);
                GH_Capsule capsule = GH_Capsule.CreateCapsule(bounds, GH_Palette.Normal, 24, 0);
                capsule.Render(graphics, pal);
                // The capsule is built for a single render and is disposed straight after it.
                capsule.Dispose();

                // The image is stretched over the component bounds, rounded to whole pixels and
                // grown by 2 per side.
                Rectangle iconBounds = Rectangle.Round(comp.Attributes.Bounds);
                iconBounds.Inflate(2, 2);

                // The image reflects enableSelection, not the pin state.
                if (comp.enableSelection) 
                {
                    graphics.DrawImage(Properties.Resources.lock_, iconBounds);
              
                }
                else
                {
                    graphics.DrawImage(Properties.Resources.unlock_, iconBounds);
                    
                }
                
           }
        }

        /// <summary>
        /// Walks the active canvas document and clears Selected on each object whose ComponentGuid
        /// differs from this component type's, so other LockComponent instances keep their
        /// selection. A null entry ends the walk and leaves the remaining objects as they were.
        /// </summary>
        private void UnselectObjsAll()
        {
            GH_Document doc = Instances.ActiveCanvas.Document;
            foreach (IGH_DocumentObject obj in doc.Objects)
            {
                if (obj == null) return;
                if (obj.ComponentGuid != comp.ComponentGuid)
                {
                    obj.Attributes.Selected = false;
                }
            }
        }

    
    }

    /// <summary>
    /// Holds no parameters and an empty SolveInstance. All behavior comes from the two public
    /// flags, which LockComponentAttributes reads while rendering.
    /// </summary>
    public class LockComponent : GH_Component
    {
        /// <summary>
        /// Pin flag, toggled only from the menu. When true, Render clears this component's own
        /// selection.
        /// </summary>
        public bool lockunlock = false;
       
        /// <summary>
        /// Lock flag, toggled from the menu or a left double-click. When true, Render clears other
        /// objects' selection and draws the red rings.
        /// </summary>
        public bool enableSelection = false;


        public LockComponent() : base("Lock Position", "LockPos", "Lock position of all components", "Wizard", "A | Legacy") { }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);

            // The last argument of Menu_AppendItem sets the check mark, so each item shows its
            // flag's current state.
            ToolStripMenuItem lockBtn = GH_DocumentObject.Menu_AppendItem(menu, "Pin", LockUnlock, true, lockunlock);
            ToolStripMenuItem posBtn = GH_DocumentObject.Menu_AppendItem(menu, "Lock Position", LockPositionComps, true, enableSelection);
            
          
        }

    
 
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {

        }

        public override bool IconCapableUI => false;
     
        /// <summary>
        /// Also compared in UnselectObjsAll. Saved documents refer to the component by this value,
        /// so changing it stops them from loading it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("53D6AB98-220A-46A0-89BF-F5B871BF3291");
        public override GH_Exposure Exposure => GH_Exposure.senary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.padlock;

        public override void CreateAttributes()
        {
            // Installs the custom attributes, so the overridden render and double-click handling
            // apply.
            m_attributes = new LockComponentAttributes(this);
        }


        public void LockPositionComps(Object sender, EventArgs e)
        {
            enableSelection = !enableSelection;
            // Expiring starts a new solution, whose redraw shows the changed state.
            ExpireSolution(true);
        }

        public void LockUnlock(Object sender, EventArgs e)
        {
            lockunlock = !lockunlock;
            ExpireSolution(true);
        }


        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A missing key leaves the field at its current value, which is false on a fresh
            // instance, so files without these keys still load.
            if (reader.ItemExists("EnableLockPosition")) enableSelection = reader.GetBoolean("EnableLockPosition");
            if (reader.ItemExists("PinLockPosition")) lockunlock = reader.GetBoolean("PinLockPosition");
            return base.Read(reader);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {

            // These keys must match the ones Read looks for exactly.
            writer.SetBoolean("EnableLockPosition", enableSelection);
            writer.SetBoolean("PinLockPosition", lockunlock);


            return base.Write(writer);
        }



        


    }
}
