/*
 * Draws LockGroup with temporary skin colours, a red halo and a lock or unlock image, and toggles
 * its lock on a left double-click. On the Objects channel, Render saves the ten static GH_Skin
 * palettes and installs custom ones. It then lets the base class draw and restores the saved
 * palettes, so the swap affects only this component. After base drawing it paints a light-gray
 * capsule and the lock icon over the body. While the owner's groupSelection is on, every
 * Objects-channel repaint calls LockGroupGuid. That clears the selection of the owner's group and
 * all its members, so a selection made on them lasts only until the next repaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Rhino.UI;

namespace NorriNex
{
    public class LockGroupAttributes : GH_ComponentAttributes
    {

        /// <summary>
        /// Holds the bounds of the matched group from the most recent LockGroupGuid pass.
        /// </summary>
        RectangleF rectangleF = new RectangleF();

        /// <summary>
        /// Typed view of Owner obtained with an as cast, so it is null if the owner is not a
        /// LockGroup.
        /// </summary>
        LockGroup comp;
        public LockGroupAttributes(GH_Component owner) : base(owner)
        {
            this.comp = Owner as LockGroup;
        }

        protected override void Layout()
        {
            base.Layout();
            // Reapplied on every layout, so the nickname stays fixed even if something re-enables
            // editing.
            this.comp.MutableNickName = false;
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only the left button toggles the lock; other buttons fall through to the default
            // double-click handling.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                comp.groupSelection = !comp.groupSelection;
                comp.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDoubleClick(sender, e);
        }



        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Start as null and are filled only on the Objects channel, matching the restore
            // block, which also runs only on that channel.
            GH_PaletteStyle palette_normal_standard = null;
            GH_PaletteStyle palette_normal_selected = null;
            GH_PaletteStyle palette_hidden_standard = null;
            GH_PaletteStyle palette_hidden_selected = null;
            GH_PaletteStyle palette_locked_standard = null;
            GH_PaletteStyle palette_locked_selected = null;
            GH_PaletteStyle palette_error_standard = null;
            GH_PaletteStyle palette_error_selected = null;
            GH_PaletteStyle palette_warning_standard = null;
            GH_PaletteStyle palette_warning_selected = null;

            if (channel == GH_CanvasChannel.Objects)
            {
                palette_normal_standard = GH_Skin.palette_normal_standard;
                palette_normal_selected = GH_Skin.palette_normal_selected;
                palette_hidden_standard = GH_Skin.palette_hidden_standard;
                palette_hidden_selected = GH_Skin.palette_hidden_selected;
                palette_locked_standard = GH_Skin.palette_locked_standard;
                palette_locked_selected = GH_Skin.palette_locked_selected;
                palette_error_standard = GH_Skin.palette_error_standard;
                palette_error_selected = GH_Skin.palette_error_selected;
                palette_warning_standard = GH_Skin.palette_warning_standard;
                palette_warning_selected = GH_Skin.palette_warning_selected;

                // GH_Skin palettes are static and shared by every object on the canvas, which is
                // why the originals are saved just above and restored after base.Render.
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


            // The halo is drawn before base.Render, so it sits under the body. The rectangle grows
            // by 3 and then 1 pixel per side, for example bounds of 100×50 become 108×58. Both
            // pens use the same rectangle: a thin 2 px line at alpha 25 and a wide 6 px glow at
            // alpha 5.
            if (comp.groupSelection)
            {
                RectangleF bounds = Owner.Attributes.Bounds;
                Rectangle inflatedRect = Rectangle.Round(bounds);
                inflatedRect.Inflate(3, 3);

                Rectangle pen = inflatedRect;
                Rectangle pen2 = inflatedRect;

                pen.Inflate(1, 1);
                pen2.Inflate(1, 1);

                Color color = Color.FromArgb(25, Color.Red);
                Color color2 = Color.FromArgb(5, Color.Red);
                graphics.DrawRectangle(new Pen(color, 2f), pen);
                graphics.DrawRectangle(new Pen(color2, 6f), pen2);
            }

            base.Render(canvas, graphics, channel);


            // Restoring inside the same channel check as the save means the saved references are
            // always the originals and never the initial nulls.
            if (channel == GH_CanvasChannel.Objects)
            {
                //RESTORE PALETTE!
                GH_Skin.palette_normal_standard = palette_normal_standard;
                GH_Skin.palette_normal_selected = palette_normal_selected;
                GH_Skin.palette_hidden_standard = palette_hidden_standard;
                GH_Skin.palette_hidden_selected = palette_hidden_selected;
                GH_Skin.palette_locked_standard = palette_locked_standard;
                GH_Skin.palette_locked_selected = palette_locked_selected;
                GH_Skin.palette_error_standard = palette_error_standard;
                GH_Skin.palette_error_selected = palette_error_selected;
                GH_Skin.palette_warning_standard = palette_warning_standard;
                GH_Skin.palette_warning_selected = palette_warning_selected;


                // The capsule extends 4 px beyond the bounds and is painted after base.Render, so
                // it lies over the standard body. The lock image is then drawn on top of it.
                RectangleF r = Bounds;
                r.Inflate(4f, 4f);
                GH_PaletteStyle gH_PaletteStyle = new GH_PaletteStyle(Color.LightGray, Color.Black, Color.Transparent);
                var m_capsule = GH_Capsule.CreateCapsule(r, GH_Palette.Normal, 0, 0);
                m_capsule.Render(graphics, gH_PaletteStyle);
                // A new capsule is built and disposed on every render pass.
                m_capsule.Dispose();
                
                // The icon is stretched to the rounded owner bounds plus 1 pixel per side.
                Rectangle inflatedRect = Rectangle.Round(Owner.Attributes.Bounds);                
                inflatedRect.Inflate(1, 1);

                if (comp.groupSelection)
                {
                    graphics.DrawImage(Properties.Resources.lock_, inflatedRect);
                }
                else
                {
                    graphics.DrawImage(Properties.Resources.unlock_, inflatedRect);
                }

                // Enforcement happens during rendering, so selection on the group is cleared every
                // time the canvas repaints while the lock is on.
                if (comp.groupSelection) LockGroupGuid(comp.grp_guid);


            }



        }



        /// <summary>
        /// Scans the active document for objects whose exact runtime type is GH_Group and whose
        /// instance id equals guid. It clears Selected on that group and on each of its members and
        /// records the group's bounds.
        /// </summary>
        private void LockGroupGuid(Guid guid)
        {
            var doc = Grasshopper.Instances.ActiveCanvas.Document;


            foreach (IGH_DocumentObject obj in doc.Objects)
            {
                if (obj == null) return;
                // The exact type comparison excludes subclasses of GH_Group, and the ComponentGuid
                // test excludes objects sharing this owner's component id.
                if (obj.ComponentGuid != Owner.ComponentGuid && (obj).GetType() == typeof(GH_Group))
                {
                    GH_Group group = (GH_Group)obj;
                    if (group.InstanceGuid == guid)
                    {
                        rectangleF = group.Attributes.Bounds;
                        group.Attributes.Selected = false;
                        foreach (var item in group.Objects())
                        {
                            item.Attributes.Selected = false;
                        }
                    }
                }
            }
        }
    }
}
